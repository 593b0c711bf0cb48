using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Local declaration of the Excel Application interface with only the members this program
    /// calls; new Application() creates its CoClass.
    /// </summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        /// <summary>
        /// The open workbooks.
        /// </summary>
        [DispId(0x23c)]
        Workbooks Workbooks { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x23c)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Ends the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12e)]
        void Quit();
    }
}
