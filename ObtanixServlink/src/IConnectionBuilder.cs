/*
 * Contract for building connections asynchronously. Each method reports the resulting connection
 * through the finished callback and session status changes through the status callback, and
 * CreateConnection also takes a callback that supplies credentials per device.
 */
using System;
using System.ComponentModel;
using static Obtanix.DataAccess.Status;

namespace Obtanix.Servlink
{
    public interface IConnectionBuilder : IDisposable
    {
        void CreateConnection(Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired, Action<SessionStatus> StatusChanged);
        void Reconnect(Action<IConnection> finished, Action<SessionStatus> StatusChanged);
        void WaitForReconnect(Action<IConnection> finished, Action<SessionStatus> StatusChanged);
        ISynchronizeInvoke SynchronizingObject
        {
            get;
        }
        string ConnectionIdentifier
        {
            get;
        }

        object Credentials
        {
            get;
        }
    }
}
