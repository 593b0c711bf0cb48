/*
 * A page view that follows the live network from the service provider's INetworkProvider and keeps
 * one parameter polling group for its documents. Changing the network moves its device event hooks
 * from the old network's devices to the new one and disposes the current group. Devices then
 * report parameter documents becoming available or unavailable. The first available document
 * creates the group from the network, and the group is cleared or disposed as documents go away.
 * The polling group is reached through PollingGroupDelegate, which returns a null-object group
 * while none exists.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class OnlinePageView : PageView
    {
        private INetworkProvider _networkProvider;
        private INetwork _network;
        /// <summary>
        /// Null until a device reports an available parameter document, and set back to null
        /// whenever the network changes or no documents remain.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;   // polling group for this document

        public OnlinePageView()
        {
        }

        public OnlinePageView(PagesViewModel pagesViewModel, IServiceProvider serviceProvider,
            PresentationFactory presentationFactory) : base(pagesViewModel, serviceProvider, presentationFactory)
        {
            // Going through the property setter subscribes to network changes and builds the
            // parameter document user registry.
            NetworkProvider = (INetworkProvider)serviceProvider.GetService(typeof(INetworkProvider));
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a second Dispose call from unhooking and disposing
            // everything again.
            if (!IsDisposed && disposing)
            {
                if (_networkProvider != null)
                    _networkProvider.NetworkChanged -= NetworkChanged;
                Clear();
                if (_pollingGroup != null)
                {
                    _pollingGroup.Dispose();
                    _pollingGroup = null;
                }
                // Passing null runs the normal switch-away path, which detaches every handler from
                // the old network's devices and clears _network.
                if (_network != null)
                    NetworkChanged(null);
            }
            base.Dispose(disposing);
        }

        public INetworkProvider NetworkProvider
        {
            get { return _networkProvider; }
            private set
            {
                _networkProvider = value;
                // Each assignment subscribes to NetworkChanged and replaces the registry, so the
                // provider must not be null here.
                InitializeParameterDocumentUserRegistry();
            }
        }

        public override IServiceProvider ServiceProvider
        {
            get { return base.ServiceProvider; }
            protected set
            {
                base.ServiceProvider = value;
                // Replacing the service provider also picks up that provider's network provider
                // and rebuilds the registry through the NetworkProvider setter.
                NetworkProvider = (INetworkProvider)value.GetService(typeof(INetworkProvider));
            }
        }

        /// <summary>
        /// Sets up the parameter document user registry
        /// </summary>
        private void InitializeParameterDocumentUserRegistry()
        {
            _networkProvider.NetworkChanged += NetworkChanged;
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry(_networkProvider);
        }

        /// <summary>
        /// Should be overridden if a subclass wants access to the polling delegate method
        /// </summary>
        protected override ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            // Handed to the registry, so polling code always reaches this view's current group
            // rather than a copy taken when the view was created.
            get { return GetPollingGroup; }
        }

        public override void Clear()
        {
            base.Clear();
            if (_pollingGroup != null)
                _pollingGroup.Clear();
        }

        /// <summary>
        /// The order matters: detach from the old network's devices first, then dispose the group
        /// that belongs to the old network, and only then listen for devices on the new one.
        /// </summary>
        private void NetworkChanged(INetwork network)
        {
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
                // Calling DeviceDisposed here just removes this view's handlers; the devices
                // themselves are not disposed.
                foreach (Device device in _network.Devices)
                    DeviceDisposed(device);
            }

            _network = network;
            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }

            if (_network != null)
                _network.DeviceCreated += DeviceCreated;
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            // Callers never get null; while no group exists they receive the shared null-object
            // group.
            if (_pollingGroup == null)
                return NullParameterPollingGroup.Singleton;
            return _pollingGroup;
        }

        /// <summary>
        /// Devices that appear on the current network get their dispose and document events routed
        /// to this view.
        /// </summary>
        private void DeviceCreated(Device device)
        {
            device.Disposed += DeviceDisposed;
            device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
            device.ParameterDocumentAvailable += ParameterDocumentAvailable;
        }

        private void DeviceDisposed(Device device)
        {
            device.Disposed -= DeviceDisposed;
            device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
            device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
        }

        /// <summary>
        /// When the registry still holds documents, only the group's parameters are dropped; when
        /// it holds none, the group is disposed and a later available document creates a new one.
        /// </summary>
        public void ParameterDocumentUnavailable(IParameterDocument paramDocument)
        {
            if (_pollingGroup == null)
                return;

            // If our registry still has documents, remove the parameters but keep the polling group
            // If the registry is out of documents, dispose of the polling group
            if (ParameterDocumentUserRegistry != null && ParameterDocumentUserRegistry.ContainsParameterDocuments)
            {
                _pollingGroup.Clear();
                return;
            }
            _pollingGroup.Dispose();
            _pollingGroup = null;
        }

        public void ParameterDocumentAvailable(IParameterDocument paramDocument)
        {
            // With no network, the shared null group stands in so the view still has a group to
            // hand out.
            if (_pollingGroup == null)
                _pollingGroup = _network == null ? NullParameterPollingGroup.Singleton : _network.CreatePollingGroup();
        }
    }
}
