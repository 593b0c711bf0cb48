// Stand-in: namespaces that files of this part import and whose types none of them uses; declared so the imports resolve.
namespace ObdaFen.Communications.Extensions { }
namespace ObdaFen.Common.Analysis.A2ML { }
namespace ObdaFen.Xcp.Analysis.A2LParseHelper { }
namespace ObdaFen.Protocols.Xcp.Converter { }
