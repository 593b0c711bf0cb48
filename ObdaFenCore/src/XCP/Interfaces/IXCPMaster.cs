using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ObdaFen.Core.XCP.Interfaces
{
    using ObdaFen.Core.XCP.CAN;
    using ObdaFen.Core.XCP.TcpIp;
    using ObdaFen.Protocols.Xcp;
    using ObdaFen.Protocols.Xcp.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Contract for a connection master. It raises connection events, holds the CAN and TCP/IP
    /// settings and the security settings, and moves raw memory or variables to and from the
    /// device.
    /// </summary>
    public interface IXCPMaster : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the master has disconnected.
        /// </summary>
        event EventHandler<XCPConnectionEventArgs> Disconnected;

        /// <summary>
        /// Occurs when [connecting].
        /// </summary>
        event EventHandler<XCPConnectionEventArgs> Connecting;

        /// <summary>
        /// Occurs when [connected].
        /// </summary>
        event EventHandler<XCPConnectionEventArgs> Connected;

        /// <summary>
        /// Raised when an established connection is lost rather than closed on request.
        /// </summary>
        event EventHandler<XCPConnectionLossEventArgs> ConnectionLost;
        /// <summary>
        /// Raised when the slave answers but the connection it offers is not supported.
        /// </summary>
        event EventHandler<XCPConnectionEventArgs> UnsupportedConnection;

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        XCPMasterConnectionState ConnectionState { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the can configurations.
        /// </summary>
        XCPCANMasterConfigurations CANConfigurations { get; }

        /// <summary>
        /// Gets the tcpip configurations.
        /// </summary>
        XCPTcpIpMasterConfigurations TcpIpConfigurations { get; }
        /// <summary>
        /// Device instance view model for the connected device.
        /// </summary>
        ASAPDeviceInstanceViewModel Device { get; }

        /// <summary>
        /// Current lock and unlock status of the slave's resources.
        /// </summary>
        XcpSecurityStatus SecurityStatus { get; }
        /// <summary>
        /// Security library used to compute keys from seeds. The password below goes with it.
        /// </summary>
        XCPSecurityDll SecurityDll { get; set; }
        string SecurityPassword { get; set; }
        /// <summary>
        /// Each flag says whether that resource is unlocked as part of Connect. Connect only does
        /// this when initializeAccess is true.
        /// </summary>
        bool SecurityUnlockCalPagOnConnect { get; set; }
        bool SecurityUnlockDaqOnConnect { get; set; }
        bool SecurityUnlockPgmOnConnect { get; set; }
        bool SecurityUnlockStimOnConnect { get; set; }

        /// <summary>
        /// Gets the statistics.
        /// </summary>
        XCPMasterStatistics Statistics { get; }

        /// <summary>
        /// Information reported by the slave on connect.
        /// </summary>
        XCPMasterConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Connects to the specified device.
        /// </summary>
        bool Connect(
            string channel,
            int baudRate,
            bool initializeAccess = true);

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Requests the seed for one privilege. Returns false if no seed was obtained.
        /// </summary>
        bool GetSeed(out byte[] seed, XCPSecurityPrivilege privilege);

        /// <summary>
        /// Uploads data from device.
        /// </summary>
        bool Upload(
            int address,
            int addressExtension,
            int numberOfDataElements,
            ref byte[] buffer,
            int startIndex = 0);

        /// <summary>
        /// Uploads data from device.
        /// </summary>
        bool Upload(ObdaFen.Protocols.Xcp.Interfaces.IXCPVariable variable, out XCPUploadResult result);

        /// <summary>
        /// Uploads each variable asynchronously and returns one result per variable.
        /// </summary>
        Task<IEnumerable<XCPUploadResult>> Upload(IEnumerable<ObdaFen.Protocols.Xcp.Interfaces.IXCPVariable> variables);

        /// <summary>
        /// Writes numberOfDataElements elements from buffer, starting at startIndex, to the
        /// address. On failure it returns false and sets error to the slave's error code.
        /// </summary>
        bool Download(
            int address,
            int addressExtension,
            int numberOfDataElements,
            ref byte[] buffer,
            int startIndex,
            out XCP_ERROR_CODES error);

        /// <summary>
        /// Converts the physical value to raw form and downloads it to the variable's address. The
        /// outcome is returned in result.
        /// </summary>
        bool Download(ObdaFen.Protocols.Xcp.Interfaces.IXCPVariable variable, IConvertible value, out XCPDownloadResult result);
    }
}
