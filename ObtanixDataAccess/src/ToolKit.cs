// What the tools' components use to reach device data: registration for parameter documents and the
// tool's device applications.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// What a component shows about the parameter it is bound to.
    /// </summary>
    public enum ParameterStatus
    {
        None, Available, Connected, Connecting, NotConnected, NotSubscribed,
        Loading, Working, Adjusting, WriteInProgress, Stale, Outdated, Unvalued, ValueUnavailable,
        HardwareFailure, Invalid, OutOfRange,
        Minimum, Maximum, Monotonic, Limited, Locked, CurrentlyLocked, Hidden,
        UnknownParameter, ParameterNotFound, ParameterNotAvailable, ParametersNotAvailable, ParametersUnavailable,
        ParameterUnsupported, Incompatible, ParameterNotCompatibleWithView,
        DependencyNotSatisfied, DesignError, NotAuthorized,
        ReadAccessNotAllowed, WriteAccessNotAllowed,

        // Other names that components give the same states.
        Normal = Connected, Good = Connected, OK = Connected, Valid = Connected,
        Disconnected = NotConnected, Unavailable = NotConnected, CommunicationInterrupted = NotConnected,
        NoParameter = ParameterNotFound, DoesNotExist = ParameterNotFound, Error = ParameterNotFound,
        ValueError = ValueUnavailable, ParseOrDataError = ValueUnavailable,
        IncompatibleParameterType = ParameterNotCompatibleWithView, BadValue = ParameterNotCompatibleWithView,
        ReadRestricted = ReadAccessNotAllowed, ReadAccessDenied = ReadAccessNotAllowed, InsufficientAccessLevel = ReadAccessNotAllowed,
        WriteRestricted = WriteAccessNotAllowed, WriteAccessDenied = WriteAccessNotAllowed
    }

    /// <summary>
    /// A component that uses the parameters of a document while one is available.
    /// </summary>
    public interface IParameterDocumentUser
    {
        void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup);
        void ParametersUnavailable(IParameterPollingGroup pollingGroup);
        void SecurityLevelChanged(IParameterPollingGroup pollingGroup);
    }

    public interface IParameterDocumentUserRegistryUser
    {
        void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider);
        void Unregister(ParameterDocumentUserRegistry registrationService);
    }

    /// <summary>
    /// A component bound to one of the tool's devices by name.
    /// </summary>
    public interface IDeviceAssociate
    {
        DeviceName DeviceName { get; set; }
    }

    public interface INetworkProvider
    {
        event Action<INetwork> NetworkChanged;
        INetwork Network { get; }
    }

    public interface IDescriptorProvider
    {
        ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName);
    }

    public interface IDeviceApplicationsProvider
    {
        DeviceApplications DeviceApplications { get; }
    }

    /// <summary>
    /// Hands the parameter documents that become available to the registered users: a user bound to a
    /// device (IDeviceAssociate) gets that device's document, any other user every document. With a
    /// network provider, the documents of the network's devices are followed on their own.
    /// </summary>
    public class ParameterDocumentUserRegistry : IDisposable
    {
        public delegate IParameterPollingGroup PollingGroupProviderDelegate();

        private sealed class Registration
        {
            public IParameterDocumentUser User;
            public PollingGroupProviderDelegate PollingGroupProvider;
            public bool IsIndependent;
        }

        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly List<IParameterDocument> _documents = new List<IParameterDocument>();
        private readonly INetworkProvider _networkProvider;
        private INetwork _network;

        public ParameterDocumentUserRegistry()
        {
        }

        public ParameterDocumentUserRegistry(INetworkProvider networkProvider)
        {
            _networkProvider = networkProvider;
            if (_networkProvider == null) return;
            _networkProvider.NetworkChanged += NetworkChanged;
            NetworkChanged(_networkProvider.Network);
        }

        public INetworkProvider NetworkProvider { get { return _networkProvider; } }
        public bool ContainsParameterDocuments { get { return _documents.Count > 0; } }

        public void RegisterParameterDocumentUser(IParameterDocumentUser user, PollingGroupProviderDelegate pollingGroupProvider)
        {
            Register(user, pollingGroupProvider, false);
        }

        /// <summary>
        /// The user gets every document, whatever device it is bound to.
        /// </summary>
        public void RegisterIndependentParameterDocumentUser(IParameterDocumentUser user, PollingGroupProviderDelegate pollingGroupProvider)
        {
            Register(user, pollingGroupProvider, true);
        }

        public void UnregisterParameterDocumentUser(IParameterDocumentUser user)
        {
            Unregister(user);
        }

        public void UnregisterIndependentParameterDocumentUser(IParameterDocumentUser user)
        {
            Unregister(user);
        }

        public void ParametersAvailable(IParameterDocument parameterDocument)
        {
            if (!_documents.Contains(parameterDocument)) _documents.Add(parameterDocument);
            foreach (Registration registration in _registrations.ToArray())
                if (Serves(registration, parameterDocument))
                    registration.User.ParametersAvailable(parameterDocument, registration.PollingGroupProvider());
        }

        public void ParametersUnavailable(IParameterDocument parameterDocument)
        {
            if (!_documents.Remove(parameterDocument)) return;
            foreach (Registration registration in _registrations.ToArray())
                if (Serves(registration, parameterDocument))
                    registration.User.ParametersUnavailable(registration.PollingGroupProvider());
        }

        public void DeviceSecurityLevelChanged(Device device)
        {
            foreach (Registration registration in _registrations.ToArray())
                if (device.ParameterDocument == null || Serves(registration, device.ParameterDocument))
                    registration.User.SecurityLevelChanged(registration.PollingGroupProvider());
        }

        public void ClearListeners()
        {
            _registrations.Clear();
        }

        public void Dispose()
        {
            if (_networkProvider != null) _networkProvider.NetworkChanged -= NetworkChanged;
            NetworkChanged(null);
            _registrations.Clear();
            _documents.Clear();
        }

        private void Register(IParameterDocumentUser user, PollingGroupProviderDelegate pollingGroupProvider, bool isIndependent)
        {
            Unregister(user);
            var registration = new Registration { User = user, PollingGroupProvider = pollingGroupProvider, IsIndependent = isIndependent };
            _registrations.Add(registration);
            foreach (IParameterDocument document in _documents.ToArray())
                if (Serves(registration, document))
                    user.ParametersAvailable(document, pollingGroupProvider());
        }

        private void Unregister(IParameterDocumentUser user)
        {
            Registration registration = _registrations.FirstOrDefault(r => r.User == user);
            if (registration == null) return;
            _registrations.Remove(registration);
            if (_documents.Any(d => Serves(registration, d)))
                user.ParametersUnavailable(registration.PollingGroupProvider());
        }

        private static bool Serves(Registration registration, IParameterDocument document)
        {
            var associate = registration.User as IDeviceAssociate;
            if (registration.IsIndependent || associate == null || associate.DeviceName == null || document.DesignedDeviceApplication == null)
                return true;
            return associate.DeviceName.Equals(document.DesignedDeviceApplication.Name);
        }

        private void NetworkChanged(INetwork network)
        {
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
                foreach (Device device in _network.Devices) Unfollow(device);
            }
            _network = network;
            if (_network == null) return;
            _network.DeviceCreated += DeviceCreated;
        }

        private void DeviceCreated(Device device)
        {
            device.ParameterDocumentUnavailable += ParametersUnavailable;
            device.SecurityLevelChanged += DeviceSecurityLevelChanged;
            device.ParameterDocumentAvailable += ParametersAvailable;
        }

        private void Unfollow(Device device)
        {
            device.ParameterDocumentAvailable -= ParametersAvailable;
            device.ParameterDocumentUnavailable -= ParametersUnavailable;
            device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
            if (device.ParameterDocument != null) ParametersUnavailable(device.ParameterDocument);
        }
    }

    /// <summary>
    /// The device applications a tool is designed for. Descriptors are looked up in the SID of the
    /// device a tool parameter name names; with one device, a name without device means that one.
    /// </summary>
    [Serializable]
    public class DeviceApplications : Collection<DesignedDeviceApplication>, IDescriptorProvider
    {
        [NonSerialized]
        private Dictionary<DesignedDeviceApplication, DeviceName> _names = new Dictionary<DesignedDeviceApplication, DeviceName>();

        [field: NonSerialized]
        public event Action<DesignedDeviceApplication> ToolDeviceAdded;
        [field: NonSerialized]
        public event Action<DesignedDeviceApplication> ToolDeviceRemoved;
        [field: NonSerialized]
        public event Action<DesignedDeviceApplication, string> ToolDeviceRenamed;
        [field: NonSerialized]
        public event PropertyChangedEventHandler ToolDevicePropertyChanged;

        public DeviceApplications()
        {
        }

        public DeviceApplications(params DesignedDeviceApplication[] deviceApplications)
        {
            AddRange(deviceApplications);
        }

        public void AddRange(IEnumerable<DesignedDeviceApplication> deviceApplications)
        {
            foreach (DesignedDeviceApplication deviceApplication in deviceApplications) Add(deviceApplication);
        }

        public bool ContainsDevice(DeviceName deviceName)
        {
            return deviceName != null && this.Any(d => deviceName.Equals(d.Name));
        }

        public DesignedDeviceApplication Find(DeviceName deviceName)
        {
            if (deviceName == null) return Count == 1 ? this[0] : null;
            return this.FirstOrDefault(d => deviceName.Equals(d.Name));
        }

        public DesignedDeviceApplication this[DeviceName deviceName]
        {
            get { return Find(deviceName); }
        }

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.ParameterDescriptors) as ParameterDescriptor;
        }

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.ArrayDescriptors) as ParameterDescriptor;
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.LookupTableDescriptors) as LookupTableDescriptor;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.LogicManagerDescriptors) as LogicManagerDescriptor;
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.EventStatusDescriptors) as EventStatusDescriptor;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            return Lookup(toolParameterName, sid => sid.FunctionDescriptors) as IFunctionDescriptor;
        }

        private object Lookup(ToolParameterName toolParameterName, Func<ISidDocument, System.Collections.IDictionary> descriptors)
        {
            if (toolParameterName == null || toolParameterName.ParameterName == null) return null;
            DesignedDeviceApplication device = Find(toolParameterName.DeviceName);
            if (device == null || device.SidDocument == null) return null;
            return descriptors(device.SidDocument)[toolParameterName.ParameterName];
        }

        protected override void InsertItem(int index, DesignedDeviceApplication item)
        {
            base.InsertItem(index, item);
            Follow(item);
            if (ToolDeviceAdded != null) ToolDeviceAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            DesignedDeviceApplication item = this[index];
            base.RemoveItem(index);
            Unfollow(item);
            if (ToolDeviceRemoved != null) ToolDeviceRemoved(item);
        }

        protected override void SetItem(int index, DesignedDeviceApplication item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }

        private void Follow(DesignedDeviceApplication item)
        {
            if (_names == null) _names = new Dictionary<DesignedDeviceApplication, DeviceName>();
            _names[item] = item.Name;
            item.PropertyChanged += DevicePropertyChanged;
        }

        private void Unfollow(DesignedDeviceApplication item)
        {
            item.PropertyChanged -= DevicePropertyChanged;
            _names.Remove(item);
        }

        private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (DesignedDeviceApplication)sender;
            DeviceName oldName;
            if (e.PropertyName == "Name" && _names.TryGetValue(item, out oldName) && !Equals(oldName, item.Name))
            {
                _names[item] = item.Name;
                if (ToolDeviceRenamed != null) ToolDeviceRenamed(item, oldName == null ? null : oldName.ToString());
            }
            if (ToolDevicePropertyChanged != null) ToolDevicePropertyChanged(sender, e);
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            foreach (DesignedDeviceApplication item in this) Follow(item);
        }
    }

    /// <summary>
    /// A device (by its id) running an application of one SID specification; a key for remembered credentials.
    /// </summary>
    [Serializable]
    public struct DeviceIdAndSidSpecification : IEquatable<DeviceIdAndSidSpecification>
    {
        public DeviceIdAndSidSpecification(string deviceId, string sidSpecification)
        {
            DeviceId = deviceId;
            SidSpecification = sidSpecification;
        }

        public string DeviceId { get; private set; }
        public string SidSpecification { get; private set; }

        public bool Equals(DeviceIdAndSidSpecification other)
        {
            return DeviceId == other.DeviceId && SidSpecification == other.SidSpecification;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceIdAndSidSpecification && Equals((DeviceIdAndSidSpecification)obj);
        }

        public override int GetHashCode()
        {
            return (DeviceId ?? string.Empty).GetHashCode() ^ (SidSpecification ?? string.Empty).GetHashCode();
        }
    }

    /// <summary>
    /// Property grid editor that picks a device name from the tool's device applications.
    /// </summary>
    public class DeviceNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            var applicationsProvider = provider == null ? null : (IDeviceApplicationsProvider)provider.GetService(typeof(IDeviceApplicationsProvider));
            if (editorService == null || applicationsProvider == null || applicationsProvider.DeviceApplications == null) return value;

            var list = new ListBox { BorderStyle = BorderStyle.None };
            foreach (DesignedDeviceApplication device in applicationsProvider.DeviceApplications) list.Items.Add(device.Name);
            list.SelectedItem = value;
            list.Click += (sender, args) => editorService.CloseDropDown();
            editorService.DropDownControl(list);
            return list.SelectedItem ?? value;
        }
    }
}
