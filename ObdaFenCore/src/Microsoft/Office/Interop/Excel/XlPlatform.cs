/*
 * Excel platform codes, with Windows at 2, between Macintosh at 1 and MSDOS at 3.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    public enum XlPlatform
    {
        xlMacintosh = 1,
        xlMSDOS = 3,
        xlWindows = 2
    }
}
