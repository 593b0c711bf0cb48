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
    public class DeviceName : IComparable, ISerializable
    {
        private readonly string _name;

        public DeviceName(string name)
        {
            _name = name ?? string.Empty;
        }

        protected DeviceName(SerializationInfo info, StreamingContext context)
        {
            _name = info.GetString("_name") ?? string.Empty;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
        }

        public string Name { get { return _name; } }

        public string DefaultName { get { return _name; } }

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
    public class DeviceNamesList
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
            set { _sidDescription = value; SignalPropertyChanged("SidDescription"); }
        }

        public string Specification { get { return _sidDescription == null ? null : _sidDescription.SidSpecification; } }

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                _sidDocument = value;
                if (value != null) _sidDescription = new SidDescription(value.Specification, value.ApplicationDescription);
                SignalPropertyChanged("SidDocument");
            }
        }

        public DesignedDeviceApplication ShallowCopy()
        {
            var copy = (DesignedDeviceApplication)MemberwiseClone();
            copy.PropertyChanged = null;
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
