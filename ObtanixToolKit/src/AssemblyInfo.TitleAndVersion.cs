using System;
using System.Resources;
using System.Reflection;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle ("ToolKit")]
[assembly: AssemblyDescription ("")]
[assembly: AssemblyConfiguration ("")]
[assembly: AssemblyProduct ("")]
[assembly: AssemblyCopyright("Copyright © Obtanix 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture ("")]
[assembly: AssemblyVersion ("5.6.315.1")]

// This assembly is CLS-compliant
[assembly: CLSCompliant (true)]
