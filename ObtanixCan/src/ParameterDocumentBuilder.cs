// Builds the parameter document of a CAN session with the parameter builder of the network's protocol (as Obtanix.Tcp's builder does).
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Can
{
    internal class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        public ICanApplicationProtocolFactory ApplicationProtocolFactory { get; set; }

        public IParameterDocument CreateParameterDocument(ISession session, DesignedDeviceApplication designedDeviceApplication)
        {
            IChangeStatus snapsToTransmitStatus =
                session.SidDocument.NonVolatileProtocol == NonVolatileProtocolType.SnapsToTransmit
                    ? (IChangeStatus)new ChangeStatus()
                    : NullChangeStatus.SINGLETON;

            return new ParameterDocument(designedDeviceApplication, session, ApplicationProtocolFactory.ParameterBuilder,
                CreateDeviceSettings, snapsToTransmitStatus);
        }

        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, System.Collections.IDictionary parameters,
            System.Collections.IDictionary arrayParameters, System.Collections.IDictionary lookupTableParameters,
            System.Collections.IDictionary logicManagerParameters, System.Collections.IDictionary structureParameters,
            ISidDocument sidDocument, ISession session)
        {
            var settingsSaver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values,
                logicManagerParameters.Values, structureParameters.Values, session, ApplicationProtocolFactory);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters,
                structureParameters, sidDocument, settingsSaver);
        }
    }
}
