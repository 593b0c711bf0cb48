using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;
using Obtanix.Settings;

namespace Obtanix.Servlink
{
    /// <summary>
    /// A network over one point-to-point link (a serial port or a phone line), which holds at most
    /// one session at a time.
    /// </summary>
    public abstract class SingleSessionNetwork : NetworkBase
    {
        private readonly ApplicationProtocolFactory _applicationProtocolFactory;

        protected SingleSessionNetwork(ISynchronizeInvoke synchronizingObject, INetworkPropertiesStore propertiesStore)
            : this(synchronizingObject, propertiesStore, new ApplicationProtocolFactory())
        {
        }

        private SingleSessionNetwork(ISynchronizeInvoke synchronizingObject, INetworkPropertiesStore propertiesStore, ApplicationProtocolFactory applicationProtocolFactory)
            : base(synchronizingObject, new ParameterDocumentBuilder(applicationProtocolFactory,
                (document, parameters, arrays, tables, logicManagers, structures, sid, session) => new DeviceSettings(document, parameters, arrays, tables,
                    logicManagers, structures, sid, new SettingsSaver(parameters.Values, arrays.Values, tables.Values, logicManagers.Values,
                        structures.Values, session, applicationProtocolFactory))), propertiesStore)
        {
            _applicationProtocolFactory = applicationProtocolFactory;
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory { get { return _applicationProtocolFactory; } }

        public override bool IsSingleDeviceNetwork { get { return true; } }

        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            if (!CanConnect) return;
            try
            {
                AddSession(CreateSession(interfaceDescriptoinRequired, SynchronizingObject));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "Servlink");
                connectFailed(e.Message);
            }
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ParameterPollingGroup(_applicationProtocolFactory, SynchronizingObject);
        }

        protected abstract ISession CreateSession(bool interfaceDescriptoinRequired, ISynchronizeInvoke synchronizingObject);
    }
}
