// Lets the test projects reach the service's internal commands, operations and properties store.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObtanixVxService.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObtanixTcp.Tests")]
