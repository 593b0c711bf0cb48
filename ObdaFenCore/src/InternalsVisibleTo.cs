// The tests build XCP on TCP packets with the driver's own message builders.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObdaFenCore.Tests")]
