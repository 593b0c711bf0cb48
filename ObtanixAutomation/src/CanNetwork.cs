using System;

using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides methods for connecting to a remote device, programming it using a CAN network to the
    /// device selected during object creation.
    /// </summary>
    public class CanNetwork : Network
    {
        private readonly string _adapterName;
        private readonly BaudRateMode _baudRate;
        private INetworkConfiguration _configuration;

        internal CanNetwork(string adapterName, CanBaudRate baudRate, IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _adapterName = adapterName;

            // Enum.IsDefined rejects values cast from out-of-range integers before they are mapped
            // by name.
            if (!Enum.IsDefined(typeof(CanBaudRate), baudRate))
            {
                throw new ArgumentException("Baud rate is invalid.");
            }

            // The mapping is by member name, so every CanBaudRate member needs a BaudRateMode
            // member of the same name or Enum.Parse throws.
            _baudRate = (BaudRateMode)Enum.Parse(typeof(BaudRateMode), baudRate.ToString());
        }

        /// <summary>
        /// Create a session using the CANopen protocol. CanNetworks use this protocol.
        /// </summary>
        /// <remarks>
        /// The existing session will be disposed if this method succeeds.
        /// If this method fails, the existing session will be unaffected.
        /// </remarks>
        /// <param name="remoteNodeId">CAN node ID of the remote targeted device.</param>
        /// <param name="timeoutSeconds">
        /// Timeout for this session in seconds.
        /// This timeout will be used for transactions.
        /// </param>
        /// <param name="sidLocation">
        /// File path to a .sid file which is of a matching application identifier and
        /// application version to the remote device. This session declares ownership
        /// of this file location for automatic cleanup of the .sid file when calling Dispose.
        /// </param>
        /// <returns>Session for the new remote connection on success. Otherwise null.</returns>
        public Session CreateCanOpenSession(string remoteNodeId, float timeoutSeconds, string sidLocation)
        {
            // The configuration is stored before the session is created because ConfigureNetwork
            // reads it during creation; each call replaces the previous one.
            _configuration = new CanOpenConfig(_baudRate, timeoutSeconds);
            return CreateSession(remoteNodeId, sidLocation, _adapterName, null);
        }

        /// <summary>
        /// Creates an automation session with a XCP CAN device.
        /// </summary>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="sidLocation">Path to the sid file for the device</param>
        /// <returns>An automation session</returns>
        public Session CreateXcpSession(uint commandId,bool isExtendedCommandId,uint responseId,bool isExtendedResponseId, string sidLocation)
        {
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId,commandId), new CanIdentifier(isExtendedResponseId,responseId));
            // XCP addresses the device by CAN identifiers, so no node ID is passed.
            return CreateSession(string.Empty, sidLocation, _adapterName, null);
        }

        /// <summary>
        /// Creates an automation session with a XCP CAN device and a password.
        /// </summary>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="sidLocation">Path to the sid file for the device</param>
        /// <param name="password">The password to use for seed/key security when connecting to the device. If this is null an attempt will be made to run security as if the device requested it.</param>
        /// <param name="securityLevel">Determines whether the password is applied to Read/Write permissions or just Write permissions on the device.</param>
        /// <returns>An automation session</returns>
        public Session CreateXcpSession(uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, string sidLocation, string password, int securityLevel)
        {
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));
            // A null password is still wrapped; the parameter description says security is then
            // run as if the device requested it.
            SecurityCredentials securityCredentials = new SecurityCredentials(securityLevel, password);
            return CreateSession(string.Empty, sidLocation, _adapterName, securityCredentials);
        }

        /// <summary>
        /// Programs a device using the supplied .S19 or .A2L file with a path to the pDLL.
        /// </summary>
        /// <param name="filePath">
        /// Path to a .s19 or .A2L file location containing device firmware.
        /// </param>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="progressUpdated">
        /// Optional viewer to receive incremental updates on the progress of the programming operation.
        /// </param>
        /// <param name="securityDllPath">
        /// Path to the seed and key DLL used to unlock the device.
        /// For the seed and key DLL's interface please download the BasicXcp.h header file
        /// from the support center.
        /// </param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Obtanix.Automation.Progress> progressUpdated, string securityDllPath)
        {
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));
            // The session has no SID document and is disposed once loading ends, even when loading
            // throws.
            using (Session session = CreateSession(string.Empty, (ISidDocumentProvider)null, _adapterName, null))
            {
                session.LoadApplication(filePath, securityDllPath, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a device using the supplied .S19 or .A2L file with a path to the pDLL and 
        /// password to use with communicating with the device.
        /// </summary>
        /// <param name="filePath">
        /// Path to a .s19 or .A2L file location containing device firmware.
        /// </param>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="progressUpdated">
        /// Optional viewer to receive incremental updates on the progress of the programming operation.
        /// </param>
        /// <param name="securityDllPath">
        /// Path to the seed and key DLL used to unlock the device.
        /// For the seed and key DLL's interface please download the BasicXcp.h header file
        /// from the support center.
        /// </param>
        /// <param name="password">The user provided password to use with communicating with the device.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Obtanix.Automation.Progress> progressUpdated, string securityDllPath, string password)
        {
            _configuration = new XcpCanConfig(_baudRate, new CanIdentifier(isExtendedCommandId, commandId), new CanIdentifier(isExtendedResponseId, responseId));
            // The password goes to LoadApplication rather than into session credentials.
            using (Session session = CreateSession(string.Empty, (ISidDocumentProvider)null, _adapterName, null))
            {
                session.LoadApplication(filePath, securityDllPath, password, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a device using the supplied .S19 or .A2L file with a path to the pDLL.
        /// </summary>
        /// <param name="filePath">
        /// Path to a .s19 or .A2L file location containing device firmware.
        /// </param>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="progressAdapter">
        /// Optional progress adapter to receive incremental updates on the progress of the programming operation.
        /// </param>
        /// <param name="securityDllPath">
        /// Path to the seed and key DLL used to unlock the device.
        /// For the seed and key DLL's interface please download the BasicXcp.h header file
        /// from the support center.
        /// </param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, ProgressAdapter progressAdapter, string securityDllPath)
        {
            // A null adapter is passed on as a null progress action.
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressAdapter == null ? null : progressAdapter.ProgressAction, securityDllPath);
        }

        /// <summary>
        /// Programs a device using the supplied .S19 or .A2L file with a path to the pDLL.
        /// </summary>
        /// <param name="filePath">
        /// Path to a .s19 or .A2L file location containing device firmware.
        /// </param>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        /// <param name="progressAdapter">
        /// Optional progress adapter to receive incremental updates on the progress of the programming operation.
        /// </param>
        /// <param name="securityDllPath">
        /// Path to the seed and key DLL used to unlock the device.
        /// For the seed and key DLL's interface please download the BasicXcp.h header file
        /// from the support center.
        /// </param>
        /// <param name="password">The user provided password to use with communicating with the device.</param>
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, ProgressAdapter progressAdapter, string securityDllPath, string password)
        {
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressAdapter == null ? null : progressAdapter.ProgressAction, securityDllPath, password);
        }

        /// <summary>
        /// Programs a device using the supplied .S19 or .A2L file with a path to the pDLL.
        /// </summary>
        /// <param name="progressUpdated">
        /// Optional viewer to receive incremental updates on the progress of the programming operation.
        /// </param>
        /// <param name="filePath">
        /// Path to a .s19 or .A2L file location containing device firmware.
        /// </param>
        /// <param name="commandId">CAN identifier used to send commands to the device</param>
        /// <param name="isExtendedCommandId">Indicates whether the command identifier is extended</param>
        /// <param name="responseId">CAN identifier used to receive responses from the device</param>
        /// <param name="isExtendedResponseId">Indicates whether the response identifier is extended</param>
        [Obsolete("This method is deprecated and will be removed in a future version. Please use the other CanNetwork.ProgramDeviceXcp method.")]
        public void ProgramDeviceXcp(string filePath, uint commandId, bool isExtendedCommandId, uint responseId, bool isExtendedResponseId, Action<Obtanix.Automation.Progress> progressUpdated)
        {
            // The named argument picks the overload taking a security DLL path, so this call does
            // not loop back into itself.
            ProgramDeviceXcp(filePath, commandId, isExtendedCommandId, responseId, isExtendedResponseId, progressUpdated, securityDllPath: null);
        }

        /// <inheritdoc />
        protected override void ConfigureNetwork(INetwork network)
        {
            // Throws if no session method has run yet, because _configuration is only set there.
            _configuration.ConfigureNetwork(network);
        }
    }
}
