// A native library loaded with LoadLibrary; its exports are bound as delegates.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Obtanix.Can.RP1210
{
    internal sealed class Win32LibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern Win32LibraryHandle NativeLoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(Win32LibraryHandle module, string procName);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        private Win32LibraryHandle() : base(true)
        {
        }

        /// <summary>
        /// The handle is invalid when the library cannot be loaded, also where no Win32 loader exists.
        /// </summary>
        public static Win32LibraryHandle LoadLibrary(string fileName)
        {
            try
            {
                return NativeLoadLibrary(fileName);
            }
            catch (DllNotFoundException)
            {
                return new Win32LibraryHandle();
            }
        }

        public T FindFunction<T>(string name) where T : class
        {
            IntPtr address = GetProcAddress(this, name);
            return address == IntPtr.Zero ? null : (T)(object)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
        }

        public T GetFunction<T>(string name) where T : class
        {
            T function = FindFunction<T>(name);
            if (function == null)
                throw new EntryPointNotFoundException("Function " + name + " not found in library.");
            return function;
        }

        protected override bool ReleaseHandle()
        {
            return FreeLibrary(handle);
        }
    }
}
