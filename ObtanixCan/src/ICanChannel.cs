using System;

namespace Obtanix.Can
{
    /// <summary>
    /// A channel on a CAN bus interface that sends and receives CAN messages
    /// </summary>
    public interface ICanChannel : IDisposable
    {
        /// <summary>
        /// Let's classes know when something has been received on the CAN bus
        /// </summary>
        event CanMessageReceived MessageReceived;

        /// <summary>
        /// Localised CAN device failure - event raised to anyone interested
        /// </summary>
        event Action<string> UnrecoverableError;

        /// <summary>
        /// Add to a receive filter that will allow messages with the specfied identifiers to pass
        /// </summary>
        void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended);

        /// <summary>
        /// Send a CAN message on the channel
        /// </summary>
        void Send(CanIdentifier identifier, byte[] data);

        /// <summary>
        /// Gets a unique string identifying this channel. E.g., "Ch 0:250kBaud:Serial 1234567890:RP1210"
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets whether or not this has been disposed
        /// </summary>
        bool IsDisposed { get; }
		
		/// <summary>
        /// Removes queued messages that haven't been processed.
        /// </summary>
        void Clear();
	}
}
