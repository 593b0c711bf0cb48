using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Local declaration of the Excel Worksheet interface. Range is late bound, so Range["A1"]
    /// gives the cell whose Value or Value2 is read and written.
    /// </summary>
    [ComImport, Guid("000208D8-0000-0000-C000-000000000046")]
    public interface Worksheet : _Worksheet
    {
        /// <summary>
        /// Range lookup by cell reference, e.g. Range["B3"].
        /// </summary>
        [DispId(0xc5)]
        dynamic Range { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc5)] get; }
    }
}
