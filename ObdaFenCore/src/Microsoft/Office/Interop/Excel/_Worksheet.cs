/*
 * Declares the worksheet COM interface with its settable name, its whole Cells range, and a range
 * looked up by address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("000208D8-0000-0000-C000-000000000046")]
    public interface _Worksheet
    {
        [DispId(110)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(110)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(110)] set; }

        [DispId(0xee)]
        Range Cells { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xee)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// IndexerName exposes the indexer as Range to other languages; Cell2 is optional, so
        /// either one argument or two may be given.
        /// </summary>
        [DispId(0xc5), IndexerName("Range")]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc5)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
