namespace Microsoft.Office.Interop.Excel
{
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Platform codes used when Excel opens text files.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlPlatform")]
    public enum XlPlatform
    {
        xlMacintosh = 1,
        xlMSDOS = 3,
        xlWindows = 2
    }
}
