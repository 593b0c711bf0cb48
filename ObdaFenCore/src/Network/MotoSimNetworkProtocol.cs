#region Using

using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

#endregion Using

namespace ObdaFen.Core.Network
{
    public abstract class MotoSimNetworkProtocol
    {
        #region Public Methods

        /// <summary>
        /// Takes a message received on the port and extracts out the relevant information for logging purposes.
        /// </summary>
        public bool ResolveLogPacket(Byte[] buffer, out MotoSimNetworkLogMessage netLogMessage)
        {
            // An out parameter must be assigned on every path, so callers always get a message
            // object.
            netLogMessage = new MotoSimNetworkLogMessage();

            return false;
        }

        public void PacketizeSimulationMessageValue(float value, out Byte[] buffer)
        {
            // Each call hands back a newly allocated six-byte array.
            buffer = new Byte[6];
        }
        #endregion Public Methods
    }
}
