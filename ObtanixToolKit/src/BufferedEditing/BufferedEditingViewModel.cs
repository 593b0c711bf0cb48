/*
 * Keeps one buffered ParameterDocument per device session, built over that device's own parameter
 * document, so edits collect without reaching the device until ApplyChanges. It follows
 * NetworkChanged from the provider, DeviceCreated from the current network, and each device's
 * document events, creating buffers as documents become available and disposing them when they
 * become unavailable. Each time a buffer is published or withdrawn, the
 * ParameterDocumentUserRegistry is told. ApplyChanges gets one ParameterWriter per session and
 * runs them in turn; each writer's finish or failure callback starts the next, and after the last
 * one the change flags are cleared, the buffers are republished and WriteFinished is raised.
 * CancelChanges replaces every buffer with a fresh one.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.DataAccess.BufferedEditing;

namespace Obtanix.ToolKit.BufferedEditing
{
	public class BufferedEditingViewModel
	{
		private INetworkProvider _networkProvider;
		private INetwork _network;
		
		/// <summary>
		/// Each ISession corresponds to ValueStore.
		/// </summary>
		private readonly Dictionary<ISession, ParameterDocument> _valueStores = new Dictionary<ISession, ParameterDocument>();
		/// <summary>
		/// Non-null only while a write run is in progress, which is exactly what IsWriting reports.
		/// </summary>
		private List<ParameterWriter> _parameterWriters;
		/// <summary>
		/// Kept as a field because List&lt;T&gt;.Enumerator is a struct, and each writer callback
		/// must advance this same copy. Current is null before the first MoveNext and after the
		/// last one.
		/// </summary>
		private List<ParameterWriter>.Enumerator _parameterWriterEnumerator;
		/// <summary>
		/// Set by any failing writer and kept for the rest of the run; ApplyChanges resets it.
		/// </summary>
		private bool _writeFailed;
		private bool _invalidState;
		/// <summary>
		/// Backing delegate for the custom DeviceAvailabilityChanged accessors.
		/// </summary>
		private Action<bool> _deviceAvailabilityChanged;
		private ParameterDocumentUserRegistry _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();

		/// <summary>
		/// A null provider is accepted. In that case no network is ever attached and Dispose skips
		/// the unhooking.
		/// </summary>
		public BufferedEditingViewModel(INetworkProvider networkProvider)
		{
			_networkProvider = networkProvider;
			if (null!=_networkProvider)
			{
				_networkProvider.NetworkChanged += NetworkChanged;
			}
		}

		/// <summary>
		/// Unhooks devices first, then disposes the buffers and the registry, then detaches from
		/// the provider and finally from the network.
		/// </summary>
		public void Dispose()
		{
			if (null != _network)
			{
				foreach (Device device in _network.Devices)
					UnsubscribeFrom(device);
			}

			foreach (ParameterDocument valueStore in _valueStores.Values)
			{
				valueStore.Changed -= ValueStoreChanged;
				valueStore.Dispose();
			}
			_valueStores.Clear();

			if (null != _parameterDocumentUserRegistry)
			{
				_parameterDocumentUserRegistry.ClearListeners();
				_parameterDocumentUserRegistry.Dispose();
				_parameterDocumentUserRegistry = null;
			}

			if (null != _networkProvider)
			{
				_networkProvider.NetworkChanged -= NetworkChanged;
				_networkProvider = null;
			}

			if (null != _network)
			{
				// Moves the DeviceCreated handler off the current network and sets _network to
				// null.
				NetworkChanged(null);
				_network = null;
			}
		}

		public bool IsWriting { get { return null != _parameterWriters; } }

		/// <summary>
		/// Sum of ParameterCount over all writers, fixed before the first writer starts.
		/// </summary>
		public int TotalParametersToWrite { get; private set; }

		/// <summary>
		/// Counts ParameterWritten callbacks, one each; the count argument of a callback is not
		/// added.
		/// </summary>
		public int ParametersWritten { get; private set; }

		/// <summary>
		/// Reports false while writing even if buffers hold changes, so AllowParameterUpdates
		/// returns true during a write run.
		/// </summary>
		public bool HasBufferedChanges
		{
			get
			{
				if (IsWriting)
				{
					return false;
				}

				foreach (ParameterDocument parameterDocument in _valueStores.Values)
				{
					if (parameterDocument.HasChanged)
					{
						return true;
					}
				}

				return false;
			}
		}

		public event Action<int> ParameterWritten;
		public event Action<bool, string> WriteFinished;
		public event Action<BufferedEditingViewModel> HasBufferedChangesChanged;

		public bool IsInvalidState
		{
			get { return _invalidState; }
			// Raises InvalidStateChanged on every set, even when the value is unchanged.
			set
			{
				_invalidState = value;
				if (null != InvalidStateChanged)
				{
					InvalidStateChanged(value);
				}
			}
		}

		public event Action<bool> InvalidStateChanged;
		public event Action<bool> DeviceAvailabilityChanged
		{
			// A delegate already in the invocation list is not added again. On a successful add,
			// all handlers are invoked with the current availability, so the new one learns the
			// state at once.
			add
			{
				if (null != _deviceAvailabilityChanged &&
					 0 <= Array.IndexOf(_deviceAvailabilityChanged.GetInvocationList(), value))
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

		public ParameterDocumentUserRegistry GetParameterDocumentUserRegistry()
		{
			return _parameterDocumentUserRegistry;
		}

		/// <summary>
		/// Needs a current network, because new buffers are built from each device's document.
		/// Edits buffered so far are discarded.
		/// </summary>
		public void CancelChanges()
		{
			//unregister updates and dispose of the value stores
			foreach (ParameterDocument valueStore in _valueStores.Values)
			{
				_parameterDocumentUserRegistry.ParametersUnavailable(valueStore);
				valueStore.Changed -= ValueStoreChanged;
				valueStore.Dispose();
			}

			//create and publish the new value stores
			ISession[] sessions = GetSessions();
			_valueStores.Clear();
			foreach (ISession session in sessions)
			{
				_valueStores.Add(session, CreateAndInitializeValueStore(session));
			}
			foreach (ParameterDocument valueStore in _valueStores.Values)
			{
				_parameterDocumentUserRegistry.ParametersAvailable(valueStore);
			}
			SignalHasBufferdChangesChanged();
		}

		/// <summary>
		/// Copies the keys so callers can clear or change the dictionary while looping.
		/// </summary>
		private ISession[] GetSessions()
		{
			var result = new List<ISession>();
			foreach (ISession session in _valueStores.Keys)
			{
				result.Add(session);
			}

			return result.ToArray();
		}

		/// <summary>
		/// The new buffer's ParameterBuilder reads the device document and is gated by
		/// AllowParameterUpdates. The caller owns the returned buffer and must later unhook Changed
		/// and dispose it.
		/// </summary>
		private ParameterDocument CreateAndInitializeValueStore(ISession session)
		{
			IParameterDocument parameterDocument = _network.GetDevice(session).ParameterDocument;
			var buildOnWriterMark = new ParameterDocument(parameterDocument.DesignedDeviceApplication,
			                                              session,
			                                              new ParameterBuilder(parameterDocument, 
			                                                                   AllowParameterUpdates),
			                                             null, new ChangeStatus());
			buildOnWriterMark.Changed += ValueStoreChanged;
			return buildOnWriterMark;
		}

		private bool AllowParameterUpdates()
		{
			return ! HasBufferedChanges;
		}

		/// <summary>
		/// A null network only detaches from the previous one.
		/// </summary>
		private void NetworkChanged(INetwork network)
		{
			if (null != _network)
			{
				_network.DeviceCreated -= DeviceCreated;
			}
			_network = network;
			if (null != _network)
			{
				_network.DeviceCreated += DeviceCreated;
			}
		}

		private void ValueStoreChanged(object obj)
		{
			SignalHasBufferdChangesChanged();
		}

		private void SignalHasBufferdChangesChanged()
		{
			if (null != HasBufferedChangesChanged)
			{
				HasBufferedChangesChanged(this);
			}
		}

		/// <summary>
		/// Withdraws the buffers from the registry first, so users see no values while devices are
		/// being written. With no sessions, WriteNextParameters finishes at once and reports
		/// success.
		/// </summary>
		public void ApplyChanges()
		{
			//pause parameter display updates until we are done writing to the devices
			foreach (ParameterDocument valueStore in _valueStores.Values)
			{
				_parameterDocumentUserRegistry.ParametersUnavailable(valueStore);
			}

			TotalParametersToWrite = 0;
			ParametersWritten = 0;
			_writeFailed = false;
			// From here, IsWriting is true until the enumerator runs out.
			_parameterWriters = new List<ParameterWriter>();
			ISession[] sessions = GetSessions();
			foreach (ISession session in sessions)
			{
				ParameterDocument parameterDocument = _valueStores[session];
				IParameterDocument backingStoreParameterDocument = _network.GetDevice(session).ParameterDocument;
				ParameterWriter parameterWriter = parameterDocument.GetParameterWriter(backingStoreParameterDocument 
				                                                                       , ParameterDocumentWriteFinished, ParameterDocumentWriteFailed);

				TotalParametersToWrite += parameterWriter.ParameterCount;
				_parameterWriters.Add(parameterWriter);
			}

			_parameterWriterEnumerator = _parameterWriters.GetEnumerator();
			WriteNextParameters();
		}

		private void WriteNextParameters()
		{
			// Skipped on the first call, since Current is still null before the first MoveNext.
			if (null != _parameterWriterEnumerator.Current)
			{
				_parameterWriterEnumerator.Current.ParameterWritten -= ParameterDocumentParameterWritten;
			}
			
			if (_parameterWriterEnumerator.MoveNext())
			{
				_parameterWriterEnumerator.Current.ParameterWritten += ParameterDocumentParameterWritten;
				_parameterWriterEnumerator.Current.Start();
			}
			else
			{
				// Cleared before ResetValueStores, so handlers of HasBufferedChangesChanged
				// already see IsWriting false.
				_parameterWriters = null;

				ResetValueStores();

				if (null != WriteFinished)
				{
					// Success is true only if no writer failed; the message is passed only on
					// failure and is null otherwise.
					WriteFinished(!_writeFailed,
					              _writeFailed ?
					              "Some parameters could not be written.  Select 'Help' and then 'Diagnostic Log...' from the menu for details." : null);
				}
			}
		}

		/// <summary>
		/// Clears change flags whether or not the write run succeeded, then republishes every
		/// buffer.
		/// </summary>
		private void ResetValueStores()
		{
			foreach (ParameterDocument valueStore in _valueStores.Values)
			{
				valueStore.ClearChanged();
				_parameterDocumentUserRegistry.ParametersAvailable(valueStore);
			}

			SignalHasBufferdChangesChanged();
		}

		private void ParameterDocumentParameterWritten(int numParameters)
		{
			ParametersWritten++;
			if (null != ParameterWritten)
			{
				ParameterWritten(ParametersWritten);
			}
		}

		private void ParameterDocumentWriteFinished()
		{
			WriteNextParameters();
		}

		/// <summary>
		/// The reason is not kept; moving on means one failing device does not stop writes to the
		/// rest.
		/// </summary>
		private void ParameterDocumentWriteFailed(string reason)
		{
			_writeFailed = true;
			WriteNextParameters();
		}

		private void DeviceCreated(Device device)
		{
			device.ParameterDocumentAvailable += ParameterDocumentAvailable;
			device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
			device.Disposed += DeviceDisposed;
			// SecurityLevelChanged is hooked only for devices that support security.
			if (device.SupportsSecurity)
			{
				device.SecurityLevelChanged += DeviceSecurityLevelChanged;	
			}
			SignalDeviceAvailabilityChanged();
		}

		/// <summary>
		/// A session that already has a buffer keeps it, along with its edits; otherwise a new
		/// buffer is created and stored. Either way, the buffer is published to the registry.
		/// </summary>
		private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
		{
			ParameterDocument valueStore = null;
			if (_valueStores.ContainsKey(parameterDocument.Session))
			{
				valueStore = _valueStores[parameterDocument.Session];
			}
			else
			{
				valueStore = CreateAndInitializeValueStore(parameterDocument.Session);
				_valueStores.Add(parameterDocument.Session, valueStore);
			}

			_parameterDocumentUserRegistry.ParametersAvailable(valueStore);
		}

		/// <summary>
		/// Ignores documents with a null or unknown session. Otherwise the buffer, and any edits in
		/// it, is withdrawn, removed and disposed.
		/// </summary>
		private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
		{
			if (null == parameterDocument.Session ||
			    !_valueStores.ContainsKey(parameterDocument.Session))
			{
				return;
			}

			ParameterDocument valueStore = _valueStores[parameterDocument.Session];
			_parameterDocumentUserRegistry.ParametersUnavailable(valueStore);
			_valueStores.Remove(parameterDocument.Session);
			valueStore.Changed -= ValueStoreChanged;
			valueStore.Dispose();
			valueStore = null;
		}

		private void DeviceDisposed(Device device)
		{
			UnsubscribeFrom(device);
			SignalDeviceAvailabilityChanged();
		}

		private void UnsubscribeFrom(Device device)
		{
			device.Disposed -= DeviceDisposed;
			device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
			device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
			device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
		}

		private void DeviceSecurityLevelChanged(Device device)
		{
			_parameterDocumentUserRegistry.DeviceSecurityLevelChanged(device);
		}

		/// <summary>
		/// Reports true only when a network is set and it lists at least one device.
		/// </summary>
		private void SignalDeviceAvailabilityChanged()
		{
			if (null != _deviceAvailabilityChanged)
			{
				_deviceAvailabilityChanged(null != _network && 0 != _network.Devices.Length);
			}
		}
	}
}
