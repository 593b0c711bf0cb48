using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP.Interfaces
{
    /// <summary>
    /// Connection-level driver contract that adds upload, download and unlock to the DAQ list
    /// driver.
    /// </summary>
    public interface IXCPDriver : IXCPDaqListDriver
    {
        /// <summary>
        /// Gets a value indicating whether the driver is currently connected to the slave device.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Identifier used for frames from master to slave.
        /// </summary>
        int MasterToSlaveID { get; }

        /// <summary>
        /// Description database the message names are looked up in.
        /// </summary>
        ASAPDatabase ASAPDatabase { get; }

        /// <summary>
        /// Adds the named message to the given DAQ list. The address offset defaults to 0 and
        /// logging as a vector defaults to false.
        /// </summary>
        void AddActiveLogMessage(
            string name,
            int listNumber,
            int addressOffset = 0,
            bool logAsVector = false);

        /// <summary>
        /// Reads the message's value with a single short upload. Returns false on failure or after
        /// the timeout, which defaults to 1000.
        /// </summary>
        bool ShortUpload(XCPMessage source, int timeout = 1000);

        /// <summary>
        /// Sets the memory transfer address to the message's address, then downloads the data
        /// there. The address has to be set first, because the download writes at whatever address
        /// is currently set.
        /// </summary>
        bool SetMemoryTransferAddressAndDownload(XCPMessage source, byte[] data);
        /// <summary>
        /// Unlocks the privilege through the given security library. On failure it returns false
        /// and the reason comes back in error. The security level defaults to 8 and the timeout to
        /// 1000.
        /// </summary>
        bool Unlock(XCPSecurityPrivilege privilege, string securityDll, out string error, string password = null, int securityLevel = 8, int timeout = 1000);
        XcpSecurityStatus SecurityStatus { get; }
    }
}

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// The numeric values are returned as the key-from-seed status, so Success must stay 0 and the
    /// members must keep their order.
    /// </summary>
    public enum KeyFromSeedStatus : uint
    {
        /// <summary>
        /// KeyFromSeed was able to generate the correct key for the seed.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The priivilege has never been XCP tested and may not be available.
        /// </summary>
        PrivilegeNotAvailable,

        /// <summary>
        /// The seed length is invalid for the specified privleges
        /// </summary>
        InvalidSeedLength,

        /// <summary>
        /// The key length is too small based on the KeyLength parameter.
        /// </summary>
        InsufficientKeyLength
    };
}
