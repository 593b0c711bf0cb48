/*
 * Keeps an editable copy of each connected device's parameter document, so that edits can be
 * collected and later written to the devices in one pass or thrown away. Device events from the
 * network provider create or drop one copy per session in _valueStores. Each copy is announced to
 * ParameterDocumentUserRegistry, so listeners work against the copy rather than the device.
 * ApplyChanges builds one ParameterWriter per session and runs them one after another, with each
 * writer's finish or fail callback starting the next, until the copies are reset and the result is
 * reported. CancelChanges rebuilds every copy from the device's current document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Shared;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class BufferedEditingViewModel : ComponentViewModelBase, IContainerViewModel
    {
        private readonly BufferedEditingViewDescriptor _descriptor;
        private INetworkProvider _networkProvider;
        private INetwork _network;
        /// <summary>
        /// Non-null only while a write run is in progress. IsWriting reads its nullness, and
        /// WriteNextParameters sets it back to null once the last writer has ended.
        /// </summary>
        private List<ParameterWriter> _parameterWriters;
        /// <summary>
        /// Walks _parameterWriters so that writers run one at a time. A List enumerator's Current
        /// is null before the first MoveNext and after the last one, which lets WriteNextParameters
        /// check it before detaching a handler.
        /// </summary>
        private List<ParameterWriter>.Enumerator _parameterWriterEnumerator;
        private bool _invalidState;
        /// <summary>
        /// One buffered copy per device session; the keys are the sessions whose documents are
        /// currently available.
        /// </summary>
        private Dictionary<ISession, ParameterDocument> _valueStores = new Dictionary<ISession, ParameterDocument>();
        private Action<bool> _deviceAvailabilityChanged;
        private IUserInteraction _userInteraction;
        private int _parameterWrittenCount;
        /// <summary>
        /// Sum of ParameterCount over all writers of the current run; it is the target that
        /// ParametersWritten counts toward.
        /// </summary>
        private int _totalParametersToWrite;

        public BufferedEditingViewModel(BufferedEditingViewDescriptor descriptor, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            PollingGroupProvider = pollingGroupProvider;
            // The provider is optional. Without it no network is ever set, so no devices are seen
            // and no value stores are created.
            _networkProvider = serviceProvider.GetService(typeof(INetworkProvider)) as INetworkProvider;
            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged += NetworkChanged;
            }
            _descriptor.ChildAdded += _descriptor_ChildAdded;
            _descriptor.ChildRemoved += _descriptor_ChildRemoved;
        }

        /// <summary>
        /// Releases the registry first so its listeners are gone before the copies they use are
        /// disposed. It then detaches from every device, and calls NetworkChanged(null) to unhook
        /// DeviceCreated from the network.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (ParameterDocumentUserRegistry != null)
            {
                ParameterDocumentUserRegistry.ClearListeners();
                ParameterDocumentUserRegistry.Dispose();
                ParameterDocumentUserRegistry = null;
            }
            foreach (ParameterDocument valueStore in _valueStores.Values)
            {
                valueStore.Changed -= ValueStoreChanged;
                valueStore.Dispose();
            }
            _valueStores.Clear();
            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged -= NetworkChanged;
                _networkProvider = null;
            }
            if (_network != null)
            {
                // SecurityLevelChanged is removed from every device, even though DeviceCreated
                // only attaches it where security is supported; removing a handler that was never
                // added has no effect.
                foreach (Device device in _network.Devices)
                {
                    device.Disposed -= DeviceDisposed;
                    device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
                    device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
                    device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
                }
                NetworkChanged(null);
                _network = null;
            }
            _descriptor.ChildAdded -= _descriptor_ChildAdded;
            _descriptor.ChildRemoved -= _descriptor_ChildRemoved;
        }

        public string Title
        {
            get { return _descriptor.Title.ToString(); }
        }

        public event Action<IControlDescriptor> ChildAdded
        {
            add
            {
                // A new subscriber is called right away once for each child already in the
                // container, so it sees existing children as well as later ones. Other subscribers
                // are not called again.
                _childAdded += value;
                if (ContainerNode != null)
                {
                    foreach (IControlDescriptor childNode in ContainerNode.Children)
                    {
                        value(childNode);
                    }
                }
            }
            remove
            {
                _childAdded -= value;
            }
        }

        private event Action<IControlDescriptor> _childAdded;

        public Node ContainerNode
        {
            get { return _descriptor; }
        }
        public event Action<IControlDescriptor> ChildRemoved;
        public event Action<Node> ContainerNodeChanged;

        public virtual ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; private set; }

        public virtual ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        public bool IsWriting
        {
            get { return _parameterWriters != null; }
        }

        public int TotalParametersToWrite
        {
            get { return _totalParametersToWrite; }
            private set
            {
                _totalParametersToWrite = value;
                SignalPropertyChanged(() => TotalParametersToWrite);
            }
        }

        public int ParametersWritten
        {
            get { return _parameterWrittenCount; }
            private set
            {
                _parameterWrittenCount = value;
                SignalPropertyChanged(() => ParametersWritten);
            }
        }

        /// <summary>
        /// Reports false while a write is running, even though the copies still hold changes until
        /// the run ends.
        /// </summary>
        public bool HasBufferedChanges
        {
            get
            {
                if (IsWriting) return false;
                foreach (ParameterDocument valueStore in _valueStores.Values)
                {
                    if (valueStore.HasChanged) return true;
                }
                return false;
            }
        }

        public event Action<bool> DeviceAvailabilityChanged
        {
            add
            {
                // A handler already in the invocation list is not added a second time. After an
                // add, every subscriber, not only the new one, is called with the current
                // availability.
                if (_deviceAvailabilityChanged != null && Array.IndexOf(_deviceAvailabilityChanged.GetInvocationList(), value) >= 0)
                {
                    return;
                }
                _deviceAvailabilityChanged += value;
                SignalDeviceAvailabilityChanged();
            }
            remove
            {
                _deviceAvailabilityChanged -= value;
            }
        }

        public string FailureMessage { get; private set; }

        ////////////////////////////////////////////////////////////////////////////
        /// PRIVATE METHODS
        ////////////////////////////////////////////////////////////////////////////

        private ISession[] GetSessions()
        {
            List<ISession> result = new List<ISession>();
            foreach (ISession session in _valueStores.Keys)
            {
                result.Add(session);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Requires _network to be set and to hold a device for the session. The new document takes
        /// the device document's designed application and the session, and its ParameterBuilder
        /// reads from the device document and consults AllowParameterUpdates.
        /// </summary>
        private ParameterDocument CreateAndInitializeValueStore(ISession session)
        {
            IParameterDocument originalData = _network.GetDevice(session).ParameterDocument;
            ParameterDocument valueStore = new ParameterDocument(originalData.DesignedDeviceApplication, session, new DataAccess.BufferedEditing.ParameterBuilder(originalData, AllowParameterUpdates), null, new ChangeStatus());
            valueStore.Changed += ValueStoreChanged;
            return valueStore;
        }

        /// <summary>
        /// Handed to each ParameterBuilder. It returns true when no copy has pending edits, and
        /// also while a write runs, because HasBufferedChanges is false then.
        /// </summary>
        private bool AllowParameterUpdates()
        {
            return !HasBufferedChanges;
        }

        private void ValueStoreChanged(object obj)
        {
            // Requerying lets bound commands re-evaluate their enabled state after an edit, for
            // example those that call CanApplyOrCancelChanges.
            CommandManager.InvalidateRequerySuggested();
            HasBufferedChangesChanged?.Invoke(this);
        }

        public void CancelChanges()
        {
            //Dispose of all of the old value stores. 
            foreach (ParameterDocument doc in _valueStores.Values)
            {
                ParameterDocumentUserRegistry.ParametersUnavailable(doc);
                doc.Changed -= ValueStoreChanged;
                doc.Dispose();
            }

            //Create new value stores with the original values. 
            ISession[] outstandingSessions = GetSessions();
            _valueStores.Clear();
            foreach (ISession session in outstandingSessions)
            {
                _valueStores.Add(session, CreateAndInitializeValueStore(session));
            }

            foreach (ParameterDocument doc in _valueStores.Values)
            {
                ParameterDocumentUserRegistry.ParametersAvailable(doc);
            }
        }

        public bool CanApplyOrCancelChanges()
        {
            return HasBufferedChanges;
        }

        /// <summary>
        /// The registry is told every copy is unavailable before writing starts. Only
        /// ResetValueStores makes the copies available again, after the last writer ends. Every
        /// session in _valueStores must still have a device in _network.
        /// </summary>
        public void ApplyChanges()
        {
            //Tell the value stores to go "stale" so they don't try to access the devices for us. 
            foreach (ParameterDocument valueStore in _valueStores.Values)
            {
                ParameterDocumentUserRegistry.ParametersUnavailable(valueStore);
            }

            TotalParametersToWrite = 0;
            ParametersWritten = 0;
            FailureMessage = null;

            //Setup up the parameter writers. 
            _parameterWriters = new List<ParameterWriter>();
            SignalPropertyChanged(() => IsWriting);

            foreach (ISession session in GetSessions())
            {
                IParameterDocument originalData = _network.GetDevice(session).ParameterDocument;
                ParameterWriter writer = _valueStores[session].GetParameterWriter(originalData, ParameterDocumentWriteFinished, ParameterDocumentWriteFailed);

                // Example: two writers with ParameterCount 3 and 5 make the total 8.
                TotalParametersToWrite += writer.ParameterCount;

                _parameterWriters.Add(writer);
            }

            // Only the first writer is started here. Each writer's finish or fail callback calls
            // WriteNextParameters, which starts the next one.
            _parameterWriterEnumerator = _parameterWriters.GetEnumerator();
            WriteNextParameters();
        }

        /// <summary>
        /// Detaches the progress handler from the writer that just ended, then starts the next
        /// writer. When none remain it ends the run: IsWriting becomes false, the copies are reset
        /// and re-announced, and WriteFinished reports success only if FailureMessage stayed empty.
        /// </summary>
        private void WriteNextParameters()
        {
            if (_parameterWriterEnumerator.Current != null)
            {
                _parameterWriterEnumerator.Current.ParameterWritten -= ParameterDocumentParameterWritten;
            }

            //Has writing completed? 
            if (!_parameterWriterEnumerator.MoveNext())
            {
                _parameterWriters = null;
                SignalPropertyChanged(() => IsWriting);

                //Reset the value stores. 
                ResetValueStores();

                // A failure does not stop later writers. Each failure overwrites FailureMessage,
                // so only the last reason is shown and reported.
                if (!string.IsNullOrEmpty(FailureMessage))
                {
                    _userInteraction.DisplayError("Error", FailureMessage);
                    SignalPropertyChanged(() => FailureMessage);
                }
                WriteFinished?.Invoke(string.IsNullOrEmpty(FailureMessage), FailureMessage);
                // Raised after ResetValueStores has cleared the change flags, so listeners read
                // HasBufferedChanges as false.
                HasBufferedChangesChanged?.Invoke(this);

                return;
            }

            _parameterWriterEnumerator.Current.ParameterWritten += ParameterDocumentParameterWritten;
            _parameterWriterEnumerator.Current.Start();
        }

        private void ResetValueStores()
        {
            // ClearChanged makes the written values the new unchanged state, and then the registry
            // is given the copies back.
            foreach (ParameterDocument valueStore in _valueStores.Values)
            {
                valueStore.ClearChanged();
                ParameterDocumentUserRegistry.ParametersAvailable(valueStore);
            }
        }

        private void ParameterDocumentParameterWritten(int numParameters)
        {
            // Counts one per event whatever numParameters is; numParameters is only passed on to
            // ParameterWritten listeners.
            ParametersWritten++;
            ParameterWritten?.Invoke(numParameters);
        }

        private void ParameterDocumentWriteFinished()
        {
            WriteNextParameters();
        }

        private void ParameterDocumentWriteFailed(string reason)
        {
            FailureMessage = reason;
            WriteNextParameters();
        }

        ////////////////////////////////////////////////////////////////////////////
        /// NETWORK HANDLING
        ////////////////////////////////////////////////////////////////////////////

        private void NetworkChanged(INetwork network)
        {
            // Unhooks the previous network before switching, so it no longer reports DeviceCreated
            // here. Passing null, as Dispose does, only detaches.
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
            }

            _network = network;

            if (_network != null)
            {
                _network.DeviceCreated += DeviceCreated;
            }
        }

        private void DeviceCreated(Device device)
        {
            device.ParameterDocumentAvailable += ParameterDocumentAvailable;
            device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;

            device.Disposed += DeviceDisposed;

            // Security changes are only followed on devices that support security.
            if (device.SupportsSecurity)
            {
                device.SecurityLevelChanged += DeviceSecurityLevelChanged;
            }

            // Availability is re-evaluated from the network's device count.
            SignalDeviceAvailabilityChanged();
        }

        private void DeviceDisposed(Device device)
        {
            device.Disposed -= DeviceDisposed;

            device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
            device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
            device.SecurityLevelChanged -= DeviceSecurityLevelChanged;

            SignalDeviceAvailabilityChanged();
        }

        ////////////////////////////////////////////////////////////////////////////
        /// DEVICE EVENTS
        ////////////////////////////////////////////////////////////////////////////

        private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            ParameterDocument valueStore = null;

            // A session that already has a copy keeps it, along with its pending edits. Otherwise
            // a fresh copy is built from the device document and stored.
            if (_valueStores.ContainsKey(parameterDocument.Session))
            {
                valueStore = _valueStores[parameterDocument.Session];
            }
            else
            {
                valueStore = CreateAndInitializeValueStore(parameterDocument.Session);
                _valueStores.Add(parameterDocument.Session, valueStore);
            }

            ParameterDocumentUserRegistry.ParametersAvailable(valueStore);
        }

        private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            // Ignores documents without a session or whose session has no copy. Otherwise the copy
            // is withdrawn from the registry, removed and disposed, and any unapplied edits in it
            // are dropped.
            if (parameterDocument.Session == null || !_valueStores.ContainsKey(parameterDocument.Session)) return;
            ParameterDocument valueStore = _valueStores[parameterDocument.Session];
            ParameterDocumentUserRegistry.ParametersUnavailable(valueStore);
            _valueStores.Remove(parameterDocument.Session);
            valueStore.Changed -= ValueStoreChanged;
            valueStore.Dispose();
            valueStore = null;
        }

        private void DeviceSecurityLevelChanged(Device device)
        {
            ParameterDocumentUserRegistry.DeviceSecurityLevelChanged(device);
        }

        private void _descriptor_ChildAdded(Node node)
        {
            // Forwards the descriptor's child events to subscribers, casting each node to
            // IControlDescriptor.
            _childAdded?.Invoke((IControlDescriptor)node);
        }

        private void _descriptor_ChildRemoved(Node node)
        {
            ChildRemoved?.Invoke((IControlDescriptor)node);
        }

        private void SignalDeviceAvailabilityChanged()
        {
            // True only when a network is set and it lists at least one device.
            _deviceAvailabilityChanged?.Invoke(_network != null && _network.Devices.Length > 0);
        }
    }
}
