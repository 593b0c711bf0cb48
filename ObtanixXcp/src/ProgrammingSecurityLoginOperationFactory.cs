// Programming login by seed and key: GET_SEED for the programming resource, the key from the SID's seed and key
// library (the ASAM XCP_ComputeKeyFromSeed export), then UNLOCK.
using System;
using System.Runtime.InteropServices;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    public class ProgrammingSecurityLoginOperationFactory : IProgrammingSecurityLoginOperationFactory
    {
        private readonly Session _session;

        internal ProgrammingSecurityLoginOperationFactory(Session session)
        {
            _session = session;
            SecurityDllPath = session.SidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath;
            SecurityLoginOperation = new ProgrammingSecurityLoginOperation(this);
        }

        public string SecurityDllPath { get; set; }

        /// <summary>
        /// The library takes a password when it exports the password variant of the key function.
        /// </summary>
        public bool RequiresPassword
        {
            get { return SeedKeyLibrary.HasExport(SecurityDllPath, SeedKeyLibrary.PasswordFunctionName); }
        }

        public string Password { get; set; }

        public IProgrammingSecurityLoginOperation SecurityLoginOperation { get; private set; }

        public class ProgrammingSecurityLoginOperation : IProgrammingSecurityLoginOperation
        {
            private readonly ProgrammingSecurityLoginOperationFactory _factory;

            internal ProgrammingSecurityLoginOperation(ProgrammingSecurityLoginOperationFactory factory)
            {
                _factory = factory;
            }

            public void Login(Action loggedIn, Action<string> failed)
            {
                var connection = _factory._session.Connection;
                connection.Execute(new GetResourceSeed(Resource.Pgm, seedOperation =>
                {
                    if (!seedOperation.DidSucceed)
                    {
                        failed("The device did not send a seed.");
                        return;
                    }
                    byte[] key;
                    try
                    {
                        var seed = ((GetResourceSeed)seedOperation).Seed.EncodedData;
                        key = SeedKeyLibrary.ComputeKey(_factory.SecurityDllPath, _factory.Password, (byte)Resource.Pgm, seed);
                    }
                    catch (Exception e)
                    {
                        failed("The key could not be computed: " + e.Message);
                        return;
                    }
                    connection.Execute(new UnlockResource(key, unlockOperation =>
                    {
                        var unlock = (UnlockResource)unlockOperation;
                        if (unlock.DidSucceed && unlock.ResourceUnlocked(CurrentResourceProtection.Pgm))
                            loggedIn();
                        else
                            failed("The device rejected the key.");
                    }));
                }));
            }
        }
    }

    /// <summary>
    /// Calls the seed and key library named in the SID.
    /// </summary>
    internal static class SeedKeyLibrary
    {
        public const string FunctionName = "XCP_ComputeKeyFromSeed";
        public const string PasswordFunctionName = "XCP_ComputeKeyFromSeedPassword";
        private const int MaxKeyLength = 255;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int ComputeKeyFromSeed(byte privilege, byte seedLength, byte[] seed, ref byte keyLength, byte[] key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int ComputeKeyFromSeedPassword(byte privilege, byte seedLength, byte[] seed, ref byte keyLength, byte[] key, [MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string name);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr module);

        public static bool HasExport(string path, string name)
        {
            try
            {
                var module = LoadLibrary(path);
                if (module == IntPtr.Zero)
                    return false;
                var found = GetProcAddress(module, name) != IntPtr.Zero;
                FreeLibrary(module);
                return found;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static byte[] ComputeKey(string path, string password, byte privilege, byte[] seed)
        {
            var module = LoadLibrary(path);
            if (module == IntPtr.Zero)
                throw new DllNotFoundException(path);
            try
            {
                var key = new byte[MaxKeyLength];
                byte keyLength = MaxKeyLength;
                int result;
                var function = GetProcAddress(module, password != null ? PasswordFunctionName : FunctionName);
                if (function == IntPtr.Zero)
                    throw new EntryPointNotFoundException(password != null ? PasswordFunctionName : FunctionName);
                if (password != null)
                    result = ((ComputeKeyFromSeedPassword)Marshal.GetDelegateForFunctionPointer(function, typeof(ComputeKeyFromSeedPassword)))(privilege, (byte)seed.Length, seed, ref keyLength, key, password);
                else
                    result = ((ComputeKeyFromSeed)Marshal.GetDelegateForFunctionPointer(function, typeof(ComputeKeyFromSeed)))(privilege, (byte)seed.Length, seed, ref keyLength, key);
                if (result != 0)
                    throw new InvalidOperationException("The seed and key library returned error " + result);
                var trimmed = new byte[keyLength];
                Array.Copy(key, trimmed, keyLength);
                return trimmed;
            }
            finally
            {
                FreeLibrary(module);
            }
        }
    }
}
