// Stand-in for the licence-authorization service library: it finds no licence key and authorizes none.
using System;
using System.IO;
using System.Windows.Forms;
using Obtanix.Encryption;

namespace Obtanix.LicenseAuthorization
{
    public sealed class LicenseKey
    {
        private LicenseKey() { }

        public bool[] Options { get; } = new bool[0];

        public static LicenseKey Find(FileInfo licenseFile, RijndaelEncryption encryption, byte[] softwareId)
        {
            return null;
        }
    }

    public class LicenseKeyException : Exception
    {
        public LicenseKeyException(string message) : base(message) { }
    }

    public class HardwareIdentifier
    {
    }

    public static class DriveInformationForm
    {
        public static HardwareIdentifier Show(IWin32Window owner, string drive)
        {
            return null;
        }
    }

    public static class AuthorizationForm
    {
        public static LicenseKey Show(IWin32Window owner, HardwareIdentifier hardwareId, byte[] softwareId, string licenseFilename, RijndaelEncryption encryption)
        {
            return null;
        }
    }
}

namespace Obtanix.Encryption
{
    public class RijndaelEncryption
    {
        public RijndaelEncryption(byte[] key) { }
    }
}
