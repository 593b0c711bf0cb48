// Stand-in: empty namespaces that the Automation files import and take nothing from.
namespace Obtanix.Application { }
namespace Obtanix.Parameters { }
namespace Obtanix.Utility.Progress { }
namespace Obtanix.Utility.Can { }
namespace Obtanix.ToolKit.Xcp.IO.Packet { }
