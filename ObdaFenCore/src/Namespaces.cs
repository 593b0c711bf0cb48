// Namespaces that files of this part import and whose types none of them uses; declared so the imports resolve.
namespace ObdaFen.Core.A2L { }
namespace ObdaFen.Core.Configuration { }
namespace ObdaFen.Core.DeviceFiles { }
namespace ObdaFen.Core.Extensions { }
namespace ObdaFen.Core.Helpers.Extentions { }
namespace ObdaFen.Core.Logging { }
namespace ObdaFen.Core.XCP.Databases { }
namespace ObdaFen.Core.XCP.Protocols { }
namespace ObdaFen.Protocols.XCP { }
namespace ObdaFen.Visualization.History { }
namespace ObdaFen.Common.Helpers { }
namespace ObdaFen.Common.Logging { }
namespace ObdaFen.Common.B2V { }
namespace MotoSim.SharedComponents { }
namespace MotoSim.Visualization { }
