/*
 * Prepares a firmware loader for an XCP session. The firmware must require soft boot loading, and
 * the session must be an XCP Session. The device platform id is then requested and checked against
 * the firmware. A mismatch is passed to the service provider, which can still proceed through the
 * continuation it is given. While waiting, session aborts or reconnects are reported as build
 * failures. Listeners are removed when the loader is produced or a failure is reported.
 */
using Obtanix.Firmware;
using Obtanix.Sid;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    public class FirmwareLoaderFactory : Update.IUpdateFactory, System.IDisposable
    {
        Session _session;
        DataAccess.INetwork _network;
        IFirmware _firmware;
        System.Action<IUpdateLoader> _finished;
        IUpdateLoaderFactoryServiceProvider _serviceProvider;

        public FirmwareLoaderFactory(IFirmware firmware, System.Action<IUpdateLoader> finished, IUpdateLoaderFactoryServiceProvider serviceProvider)
        {
            // Incompatible firmware is reported at once and the fields stay unset, so Build must
            // not be called afterwards.
            if (!firmware.RequiresSoftBootLoading)
            {
                serviceProvider.UpdateFileIncompatible();
                return;
            }

            _firmware = firmware;
            _finished = finished;
            _serviceProvider = serviceProvider;
        }

        public void Dispose()
        {
            _firmware = null;
            RemoveSessionListeners();
        }

        public void Build()
        {
            // The rest of the build continues asynchronously in SetNetworkAndSession once the
            // provider supplies a network and session.
            _serviceProvider.GetNetworkAndSession(SetNetworkAndSession);
        }

        private void RemoveSessionListeners()
        {
            if(_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= SessionReconnecting;
                _session = null;
            }
        }

        void SetNetworkAndSession(DataAccess.INetwork network, DataAccess.ISession session)
        {
            if (!(session is Session))
            {
                SignalFailed("Application load failed... Invalid protocol for file type.");
            }
            else
            {
                _network = network;
                _session = (Session)session;
                // Subscribing before the id request means a lost connection while waiting is
                // reported.
                _session.Reconnecting += SessionReconnecting;
                _session.Aborted += SessionAborted;
                GetIdentification getPlatformId = new GetIdentification(Command.GetId.GetIdRequestIdType.PlatformId, GetPlatformIdReceived);
                _session.Connection.Execute(getPlatformId);
            }
        }

        void SessionReconnecting(DataAccess.ISession session)
        {
            NotifyConnectionLost();
        }

        void SessionAborted(DataAccess.ISession session)
        {
            NotifyConnectionLost();
        }

        void NotifyConnectionLost()
        {
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        void GetPlatformIdReceived(XcpOperation getPlatformId)
        {
            if (!getPlatformId.DidSucceed)
            {
                SignalFailed("Error requesting platform id.");
            }
            else if (_firmware.IsCompatible(((GetIdentification)getPlatformId).Identification))
            {
                BuildFirmwareLoader();
            }
            else
            {
                // BuildFirmwareLoader is passed as the continuation, so the provider decides
                // whether a mismatched platform may still be loaded.
                _serviceProvider.PlatformIdMismatch(BuildFirmwareLoader);
            }
        }

        private void BuildFirmwareLoader()
        {
            _finished(new FirmwareLoader(_firmware, _network, _session));
            // Listeners are removed after the loader is handed over, so later session events no
            // longer report failures here.
            RemoveSessionListeners();
        }

        public void SignalFailed(string failure)
        {
            RemoveSessionListeners();
            _serviceProvider.BuildFailure(failure);
        }
    }
}
