using System;
using System.Net.Sockets;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// Constructs sessions based on a data stream received on either UDP or TCP socket, Web Service or CAN bus
    /// </summary>
    public interface ICanApplicationProtocolFactory : IApplicationProtocolFactory, IDisposable
    {
        /// <summary>
        /// Examines data read from the CAN bus looking for instances of the device. Adds unique
        /// instances to protocolProperties to the end of the populated protocol properties list.
        /// </summary>
        void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptoinRequired, Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession);

        /// <summary>
        /// Stop populating the protocol propertys split, report no devices found and unlock the controls
        /// </summary>
        void AbortBuildingSessions();

        /// <summary>
        /// Apply any CAN bus identifier filters necessary to restrict messages to those required by power management
        /// </summary>
        void ConfigureMessageFilter(ICanChannel canChannel);
    }

    /// <summary>
    /// Returns true when a session with this id already exists, so duplicates are skipped.
    /// </summary>
    public delegate bool ContainsSessionDelegate(string sessionId);
}
