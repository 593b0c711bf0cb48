/*
 * Declares Excel's Sheets collection as a COM import, with the sheet count, lookup by index and
 * adding sheets. Members are dispatched by DispId, and lookups and Add return IDispatch objects
 * typed as object, so callers cast them or use dynamic to reach sheet members.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{ 
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("000208D7-0000-0000-C000-000000000046")]
    public interface Sheets : System.Collections.IEnumerable
    { 
        /// <summary>
        /// Add takes four optional VARIANTs; LCIDConversion(4) puts the locale id in the fifth
        /// position of the unmanaged call, after them, and the runtime fills it, not the caller.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(181)]
        [System.Runtime.InteropServices.LCIDConversionAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object Add([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Before, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object After, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Count, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Type);

        [System.Runtime.InteropServices.DispIdAttribute(118)]
        int Count { [System.Runtime.InteropServices.DispIdAttribute(118)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }
        
        /// <summary>
        /// The index is a VARIANT, so callers may pass either an integer or a string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(170)]
        object this[[System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index] { [System.Runtime.InteropServices.DispIdAttribute(170)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// get__Default is the accessor of the default member at DispId 0, the same kind of lookup
        /// the indexer gives under DispId 170.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialNameAttribute]
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object get__Default([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index);
    }
}
