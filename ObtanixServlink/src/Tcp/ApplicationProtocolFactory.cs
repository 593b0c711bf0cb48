// Servlink over TCP/IP (port 666): one session per device address given, with Servlink's parameters.
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Tcp;

namespace Obtanix.Servlink.Tcp
{
    public sealed class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
    {
        public const int ServlinkPort = 666;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Servlink.ApplicationProtocolFactory _servlink = new Servlink.ApplicationProtocolFactory();

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
        {
            _synchronizingObject = synchronizingObject;
        }

        public int? DefaultPort { get { return ServlinkPort; } }

        public bool IsPortConfigurable { get { return false; } }

        public IParameterBuilder ParameterBuilder { get { return _servlink.ParameterBuilder; } }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return false;
        }

        public IParameterPollingGroup CreatePollingGroup()
        {
            return new DataAccess.Updating.ParameterPollingGroup(this, _synchronizingObject);
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, DataAccess.ISession session, ISynchronizeInvoke synchronizeObject)
        {
            return _servlink.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session, synchronizeObject);
        }

        public IUpdateGroup CreateUpdateGroup(DataAccess.ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return _servlink.CreateUpdateGroup(session, priority, updated);
        }

        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired,
            Action<Exception, string> connectFailed, Action<DataAccess.ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            foreach (var deviceId in deviceIds)
            {
                if (containsSession(deviceId.Host))
                    continue;
                var host = deviceId.Host;
                var builder = new ConnectionBuilder(host, deviceId.Port, _synchronizingObject, e => connectFailed(e, host));
                sessionCreated(new Session(interfaceDescriptoinRequired, builder));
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
            return "Servlink";
        }
    }
}
