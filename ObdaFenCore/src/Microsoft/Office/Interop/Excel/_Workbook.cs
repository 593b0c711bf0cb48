/*
 * Declares the base Workbook COM interface: closing, the saved flag, the worksheets collection and
 * saving under a new name. Workbook derives from it and hides Worksheets with a dynamic version,
 * so code holding the derived type gets late binding while this typed Sheets property stays on the
 * base.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046")]
    public interface _Workbook
    {
        /// <summary>
        /// LCIDConversion(3) puts the locale id after the three optional arguments of Close.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(3), DispId(0x115)]
        void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

        [DispId(0x12a)]
        bool Saved { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12a), LCIDConversion(0)] get; [param: In]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12a), LCIDConversion(0)] set; }

        [DispId(0x1ee)]
        Sheets Worksheets { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1ee)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// SaveAs has eleven VARIANT arguments plus a typed AccessMode defaulting to xlNoChange;
        /// LCIDConversion(12) puts the locale id after all twelve.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(12), DispId(0x785)]
        void SaveAs([In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object FileFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CreateBackup, [In, Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ConflictResolution, [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru, [In, Optional, MarshalAs(UnmanagedType.Struct)] object TextCodepage, [In, Optional, MarshalAs(UnmanagedType.Struct)] object TextVisualLayout, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local);
    }
}
