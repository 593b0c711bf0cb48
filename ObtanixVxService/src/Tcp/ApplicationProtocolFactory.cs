// The TCP protocol of a VxWorks service (port 667): builds its sessions; it holds no parameters.
namespace Obtanix.VxService.Tcp
{
    using System;
    using System.ComponentModel;
    using Obtanix.DataAccess;
    using Obtanix.Tcp;

    public sealed class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
    {
        public const int ServicePort = 667;
        private readonly ISynchronizeInvoke _synchronizingObject;

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public int? DefaultPort { get { return ServicePort; } }

        public bool IsPortConfigurable { get { return true; } }

        public IParameterBuilder ParameterBuilder { get { return null; } }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return false;
        }

        public IParameterPollingGroup CreatePollingGroup()
        {
            return new DataAccess.Updating.ParameterPollingGroup(this, _synchronizingObject);
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject)
        {
            return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session, synchronizeObject);
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }

        /// <summary>
        /// A session is built for each device not yet held; sessionCreated comes before connecting so
        /// the network's listeners see every session event.
        /// </summary>
        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired,
            Action<Exception, string> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            foreach (var deviceId in deviceIds)
            {
                if (containsSession(deviceId.Host))
                    continue;
                var session = new Session(deviceId.Host, deviceId.Port, _synchronizingObject);
                sessionCreated(session);
                session.Connect(e => connectFailed(e, session.Identifier));
            }
        }

        public NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port)
        {
            return new NetworkProperties.DeviceIdentifier(host, port);
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return "VxWorks Service";
        }
    }
}
