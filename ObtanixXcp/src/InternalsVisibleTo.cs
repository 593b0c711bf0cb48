// The tests drive the connection and its operations directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObtanixXcp.Tests")]
