/*
 * Access modes for SaveAs; xlNoChange, value 1, is the default _Workbook.SaveAs declares.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }
}
