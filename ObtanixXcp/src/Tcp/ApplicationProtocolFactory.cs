// XCP over TCP/IP: one session per device address given; the parameters are those of XCP on CAN.
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Tcp;

namespace Obtanix.Xcp.Tcp
{
    public sealed class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
    {
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public int? DefaultPort { get { return null; } }

        public bool IsPortConfigurable { get { return true; } }

        public IParameterBuilder ParameterBuilder { get { return _parameterBuilder; } }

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

        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired,
            Action<Exception, string> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            foreach (var deviceId in deviceIds)
            {
                if (containsSession(deviceId.Host))
                    continue;
                var host = deviceId.Host;
                var builder = new TransportChannelBuilder(host, deviceId.Port, _synchronizingObject, e => connectFailed(e, host));
                sessionCreated(new Session(builder, _synchronizingObject, interfaceDescriptoinRequired));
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
            return "XCP";
        }
    }
}
