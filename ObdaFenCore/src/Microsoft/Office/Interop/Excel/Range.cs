/*
 * Declares Excel's Range COM interface for IDispatch calls, so a block of cells can be read and
 * written by row and column. The runtime routes each member by its DispId rather than by vtable
 * slot, so the DispId numbers, not the order of the members, must match what Excel expects.
 * Arguments and results cross as VARIANTs, which is why they are typed object and marshalled as
 * structs.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// ComImport with this GUID ties the interface to Excel's Range type; a different identifier
    /// would make casts from Excel objects fail.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range : System.Collections.IEnumerable
    { 
        /// <summary>
        /// Indexer taking a row and an optional column as VARIANTs; both get and set go through
        /// DispId 170 and return or accept a VARIANT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(170)]
        object this[[System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object RowIndex, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ColumnIndex] { [System.Runtime.InteropServices.DispIdAttribute(170)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.InteropServices.DispIdAttribute(170)] [param: System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// get_Value and set_Value are the accessor pair of the parameterised Value property at
        /// DispId 6; SpecialName marks them as accessors, as C# cannot declare a named property
        /// that takes an argument.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialNameAttribute]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object get_Value([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object RangeValueDataType);

        /// <summary>
        /// RangeValueDataType is optional, so callers may pass Type.Missing and supply only the new
        /// value in p1.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialNameAttribute]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void set_Value([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object RangeValueDataType, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object p1);

        /// <summary>
        /// Value2 has its own DispId and takes no argument, so it is declared as a plain property
        /// rather than an accessor pair.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1388)]
        object Value2 { [System.Runtime.InteropServices.DispIdAttribute(1388)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.InteropServices.DispIdAttribute(1388)] [param: System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }
    }
}
