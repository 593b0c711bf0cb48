using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Local declaration of the Excel Workbook interface. Worksheets is late bound here, as the
    /// variant results of embedded interop types are.
    /// </summary>
    [ComImport, Guid("000208DA-0000-0000-C000-000000000046")]
    public interface Workbook : _Workbook
    {
        /// <summary>
        /// The worksheets of this workbook; items are found by 1-based index or by name.
        /// </summary>
        [DispId(0x1ee)]
        new dynamic Worksheets { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1ee)] get; }
    }
}
