/*
 * Exposes NetworkProperties through a WPF Freezable with dependency properties so that a binding
 * view can edit the last-used and last-connected device lists for the selected protocol. Each read
 * of DeviceIdentifiers rebuilds an observable list of nested DeviceIdentifier items from the
 * properties: one per last-used device, marked active when its host name matches a last-connected
 * device. Toggling IsActive on any item rewrites both device arrays from the observable list, at
 * most ten entries with port 0. AddDevice takes the bound DeviceName and appends it to the list
 * and to the properties arrays directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Obtanix.Tcp;

namespace Obtanix.ToolKit.Communications
{
    internal class MultiDeviceNetworkViewModel : Freezable
    {
        /// <summary>
        /// Caps how many entries DeviceId_PropertyChanged writes back to the last-used array.
        /// </summary>
        private const int MaxLastUsedCount = 10;

        #region fields

        public static readonly DependencyProperty NetworkPropertiesProperty =
            DependencyProperty.Register("NetworkProperties", typeof(NetworkProperties), typeof(MultiDeviceNetworkViewModel));

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(MultiDeviceNetworkViewModel));
        /// <summary>
        /// Rebuilt on every read of DeviceIdentifiers; AddDevice and DeviceId_PropertyChanged work
        /// on whatever it holds at the time they run.
        /// </summary>
        private ObservableCollection<DeviceIdentifier> _deviceIdentifiers = new ObservableCollection<DeviceIdentifier>();
        #endregion

        #region constructors

        public MultiDeviceNetworkViewModel()
        {
        }

        public MultiDeviceNetworkViewModel(NetworkProperties networkProperties)
        {
            NetworkProperties = networkProperties;
        }

        #endregion

        #region public properties

        public NetworkProperties NetworkProperties
        {
            get { return (NetworkProperties)GetValue(NetworkPropertiesProperty); }
            set { SetValue(NetworkPropertiesProperty, value); }
        }

        public ObservableCollection<DeviceIdentifier> DeviceIdentifiers
        {
            // Clears and refills the same collection object on every read, so bound views see the
            // change through its collection events. With no NetworkProperties set, the result is
            // empty.
            [ExcludeFromCodeCoverage]
            get
            {
                _deviceIdentifiers.Clear();
                if (NetworkProperties == null)
                {
                    return _deviceIdentifiers;
                }

                foreach (var deviceId in NetworkProperties.LastUsedDeviceIdsForSelectedProtocol)
                {
                    var identifier = new DeviceIdentifier(deviceId.ToString(), deviceId.Alias, false);
                    identifier.PropertyChanged += DeviceId_PropertyChanged;
                    _deviceIdentifiers.Add(identifier);
                }

                foreach (var selectedId in NetworkProperties.LastConnectedDeviceIdsForSelectedProtocol)
                {
                    try
                    {
                        // First throws when no item has this host; the catch below skips that
                        // connected device.
                        var activeDeviceId = _deviceIdentifiers.First(deviceId => deviceId.HostName == selectedId.Host);
                        // Detached while IsActive is set so that marking items during the rebuild
                        // does not write both arrays back through DeviceId_PropertyChanged.
                        activeDeviceId.PropertyChanged -= DeviceId_PropertyChanged;
                        activeDeviceId.IsActive = activeDeviceId != null;
                        activeDeviceId.PropertyChanged += DeviceId_PropertyChanged;
                    }
                    catch
                    {
                        //An exception was thrown from the LINQ function.
                        //DeviceId was not in the list.
                    }
                }

                return _deviceIdentifiers;
            }
            set
            {
                _deviceIdentifiers = value;
            }
        }

        private string DeviceName
        {
            get { return (string) GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        #endregion

        /// <summary>
        /// True only when the bound name has a character other than white space.
        /// </summary>
        public bool CanAddDevice()
        {
            return !string.IsNullOrWhiteSpace(DeviceName);
        }

        /// <summary>
        /// The new item is active, so it is appended to both arrays: to the last-used array with
        /// port 0 and to the last-connected array with its fixed port value. Clearing DeviceName
        /// afterwards makes CanAddDevice false until a new name is entered.
        /// </summary>
        public void AddDevice()
        {
            var deviceId = new DeviceIdentifier(DeviceName);
            _deviceIdentifiers.Add(deviceId);
            DeviceName = null;

            //insert and add
            var usedList = new List<NetworkProperties.DeviceIdentifier>(NetworkProperties.LastUsedDeviceIdsForSelectedProtocol);
            usedList.Add(new NetworkProperties.DeviceIdentifier(deviceId.HostName, 0));
            NetworkProperties.LastUsedDeviceIdsForSelectedProtocol = usedList.ToArray();
            if (deviceId.IsActive)
            {
                var connectedList = new List<NetworkProperties.DeviceIdentifier>(NetworkProperties.LastConnectedDeviceIdsForSelectedProtocol);
                connectedList.Add(new NetworkProperties.DeviceIdentifier(deviceId.HostName, 666));
                NetworkProperties.LastConnectedDeviceIdsForSelectedProtocol = connectedList.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds both arrays from the observable list rather than patching them, keeping list
        /// order. With twelve items, only the first ten are written, and only the active ones among
        /// those go to the connected array.
        /// </summary>
        private void DeviceId_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var usedList = new List<NetworkProperties.DeviceIdentifier>();
            var connectedList = new List<NetworkProperties.DeviceIdentifier>();
            var size = 0;
            foreach (var deviceId in _deviceIdentifiers)
            {
                if (size >= MaxLastUsedCount)
                {
                    break;
                }

                var device = new NetworkProperties.DeviceIdentifier(deviceId.HostName, 0);
                usedList.Add(device);
                if (deviceId.IsActive)
                {
                    connectedList.Add(device);
                }
                size++;
            }
            NetworkProperties.LastUsedDeviceIdsForSelectedProtocol = usedList.ToArray();
            NetworkProperties.LastConnectedDeviceIdsForSelectedProtocol = connectedList.ToArray();
        }

        #region Inherited methods

        /// <summary>
        /// Returns this instance instead of a new one.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return this;
        }

        #endregion

        #region Nested Class
        /// <summary>
        /// Aliases default to the host name, and items are active unless the three-argument
        /// constructor is given false. Setting IsActive raises PropertyChanged even when the value
        /// is unchanged.
        /// </summary>
        public class DeviceIdentifier : INotifyPropertyChanged
        {
            private bool _isActive;
            public event PropertyChangedEventHandler PropertyChanged;

            public string HostName { get; set; }

            public string Alias { get; set; }

            public bool IsActive
            {
                get { return _isActive; }
                set
                {
                    _isActive = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsActive"));
                    }
                }
            }

            public DeviceIdentifier(string hostName, string alias, bool isActive)
            {
                HostName = hostName;
                Alias = alias;
                IsActive = isActive;
            }

            public DeviceIdentifier(string hostName, string alias) : this(hostName, alias, true)
            {
            }

            public DeviceIdentifier(string hostName) : this(hostName, hostName, true)
            {
            }
        }
        #endregion
    }
}
