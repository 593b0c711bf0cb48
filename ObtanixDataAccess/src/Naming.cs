// Names that tie a tool's components to a device application and its parameters, and change tracking.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The name a tool gives one of the device applications it is designed for.
    /// </summary>
    [Serializable]
    public class DeviceName : IComparable, ISerializable, Obtanix.Localize.ILocalizable
    {
        private readonly string _name;
        private Obtanix.Localize.LocalizedString _localizedName;

        /// <summary>
        /// Raised with the previous text when the name shown for the device (LocalizedName) changes.
        /// </summary>
        [field: NonSerialized]
        public event Action<string> Renamed;

        public DeviceName(string name)
        {
            _name = name ?? string.Empty;
        }

        protected DeviceName(SerializationInfo info, StreamingContext context)
        {
            _name = info.GetString("_name") ?? string.Empty;
            foreach (SerializationEntry entry in info)
                if (entry.Name == "_localizedName") _localizedName = (Obtanix.Localize.LocalizedString)entry.Value;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_localizedName", _localizedName);
        }

        public string Name { get { return _name; } }

        public string DefaultName { get { return _name; } }

        /// <summary>
        /// The name shown for the device; the plain name until one is given.
        /// </summary>
        public Obtanix.Localize.LocalizedString LocalizedName
        {
            get { return _localizedName ?? new Obtanix.Localize.LocalizedString(_name); }
            set
            {
                string previous = LocalizedName.ToString();
                _localizedName = value;
                if (Renamed != null) Renamed(previous);
            }
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(LocalizedName.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            string text = LocalizedName.DefaultText;
            LocalizedName = new Obtanix.Localize.LocalizedString(text, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(null, text));
        }

        public void ClearLocalizationIndices()
        {
            LocalizedName = new Obtanix.Localize.LocalizedString(LocalizedName.DefaultText);
        }

        public int CompareTo(object obj)
        {
            var other = obj as DeviceName;
            return other == null ? 1 : string.CompareOrdinal(_name, other._name);
        }

        public override bool Equals(object obj)
        {
            var other = obj as DeviceName;
            return other != null && other._name == _name;
        }

        public override int GetHashCode() { return _name.GetHashCode(); }

        public override string ToString() { return _name; }
    }

    /// <summary>
    /// The device names of a tool; components share the one DeviceName object per name.
    /// </summary>
    [Serializable]
    public class DeviceNamesList : IEnumerable<DeviceName>
    {
        private readonly List<DeviceName> _names = new List<DeviceName>();

        [field: NonSerialized]
        public event Action<DeviceName, ISidDocument> DeviceNameAdded;
        [field: NonSerialized]
        public event Action<DeviceName> DeviceNameRemoved;

        public DeviceName GetName(string name)
        {
            return _names.FirstOrDefault(n => n.Name == name);
        }

        public DeviceName Add(string name, ISidDocument sidDocument)
        {
            DeviceName deviceName = GetName(name);
            if (deviceName != null) return deviceName;
            deviceName = new DeviceName(name);
            _names.Add(deviceName);
            if (DeviceNameAdded != null) DeviceNameAdded(deviceName, sidDocument);
            return deviceName;
        }

        public void Remove(DeviceName deviceName)
        {
            if (_names.Remove(deviceName) && DeviceNameRemoved != null) DeviceNameRemoved(deviceName);
        }

        public int Count { get { return _names.Count; } }

        public IEnumerator<DeviceName> GetEnumerator() { return _names.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A parameter of one of a tool's device applications; a null device name means the tool's only device.
    /// </summary>
    [Serializable]
    public class ToolParameterName
    {
        private DeviceName _deviceName;
        private ParameterName _parameterName;

        public ToolParameterName(DeviceName deviceName, ParameterName parameterName)
        {
            _deviceName = deviceName;
            _parameterName = parameterName ?? ParameterName.NullParameterName;
        }

        public ToolParameterName(ToolParameterName other)
            : this(other._deviceName, other._parameterName == null ? null : new ParameterName(other._parameterName))
        {
        }

        public ToolParameterName(string escapedParameterName)
            : this(null, new ParameterName(escapedParameterName))
        {
        }

        public DeviceName DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public ParameterName ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value ?? ParameterName.NullParameterName; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ToolParameterName;
            return other != null && Equals(other._deviceName, _deviceName) && Equals(other._parameterName, _parameterName);
        }

        public override int GetHashCode()
        {
            return (_deviceName == null ? 0 : _deviceName.GetHashCode()) ^ _parameterName.GetHashCode();
        }

        public override string ToString()
        {
            return _deviceName == null ? _parameterName.ToString() : _deviceName + ":" + _parameterName;
        }

        /// <summary>
        /// "Device:Parameter" with the parameter name escaped, or the escaped parameter name alone
        /// when no device is named; CreateToolParameterName reads it back.
        /// </summary>
        public string EscapedName
        {
            get { return _deviceName == null ? _parameterName.EscapedName : _deviceName.Name + ":" + _parameterName.EscapedName; }
        }

        /// <summary>
        /// Reads an EscapedName, taking the tool's own DeviceName object for the device when it has one of that name.
        /// </summary>
        public static ToolParameterName CreateToolParameterName(string escapedName, IDeviceApplicationsProvider deviceApplicationsProvider)
        {
            int separator = escapedName.IndexOf(':');
            if (separator < 0)
                return new ToolParameterName(escapedName);
            string deviceName = escapedName.Substring(0, separator);
            DeviceApplications devices = deviceApplicationsProvider == null ? null : deviceApplicationsProvider.DeviceApplications;
            DesignedDeviceApplication device = devices == null ? null : devices.FirstOrDefault(d => d.Name != null && d.Name.Name == deviceName);
            return new ToolParameterName(device != null ? device.Name : new DeviceName(deviceName), new ParameterName(escapedName.Substring(separator + 1)));
        }
    }

    /// <summary>
    /// A device application a tool is designed for: its name in the tool, the SID it expects and,
    /// once known, that SID document.
    /// </summary>
    [Serializable]
    public class DesignedDeviceApplication : INotifyPropertyChanged
    {
        private DeviceName _name;
        private SidDescription _sidDescription;
        [NonSerialized]
        private ISidDocument _sidDocument;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised when the SID the device is designed for changes (a new SID document or description).
        /// </summary>
        [field: NonSerialized]
        public event Action SpecificationChanged;

        public DesignedDeviceApplication(DeviceName name, SidDescription sidDescription)
        {
            _name = name;
            _sidDescription = sidDescription;
        }

        public DesignedDeviceApplication(DeviceName name, ISidDocument sidDocument)
            : this(name, new SidDescription(sidDocument.Specification, sidDocument.ApplicationDescription))
        {
            _sidDocument = sidDocument;
        }

        public DeviceName Name
        {
            get { return _name; }
            set { _name = value; SignalPropertyChanged("Name"); }
        }

        public SidDescription SidDescription
        {
            get { return _sidDescription; }
            set { _sidDescription = value; SignalPropertyChanged("SidDescription"); SignalSpecificationChanged(); }
        }

        public string Specification { get { return _sidDescription == null ? null : _sidDescription.SidSpecification; } }

        /// <summary>
        /// The descriptor of the named basic parameter in this device's SID document, or null.
        /// </summary>
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            if (_sidDocument == null || _sidDocument.ParameterDescriptors == null || toolParameterName == null || toolParameterName.ParameterName == null)
                return null;
            return _sidDocument.ParameterDescriptors[toolParameterName.ParameterName] as ParameterDescriptor;
        }

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                _sidDocument = value;
                if (value != null) _sidDescription = new SidDescription(value.Specification, value.ApplicationDescription);
                SignalPropertyChanged("SidDocument");
                SignalSpecificationChanged();
            }
        }

        /// <summary>
        /// The parameters of the SID document a design may use: every descriptor that is not hidden.
        /// </summary>
        public IEnumerable<IParameterDescriptor> VisibleParameters
        {
            get
            {
                if (_sidDocument == null) return Enumerable.Empty<IParameterDescriptor>();
                return new[] { _sidDocument.ParameterDescriptors, _sidDocument.ArrayDescriptors, _sidDocument.LookupTableDescriptors,
                               _sidDocument.FunctionDescriptors, _sidDocument.LogicManagerDescriptors, _sidDocument.EventStatusDescriptors,
                               _sidDocument.StructureParameterDescriptors }
                    .Where(descriptors => descriptors != null)
                    .SelectMany(descriptors => descriptors.Values.OfType<IParameterDescriptor>())
                    .Where(descriptor => !descriptor.IsHidden).Distinct().ToList();
            }
        }

        private void SignalSpecificationChanged()
        {
            if (SpecificationChanged != null) SpecificationChanged();
        }

        public DesignedDeviceApplication ShallowCopy()
        {
            var copy = (DesignedDeviceApplication)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.SpecificationChanged = null;
            return copy;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DesignedDeviceApplication;
            return other != null && Equals(other._name, _name) && Equals(other._sidDescription, _sidDescription);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        public override string ToString()
        {
            return _name == null ? string.Empty : _name.ToString();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public delegate void ChangeStatusEventHandler(object sender);

    /// <summary>
    /// Tracks whether a set of parameters was changed (written) since the last reset.
    /// </summary>
    public interface IChangeStatus
    {
        event ChangeStatusEventHandler StatusChanged;
        bool HasChanges { get; }
        void ListenForChanges(IParameter parameter);
        void ItemChanged(object item);
        void Reset();
    }

    [Serializable]
    public class ChangeStatus : IChangeStatus
    {
        [NonSerialized]
        private ChangeStatusEventHandler _statusChanged;
        private bool _hasChanges;

        public event ChangeStatusEventHandler StatusChanged
        {
            add { _statusChanged += value; }
            remove { _statusChanged -= value; }
        }

        public bool HasChanges { get { return _hasChanges; } }

        public void ListenForChanges(IParameter parameter)
        {
            Action<Action> subscribe = ChangeSource(parameter);
            if (subscribe != null) subscribe(() => { if (HasParameterChanges(parameter)) ItemChanged(parameter); });
        }

        public void ItemChanged(object item)
        {
            _hasChanges = true;
            if (_statusChanged != null) _statusChanged(item);
        }

        public void Reset()
        {
            bool hadChanges = _hasChanges;
            _hasChanges = false;
            if (hadChanges && _statusChanged != null) _statusChanged(this);
        }

        /// <summary>
        /// Whether the parameter's value was written since its changes were last cleared.
        /// </summary>
        public static bool HasParameterChanges(IParameter parameter)
        {
            if (parameter is BasicParameter) return ((BasicParameter)parameter).Cache.HasChanges;
            if (parameter is ArrayParameter) return ((ArrayParameter)parameter).Cache.HasChanges;
            if (parameter is StructureParameter) return ((StructureParameter)parameter).Cache.HasChanges;
            if (parameter is LogicManagerParameter) return ((LogicManagerParameter)parameter).Cache.HasChanges;
            if (parameter is LookupTableParameter) return ((LookupTableParameter)parameter).HasChanges;
            return false;
        }

        private static Action<Action> ChangeSource(IParameter parameter)
        {
            if (parameter is BasicParameter) return h => ((BasicParameter)parameter).Cache.Changed += h;
            if (parameter is ArrayParameter) return h => ((ArrayParameter)parameter).Cache.Changed += h;
            if (parameter is StructureParameter) return h => ((StructureParameter)parameter).Cache.Changed += h;
            if (parameter is LogicManagerParameter) return h => ((LogicManagerParameter)parameter).Cache.Changed += h;
            if (parameter is LookupTableParameter)
                return h => { foreach (ArrayParameter array in ((LookupTableParameter)parameter).AllArrays.OfType<ArrayParameter>()) array.Cache.Changed += h; };
            return null;
        }
    }

    /// <summary>
    /// Change tracking for documents that need none.
    /// </summary>
    public sealed class NullChangeStatus : IChangeStatus
    {
        public static readonly NullChangeStatus SINGLETON = new NullChangeStatus();

        private NullChangeStatus() { }

        public event ChangeStatusEventHandler StatusChanged { add { } remove { } }
        public bool HasChanges { get { return false; } }
        public void ListenForChanges(IParameter parameter) { }
        public void ItemChanged(object item) { }
        public void Reset() { }
    }
}
