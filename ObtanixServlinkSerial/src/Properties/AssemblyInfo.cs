using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObtanixServlink.Tests")]
