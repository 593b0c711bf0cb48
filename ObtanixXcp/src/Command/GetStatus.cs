using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// Gets status information from the server concerning the current session status and the security status of the server.<br/>
    /// Unlocking resources can be done before connecting in order to be effective during the session.<br/>
    /// This command can be send at any time aside from the unlock procedure, where this command will cause the password to be lost, so avoid doing this.<br/>
    /// Also make sure being in an unlock proces is optional, if the unlock is not succeeded this command will also cause a password failure,<br/>
    /// so only send this while being unlocked.
    /// </summary>
    internal class GetStatus : Command
    {
        private CurrentSessionStatus _currentSessionStatus;
        private CurrentResourceProtection _currentResourceProtection;
        private int _sessionConfigurationId;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetStatus"/> class.
        /// </summary>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public GetStatus(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetStatus, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// Gets if the programming resource is protected by a security access password.
        /// </summary>
        public bool ProgrammingProtectedBySeedKey
        {
            get { return _currentResourceProtection.HasFlag(CurrentResourceProtection.Pgm); }
        }

         /// <summary>
        /// Gets if the calibration resource is protected by a security access password.
        /// </summary>
        public bool CalibrationProtectedBySeedKey
        {
            get { return _currentResourceProtection.HasFlag(CurrentResourceProtection.CalPag); }
        }

       /// <summary>
        /// Reads the data the server has send in its response message.
        /// </summary>
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            _currentSessionStatus = (CurrentSessionStatus) argStream.ReadUInt8();
            _currentResourceProtection = (CurrentResourceProtection)argStream.ReadUInt8();
            argStream.ReadUInt8(); // Reserved
            // The session configuration id is read with the stream's current byte order.
            _sessionConfigurationId = argStream.ReadInt16();
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
