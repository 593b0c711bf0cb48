/*
 * Presents one ISession as a list row whose display properties are read live from the session and
 * which tracks the designed device bound to that session. The constructor subscribes to the
 * session's PropertyChanged, and every such change re-raises this item's status and network-name
 * notifications. Update and CheckForBoundDevice resolve the bound device through the BindingCache,
 * falling back to ToolController.ToolDeviceNone when nothing matches. Assigning a new device
 * instance raises PropertyChanged and SessionDeviceChanged. Dispose must be called to detach from
 * the session's event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public class SessionListItem : INotifyPropertyChanged, IDisposable
	{
		public event Action<ISession, DesignedDeviceApplication> SessionDeviceChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		private IEnumerable<DesignedDeviceApplication> _toolDevices;

		private DesignedDeviceApplication _boundDevice;

		private BindingCache _bindingCache;

		public bool IsSelected { get; set; }

		public ISession Session { get; private set; }

		public string NetworkDeviceName { get { return Session.DeviceNetworkId; } }

		public IEnumerable<DesignedDeviceApplication> ToolDevices
		{
			get { return _toolDevices; }
			set
			{
				_toolDevices = value;
				SignalPropertyChanged(() => ToolDevices);
			}
		}

		public DesignedDeviceApplication BoundDevice
		{
			get { return _boundDevice; }
			set
			{
				// The comparison is by reference, so reassigning the same instance raises neither
				// PropertyChanged nor SessionDeviceChanged.
				if (ReferenceEquals(_boundDevice, value))
				{
					return;
				}
				_boundDevice = value;
				SignalPropertyChanged(() => BoundDevice);
				// A null device raises no SessionDeviceChanged, but ToolDeviceNone is a real
				// object, so unbinding through Update or CheckForBoundDevice still raises it.
				if (SessionDeviceChanged != null && BoundDevice != null)
				{
					SessionDeviceChanged(Session, BoundDevice);
				}
			}
		}

		/// <summary>
		/// Appending an empty string turns a null ApplicationId into "" instead of null.
		/// </summary>
		public string ApplicationId { get { return Session.ApplicationId + ""; } }

		public string SessionStatus { get { return Session.Status + ""; } }

		public double SidRetrievingProgress { get { return Session.Status.ProgressValue; } }

		public bool ShowSidRetrievingProgress { get { return Session.Status.IsRetrievingSid; } }

		public SessionListItem(ISession session, IList<DesignedDeviceApplication> toolDevices, BindingCache bindingCache)
		{
			Session = session;
			_bindingCache = bindingCache;
			ToolDevices = toolDevices;
			((INotifyPropertyChanged)Session).PropertyChanged += SessionPropertyChanged;
		}

		public void Update(ISession session, BindingCache bindingCache)
		{
			_bindingCache = bindingCache;
			var deviceName = _bindingCache.GetDesignedDeviceName(session);
			// Devices are matched by DefaultName, and the first match wins. A name the cache
			// cannot resolve matches no device, so the item binds to ToolDeviceNone.
			var matchingDevice = ToolDevices.FirstOrDefault(device => device.Name.DefaultName.Equals(deviceName));

			BoundDevice = matchingDevice ?? ToolController.ToolDeviceNone;

			SignalPropertyChanged(() => ApplicationId);
			UpdateStatusProperties();
		}

		public void CheckForBoundDevice()
		{
			var binding = _bindingCache.FindBinding(Session);
			BoundDevice = binding != null ? binding.DesignedDevice : ToolController.ToolDeviceNone;
		}

		private void UpdateStatusProperties()
		{
			SignalPropertyChanged(() => SessionStatus);
			SignalPropertyChanged(() => SidRetrievingProgress);
			SignalPropertyChanged(() => ShowSidRetrievingProgress);
		}

		private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged.Notify(property);
			}
		}

		/// <summary>
		/// The sender and the property name are ignored, so any change on the session re-signals
		/// all three status properties and NetworkDeviceName.
		/// </summary>
		private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateStatusProperties();
			SignalPropertyChanged(() => NetworkDeviceName);
		}

		public void Dispose()
		{
			((INotifyPropertyChanged)Session).PropertyChanged -= SessionPropertyChanged;
		}
	}
}
