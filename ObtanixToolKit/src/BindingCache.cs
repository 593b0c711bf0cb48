using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit
{
	public interface IBindingCache
	{
		string GetDesignedDeviceName(ISession session);
		DeviceBinding FindBinding(ISession session);
	}

	/// <summary>
	/// Remembers which device application of the tool each device (by its network id) is bound to,
	/// kept in a file beside the tool (one "network id TAB device name" line per binding).
	/// </summary>
	public class BindingCache : IBindingCache
	{
		private readonly string _fileName;
		private readonly Dictionary<string, string> _names = new Dictionary<string, string>();

		public event Action<DeviceBinding> BindingCreated;
		public event Action BindingsChanged;

		public BindingCache(string fileName)
		{
			_fileName = fileName;
			if (!File.Exists(fileName))
				return;
			foreach (var line in File.ReadAllLines(fileName))
			{
				var fields = line.Split('\t');
				if (fields.Length == 2)
					_names[fields[0]] = fields[1];
			}
		}

		public OnlineView OnlineView { get; set; }

		public string GetDesignedDeviceName(ISession session)
		{
			string name;
			return _names.TryGetValue(session.DeviceNetworkId, out name) ? name : string.Empty;
		}

		/// <summary>
		/// The binding of the session to the online view's device application of the remembered name, or null.
		/// </summary>
		public DeviceBinding FindBinding(ISession session)
		{
			var name = GetDesignedDeviceName(session);
			if (OnlineView == null || name.Length == 0)
				return null;
			var application = OnlineView.DeviceApplications.FirstOrDefault(a => a.Name.DefaultName == name);
			return application == null ? null : new DeviceBinding(session, application);
		}

		public void RestoreBindings(IEnumerable<ISession> sessions)
		{
			foreach (var session in sessions)
			{
				var binding = FindBinding(session);
				if (binding != null && BindingCreated != null)
					BindingCreated(binding);
			}
		}

		public void Add(DeviceBinding binding)
		{
			_names[binding.Session.DeviceNetworkId] = binding.DesignedDevice.Name.DefaultName;
			OnBindingsChanged();
		}

		public bool Remove(string deviceNetworkId)
		{
			if (!_names.Remove(deviceNetworkId))
				return false;
			OnBindingsChanged();
			return true;
		}

		public void Rename(string oldName, DesignedDeviceApplication toolDevice)
		{
			foreach (var id in _names.Where(entry => entry.Value == oldName).Select(entry => entry.Key).ToList())
				_names[id] = toolDevice.Name.DefaultName;
			OnBindingsChanged();
		}

		public void Save()
		{
			File.WriteAllLines(_fileName, _names.Select(entry => entry.Key + "\t" + entry.Value));
		}

		private void OnBindingsChanged()
		{
			if (BindingsChanged != null)
				BindingsChanged();
		}
	}
}
