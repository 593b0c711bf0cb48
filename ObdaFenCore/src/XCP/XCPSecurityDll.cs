using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Diagnostics;


namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Provides access to the functions of the XLibSecurity.dll library. Functions include calculating a key from a seed from
    /// an ECU.
    /// </summary>
    /// <example>
    /// <para>XLibSecurity.dll should be located in the same directory as XLibSecurityManaged.dll</para>
    /// <code>
    /// XCPSecurityDll dll = new XCPSecurityDll(@"path/to/dll/XLibSecurity.dll");
    /// byte[] mySeed = DebugHelper.HexStringToByteArray("F4A1D2A5");
    /// byte[] computedKey;
    /// string errorMessage;
    /// dll.CalculateKeyFromSeed(XCPSecurityPrivilege.Pgm, mySeed, out computedKey, out errorMessage);
    /// </code>
    /// </example>
    /// 
    public class XCPSecurityDll
    {
        /// <summary>
        /// These must match the export names in the DLL exactly, since GetProcAddress looks them up
        /// by name.
        /// </summary>
        private const string XcpComputeKeyFromSeedFunctionName = "XCP_ComputeKeyFromSeed";
        private const string XcpGetAvailablePrivilegesFunctionName = "XCP_GetAvailablePrivileges";
        private const string GetPasswordEncodingFunctionName = "GetPasswordEncoding";
        private const string GetMaximumPasswordSizeFunctionName = "GetMaximumPasswordSize";
        private const string GetKeyFunctionName = "GetKey";

        private string mSecurityDll;
        private bool mSupportsPasswordBasedSecurity;
        private bool mSupportsSeedKeySecurity;
        private Encoding mPasswordEncoding;
        private int mMaxPasswordSize;
        private FileInfo mFileInfo;

        /// <summary>
        /// Signatures use the C calling convention. Sizes travel as single bytes, so seeds and keys
        /// cannot exceed 255 bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate KeyFromSeedStatus KeyFromSeedDelegate(
           byte privilege,
           byte seedSize,
           byte[] seed,
           ref byte keySize,
           byte[] key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate KeyFromSeedStatus GetAvailablePrivilegesDelegate(
            ref byte privileges);

        /// <summary>
        /// The password goes over as raw encoded bytes without a length argument. The argument
        /// order must match the native function.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate KeyFromSeedStatus GetKeyDelegate(
                                                            byte securityLevel,
                                                            byte[] password,
                                                            byte privilege,
                                                            byte seedLength,
                                                            byte[] seed,
                                                            ref byte keyLength,
                                                            byte[] key);

        /// <summary>
        /// The native side fills at most maxSize bytes with NUL-terminated text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GetPasswordEncodingDelegate(byte[] stringBuffer, ushort maxSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate ushort GetMaximumPasswordSizeDelegate();

        /// <summary>
        /// Returns IntPtr.Zero on failure. Every nonzero handle is released with FreeLibrary in the
        /// finally blocks below.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Determines if the DLL supports the password-based XCP security function.
        /// </summary>
        ///
        public bool SupportsPasswordBasedSecurity
        {
            get { return mSupportsPasswordBasedSecurity; }
        }

        /// <summary>
        /// Determines if the DLL supports the seed-key-based XCP security function.
        /// </summary>
        ///
        public bool SupportsSeedKeySecurity
        {
            get { return mSupportsSeedKeySecurity; }
        }

        /// <summary>
        /// The password-based XCP security function requires the maximum password size to determine the
        /// number of bytes to send to the function.
        /// </summary>
        ///
        public int MaxPasswordSize
        {
            get { return mMaxPasswordSize; }
        }

        /// <summary>
        /// The password-based XCP security function requires the encoding to use to convert the user-entered password
        /// to a byte-representation to send to the function.
        /// </summary>
        ///
        public Encoding PasswordEncoding
        {
            get { return mPasswordEncoding; }
        }

        /// <summary>
        /// Determines if the XCP security function supports CAL/PAG privilege.
        /// </summary>
        ///
        public bool SupportsCalPag
        {
            // Each read of the Supports* properties loads the DLL and calls the native function
            // again. Any failure there reads as false.
            get
            {
                XCPSecurityPrivilege reservedPrivilege;
                string error;

                return GetDllSupportedPrivileges(out reservedPrivilege, out error) &&
                       ((reservedPrivilege & XCPSecurityPrivilege.Cal) != 0);
            }
        }

        /// <summary>
        /// Determines if the XCP security function supports DAQ privilege.
        /// </summary>
        ///
        public bool SupportsDaq
        {
            get
            {
                XCPSecurityPrivilege reservedPrivilege;
                string error;

                return GetDllSupportedPrivileges(out reservedPrivilege, out error) &&
                       ((reservedPrivilege & XCPSecurityPrivilege.Daq) != 0);
            }
        }

        /// <summary>
        /// Determines if the XCP security function supports PGM privilege.
        /// </summary>
        ///
        public bool SupportsPgm
        {
            get
            {
                XCPSecurityPrivilege reservedPrivilege;
                string error;

                return GetDllSupportedPrivileges(out reservedPrivilege, out error) &&
                       ((reservedPrivilege & XCPSecurityPrivilege.Pgm) != 0);
            }
        }

        /// <summary>
        /// Determines if the XCP security function supports STIM privilege.
        /// </summary>
        ///
        public bool SupportsStim
        {
            get
            {
                XCPSecurityPrivilege reservedPrivilege;
                string error;

                return GetDllSupportedPrivileges(out reservedPrivilege, out error) &&
                       ((reservedPrivilege & XCPSecurityPrivilege.Stim) != 0);
            }
        }

        /// <summary>
        /// Returns file info for the .dll.
        /// </summary>
        public FileInfo SecurityFileInfo
        {
            get { return mFileInfo; }
        }

        /// <summary>
        /// Creates a new XCPSecurityDLL object based on an unmanaged security .dll. This object init's some
        /// properties to determine which TO/FROM functions are supported by the DLL
        /// </summary>
        /// <param name="securityDll">Unmanaged security .dll</param>
        ///
        public XCPSecurityDll(string securityDll)
        {
            mSecurityDll = securityDll;
            mFileInfo = new FileInfo(securityDll);

            CheckIfPasswordBasedSecurityIsSupported();
            CheckIfSeedKeySecurityIsSupported();
        }

        /// <summary>
        /// Determines if the DLL supports the password-based XCP security function.
        /// </summary>
        ///
        private void CheckIfPasswordBasedSecurityIsSupported()
        {
            try
            {
                mPasswordEncoding = null;
                mMaxPasswordSize = 0;

                mSupportsPasswordBasedSecurity = GetPasswordEncoding(out mPasswordEncoding) &&
                                                 GetMaximumPasswordSize(out mMaxPasswordSize);
            }
            catch (Exception e)
            {
                mSupportsPasswordBasedSecurity = false;
                mMaxPasswordSize = 0;
                mPasswordEncoding = null;
                Trace.TraceError(e.Message);
            }
        }

        /// <summary>
        /// Determines if the DLL supports the seed-key password-based XCP security function.
        /// </summary>
        ///
        private void CheckIfSeedKeySecurityIsSupported()
        {
            mSupportsSeedKeySecurity = false;

            IntPtr hModule = IntPtr.Zero;
            try
            {
                hModule = LoadLibrary(mSecurityDll);
                if (hModule == IntPtr.Zero)
                    return;

                var xCPComputeKeyFromSeedFunctionPtr = GetProcAddress(hModule, XcpComputeKeyFromSeedFunctionName);
                if (xCPComputeKeyFromSeedFunctionPtr == IntPtr.Zero)
                    return;

                var xCPComputeKeyFromSeedFun =
                    (KeyFromSeedDelegate)
                    Marshal.GetDelegateForFunctionPointer(xCPComputeKeyFromSeedFunctionPtr, typeof(KeyFromSeedDelegate));

                byte keySize = 0x01;
                byte[] key = new byte[255];         // Maximum key size as defined by XCP

                // The status returned by the trial call is not examined.
                xCPComputeKeyFromSeedFun(0x01, 0x01, new byte[1], ref keySize, key);

                mSupportsSeedKeySecurity = true;
            }
            catch
            {
                mSupportsSeedKeySecurity = false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }

        /// <summary>
        /// Gets the password encoding (if supported) from the security .dll.
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns></returns>
        ///
        private bool GetPasswordEncoding(out Encoding encoding)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                byte[] stringBuffer = new byte[255];

                hModule = LoadLibrary(mSecurityDll);
                if (hModule == IntPtr.Zero)
                {
                    encoding = null;
                    return false;
                }

                var getPasswordEncodingFunctionPtr = GetProcAddress(hModule, GetPasswordEncodingFunctionName);
                if (getPasswordEncodingFunctionPtr == IntPtr.Zero)
                {
                    encoding = null;
                    return false;
                }

                var getPasswordEncodingFun =
                    (GetPasswordEncodingDelegate)
                    Marshal.GetDelegateForFunctionPointer(getPasswordEncodingFunctionPtr, typeof(GetPasswordEncodingDelegate));

                getPasswordEncodingFun(stringBuffer, (ushort)stringBuffer.Length);

                // Takes the text up to the first NUL, trims it and compares case-insensitively, so
                // "utf-8 " selects UTF8.
                string encodingString = Encoding.ASCII.GetString(stringBuffer).Split('\0')[0].Trim();
                encoding = null;

                // UTF-7 names are mapped to ASCII.
                if ((string.Compare(encodingString, "ASCII", true) == 0) ||
                    (string.Compare(encodingString, "UTF7", true) == 0) ||
                    (string.Compare(encodingString, "UTF-7", true) == 0))
                {
                    encoding = Encoding.ASCII;
                    return true;
                }

                if ((string.Compare(encodingString, "UTF8", true) == 0) ||
                    (string.Compare(encodingString, "UTF-8", true) == 0))
                {
                    encoding = Encoding.UTF8;
                }
                else if (string.Compare(encodingString, "Unicode", true) == 0)
                {
                    encoding = Encoding.Unicode;
                }
                else if (string.Compare(encodingString, "BigEndianUnicode", true) == 0)
                {
                    encoding = Encoding.BigEndianUnicode;
                }
                else if ((string.Compare(encodingString, "UTF32", true) == 0) ||
                         (string.Compare(encodingString, "UTF-32", true) == 0))
                {
                    encoding = Encoding.UTF32;
                }

                // An unrecognised name yields false, which also makes password support false.
                return encoding != null;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                encoding = null;
                return false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }

        /// <summary>
        /// Gets the maximum password size (if supported) from the security .dll.
        /// </summary>
        /// <param name="maxPasswordSize"></param>
        /// <returns></returns>
        ///
        private bool GetMaximumPasswordSize(out int maxPasswordSize)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                hModule = LoadLibrary(mSecurityDll);
                if (hModule == IntPtr.Zero)
                {
                    maxPasswordSize = 0;
                    return false;
                }

                var getMaximumPasswordSizeFunctionPtr = GetProcAddress(hModule, GetMaximumPasswordSizeFunctionName);
                if (getMaximumPasswordSizeFunctionPtr == IntPtr.Zero)
                {
                    maxPasswordSize = 0;
                    return false;
                }

                var getMaximumPasswordSizeFun =
                    (GetMaximumPasswordSizeDelegate)
                    Marshal.GetDelegateForFunctionPointer(getMaximumPasswordSizeFunctionPtr, typeof(GetMaximumPasswordSizeDelegate));

                maxPasswordSize = getMaximumPasswordSizeFun();
                // A size of zero counts as unsupported.
                return maxPasswordSize > 0;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                maxPasswordSize = 0;
                return false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }

        /// <summary>
        /// Calculates a key from a seed (if supported) from the security .dll
        /// </summary>
        /// <param name="privilege"></param>
        /// <param name="seed"></param>
        /// <param name="key"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        ///
        public bool CalculateKeyFromSeed(XCPSecurityPrivilege privilege, byte[] seed, out byte[] key, out string error)
        {
            // Nothing is checked before the call. A null seed, a missing library or a missing
            // export ends in an exception, whose message is returned in error. The seed length is
            // cast to a byte, so 256 bytes would be sent as 0.
            IntPtr hModule = IntPtr.Zero;
            try
            {
                hModule = LoadLibrary(mSecurityDll);
                var xcpComputeKeyFromSeedFunctionPtr = GetProcAddress(hModule, XcpComputeKeyFromSeedFunctionName);

                var xcpComputeKeyFromSeedFun =
                    (KeyFromSeedDelegate)
                    Marshal.GetDelegateForFunctionPointer(xcpComputeKeyFromSeedFunctionPtr, typeof(KeyFromSeedDelegate));

                // keySize carries the buffer capacity in and the real key length out. The key is
                // trimmed to that length, so a reported length of 4 yields a 4-byte array.
                byte keySize = 255;
                byte[] keyBuffer = new byte[keySize];
                var result = xcpComputeKeyFromSeedFun((byte)privilege, (byte)seed.Length, seed, ref keySize, keyBuffer);

                if (result == KeyFromSeedStatus.Success)
                {
                    key = new byte[keySize];
                    Buffer.BlockCopy(keyBuffer, 0, key, 0, keySize);

                    error = null;
                    return true;
                }
                key = null;
                // On failure, error holds the status name.
                error = result.ToString();

                return false;
            }
            catch (Exception e)
            {
                key = null;
                error = e.Message;

                return false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }

        /// <summary>
        /// Call the function to determine which privileges are supported by the security .dll. The function returns
        /// only a byte, unlike the password function that calculates a key from a password and gives a privilege
        /// to use to log in. Therefore, the set of actions is pre-defined based on the DLL supporting or not.
        /// </summary>
        /// <param name="privileges"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        ///
        public bool GetDllSupportedPrivileges(out XCPSecurityPrivilege privileges, out string error)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                hModule = LoadLibrary(mSecurityDll);
                var getAvailablePrivilegesFunctionPtr = GetProcAddress(hModule, XcpGetAvailablePrivilegesFunctionName);

                var getAvailablePrivilegesFun =
                    (GetAvailablePrivilegesDelegate)
                    Marshal.GetDelegateForFunctionPointer(getAvailablePrivilegesFunctionPtr,
                                                          typeof(GetAvailablePrivilegesDelegate));

                // The byte returned on success is cast straight to the privilege flags.
                byte supportedPrivileges = 0x01;
                var result = getAvailablePrivilegesFun(ref supportedPrivileges);

                if (result == KeyFromSeedStatus.Success)
                {
                    privileges = (XCPSecurityPrivilege)supportedPrivileges;
                    error = null;

                    return true;
                }
                privileges = XCPSecurityPrivilege.None;
                error = result.ToString();

                return false;
            }
            catch (Exception e)
            {
                error = e.Message;
                privileges = XCPSecurityPrivilege.None;
                return false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }

        /// <summary>
        /// Calculate the key from password based on the given privilege, seed, and privilege level. 
        /// </summary>
        /// <param name="privilege"></param>
        /// <param name="seed"></param>
        /// <param name="securityLevel"></param>
        /// <param name="password"></param>
        /// <param name="key"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        /// 
        public bool CalculateKeyFromPassword(
                                XCPSecurityPrivilege privilege, 
                                byte[] seed,
                                byte securityLevel,
                                string password,
                                out byte[] key, 
                                out string error)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                // Uses the flag probed in the constructor; no native call is made when it is
                // false.
                if (!SupportsPasswordBasedSecurity)
                {
                    error = "The security .dll does not support password-based security.";
                    key = null;

                    return false;
                }

                hModule = LoadLibrary(mSecurityDll);
                var getKeyFunctionPtr = GetProcAddress(hModule, GetKeyFunctionName);

                var getKeyFun =
                    (GetKeyDelegate)
                    Marshal.GetDelegateForFunctionPointer(getKeyFunctionPtr, typeof(GetKeyDelegate));

                byte xcpPrivilege = (byte)privilege;
                byte keySize = 255;
                byte[] keyBuffer = new byte[keySize];

                // The password is encoded with the DLL-reported encoding and sent as a zero-padded
                // buffer of MaxPasswordSize bytes; longer encodings are cut to that size.
                byte[] passwordBytes = mPasswordEncoding.GetBytes(password);
                byte[] passwordBuffer = new byte[mMaxPasswordSize];
                Buffer.BlockCopy(passwordBytes, 0, passwordBuffer, 0, Math.Min(passwordBytes.Length, mMaxPasswordSize));
                var result = getKeyFun(securityLevel, passwordBuffer, xcpPrivilege, (byte)seed.Length, seed, ref keySize, keyBuffer);

                if (result == KeyFromSeedStatus.Success)
                {
                    key = new byte[keySize];
                    Buffer.BlockCopy(keyBuffer, 0, key, 0, keySize);

                    error = null;
                    return true;
                }
                key = null;
                error = result.ToString();

                return false;
            }
            catch (Exception e)
            {
                error = e.Message;
                key = null;
                return false;
            }
            finally
            {
                if (hModule != IntPtr.Zero)
                    FreeLibrary(hModule);
            }
        }
    }
}
