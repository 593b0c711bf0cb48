/*
 * Creates the parameter document for a session. The document receives the protocol factory's
 * parameter builder, a change tracker and CreateDeviceSettings as the callback that builds its
 * device settings. ApplicationProtocolFactory must be assigned before use; TcpNetwork assigns it
 * on each connect.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Tcp
{
    class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private ITcpApplicationProtocolFactory _applicationProtocolFactory;

        public IParameterDocument CreateParameterDocument(ISession session, DesignedDeviceApplication designedDeviceApplication)
        {
            // Only sessions whose SID document uses SnapsToTransmit get a real change tracker; all
            // others share NullChangeStatus.SINGLETON.
            IChangeStatus snapsToTransmitStatus =
                session.SidDocument.NonVolatileProtocol == NonVolatileProtocolType.SnapsToTransmit
                    ? (IChangeStatus)new ChangeStatus()
                    : NullChangeStatus.SINGLETON;

            return new ParameterDocument(
                designedDeviceApplication,
                session,
                _applicationProtocolFactory.ParameterBuilder,
                CreateDeviceSettings,
                snapsToTransmitStatus);
        }

        public ITcpApplicationProtocolFactory ApplicationProtocolFactory
        {
            set { _applicationProtocolFactory = value; }
            get { return _applicationProtocolFactory; }
        }

        /// <summary>
        /// Passed as a callback, so the factory field is read when the document calls it, not when
        /// the document is created. The SettingsSaver gets the value collections and the
        /// DeviceSettings gets the dictionaries themselves.
        /// </summary>
        private IDeviceSettings CreateDeviceSettings(
            IParameterDocument parameterDocument, 
            System.Collections.IDictionary parameters, 
            System.Collections.IDictionary arrayParameters, 
            System.Collections.IDictionary lookupTableParameters,
            System.Collections.IDictionary logicManagerParameters, 
            System.Collections.IDictionary structureParameters,
            ISidDocument sidDocument,
            ISession session)
        {
            SettingsSaver settingsSaver = new SettingsSaver(
                parameters.Values,
                arrayParameters.Values,
                lookupTableParameters.Values,
                logicManagerParameters.Values,
                structureParameters.Values,
                session,
                _applicationProtocolFactory
                );

            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, settingsSaver);
        }
    }
}
