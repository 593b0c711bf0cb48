/*
 * Declares Excel's Workbooks collection for COM calls, covering creating a new workbook and
 * opening one from a file. Both methods return the local Workbook interface, marshalled as an
 * interface pointer, and callers reach worksheets through it. DefaultMember names _Default as the
 * member reflection-based callers use when no member name is given.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("000208DB-0000-0000-C000-000000000046")]
    [System.Reflection.DefaultMember("_Default")]
    public interface Workbooks : System.Collections.IEnumerable
    {
        /// <summary>
        /// Add takes one optional Template VARIANT; LCIDConversion(1) puts the locale id right
        /// after it in the unmanaged call, so callers pass only the template, or Type.Missing to
        /// leave it out.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(181)]
        [System.Runtime.InteropServices.LCIDConversionAttribute(1)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        Workbook Add([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Template);

        /// <summary>
        /// Open needs only the file name, passed as a BSTR; the other fourteen arguments are
        /// optional VARIANTs. LCIDConversion(15) puts the locale id after all fifteen parameters,
        /// at position 15, and since the runtime fills it, the managed signature ends at
        /// CorruptLoad. From C#, named arguments such as ReadOnly: true can be set while the rest
        /// are left out.
        /// </summary>
        [System.Runtime.InteropServices.LCIDConversionAttribute(15)]
        [System.Runtime.InteropServices.DispIdAttribute(1923)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        Workbook Open([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object UpdateLinks, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ReadOnly, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Format, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Password, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object WriteResPassword, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Origin, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Delimiter, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Editable, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Notify, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Converter, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object AddToMru, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Local, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object CorruptLoad);
    }
}
