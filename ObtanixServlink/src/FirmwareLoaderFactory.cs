// Builds the Servlink loader of SCP firmware once the device's product identifier is checked (as Obtanix.Xcp.FirmwareLoaderFactory does for XCP).
using System;
using Obtanix.Firmware;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink
{
    public class FirmwareLoaderFactory : Update.IUpdateFactory, IDisposable
    {
        private ISession _session;
        private DataAccess.INetwork _network;
        private IFirmware _firmware;
        private readonly Action<IUpdateLoader> _finished;
        private readonly IUpdateLoaderFactoryServiceProvider _serviceProvider;

        public FirmwareLoaderFactory(IFirmware firmware, Action<IUpdateLoader> finished, IUpdateLoaderFactoryServiceProvider serviceProvider)
        {
            _finished = finished;
            _serviceProvider = serviceProvider;
            // Servlink programs the application directly; firmware that needs a softboot is not for it.
            if (firmware.RequiresSoftBootLoading)
            {
                serviceProvider.UpdateFileIncompatible();
                return;
            }
            _firmware = firmware;
        }

        public void Dispose()
        {
            _firmware = null;
            RemoveSessionListeners();
        }

        public void Build()
        {
            _serviceProvider.GetNetworkAndSession(SetNetworkAndSession);
        }

        private void SetNetworkAndSession(DataAccess.INetwork network, DataAccess.ISession session)
        {
            if (!(session is ISession))
            {
                SignalFailed("Application load failed... Invalid protocol for file type.");
                return;
            }
            _network = network;
            _session = (ISession)session;
            _session.Reconnecting += SessionLost;
            _session.Aborted += SessionLost;
            _session.Connection.Send(new GetProductIdentifier(ProductIdentifierReceived));
        }

        private void SessionLost(DataAccess.ISession session)
        {
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        private void ProductIdentifierReceived(Request.Request request)
        {
            if (_firmware == null) return;
            if (!request.DidSucceed)
            {
                SignalFailed("Error requesting product identifier.");
            }
            else if (_firmware.IsCompatible(((GetProductIdentifier)request).ProductIdentifier))
            {
                BuildFirmwareLoader();
            }
            else
            {
                _serviceProvider.PlatformIdMismatch(BuildFirmwareLoader);
            }
        }

        private void BuildFirmwareLoader()
        {
            _finished(new FirmwareLoader(_firmware, _network, _session));
            RemoveSessionListeners();
        }

        private void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Reconnecting -= SessionLost;
                _session.Aborted -= SessionLost;
                _session = null;
            }
        }

        private void SignalFailed(string failure)
        {
            RemoveSessionListeners();
            _serviceProvider.BuildFailure(failure);
        }
    }
}
