/*
 * Declares what a TCP application protocol supplies to the network: its default port, whether the
 * port can be configured, polling groups, device identifiers, and session building that reports
 * through callbacks.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    public interface ITcpApplicationProtocolFactory : IApplicationProtocolFactory, IDisposable
    {
        int? DefaultPort { get; }

        IParameterPollingGroup CreatePollingGroup();

        /// <summary>
        /// Results come back only through the callbacks: connectFailed gets the error and a session
        /// id, and containsSession lets the protocol check for an existing session id.
        /// </summary>
        void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired, 
            Action<Exception, string> connectFailed, Action<ISession> sessionCreated, 
            ContainsSessionDelegate containsSession);

        NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port);

        bool IsPortConfigurable { get; }
    }
}
