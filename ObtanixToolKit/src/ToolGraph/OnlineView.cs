/*
 * Concrete view that keeps its DeviceApplications in step with a DeviceNamesList: an added name
 * creates a DesignedDeviceApplication and a removed name drops the matching one. Renames,
 * additions and removals are reported as a DeviceApplications property change plus a subgraph
 * change. The normal constructors attach the handlers through RegisterChangeEventHandlers, while
 * deserialized views get them from OnDeserialization or FixDeviceNames. SetContext points
 * device-bound nodes at a device of this view, and the DataLogProvider reaches every trend chart
 * node, including ones added later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolGraph
{
	[Serializable]
	public class OnlineView : BaseView, IDeserializationCallback
	{
		private DeviceNamesList _deviceNames;
		private DataLogProvider _dataLogProvider;

		public OnlineView(string name, DesignedDeviceApplication deviceApplication, DeviceNamesList deviceNames, ToolHomePage toolHomePage)
			: this(name, new DeviceApplications(deviceApplication), deviceNames, toolHomePage)
		{
		}

		private DeviceApplications _deviceApplications = new DeviceApplications();
		public OnlineView(string name, DeviceApplications deviceApplications, DeviceNamesList deviceNames, ToolHomePage toolHomePage)
			: base(name)
		{
			_deviceApplications = deviceApplications;
			_deviceNames = deviceNames;
			Pages.AddPage(toolHomePage);
			// The home page is added first, and a new page goes in at index 1 right after it.
			Pages.InsertNewPageAt(1);
			RegisterChangeEventHandlers();
		}

		public OnlineView(string name, DeviceApplications deviceApplications, DeviceNamesList deviceNames, PageCollection pages)
			: base(name)
		{
			_deviceApplications = deviceApplications;
			_deviceNames = deviceNames;
			AddPages(pages);
			RegisterChangeEventHandlers();
		}

		public OnlineView(string name, DeviceApplications deviceApplications, DeviceNamesList deviceNames)
			: base(name)
		{
			_deviceApplications = deviceApplications;
			_deviceNames = deviceNames;
			RegisterChangeEventHandlers();
		}

		/// <summary>
		/// Device applications are copied one by one. The device names list, the data log provider
		/// and the pages are handed to the new view by reference, and its constructor adds each
		/// page as a child.
		/// </summary>
		public OnlineView ShallowCopy(string copyName)
		{
			var deviceApplications = new DeviceApplications();
			foreach(var deviceApplication in _deviceApplications)
			{
				deviceApplications.Add(deviceApplication.ShallowCopy());
			}
			var view = new OnlineView(copyName, deviceApplications, _deviceNames, Pages);
            view.DataLogProvider = _dataLogProvider;
			return view;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_deviceApplications", _deviceApplications);
			info.AddValue("_deviceNames", _deviceNames);
		}

		public OnlineView(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DocumentSerializationContext serializationContext = (DocumentSerializationContext)context.Context;
			_deviceApplications = info.Get<DeviceApplications>("_deviceApplications");
			// Device names are stored only for versions above 30; older streams leave _deviceNames
			// null until FixDeviceNames supplies a list.
			if (serializationContext == null || serializationContext.Version > 30)
			{
				_deviceNames = info.Get<DeviceNamesList>("_deviceNames");
			}
		}

		public void FixDeviceNames(DeviceNamesList deviceNames)
		{
			// Handlers leave any previous list before attaching to the new one, so the old list no
			// longer reaches this view. SetContext(this) then rechecks every node below the view.
			if(_deviceNames != null)
			{
				_deviceNames.DeviceNameAdded -= _deviceNames_DeviceNameAdded;
				_deviceNames.DeviceNameRemoved -= _deviceNames_DeviceNameRemoved;
			}
			_deviceNames = deviceNames;
			_deviceNames.DeviceNameAdded += _deviceNames_DeviceNameAdded;
			_deviceNames.DeviceNameRemoved += _deviceNames_DeviceNameRemoved;
			SetContext(this);
		}

		public void OnDeserialization(object sender)
		{
			// Runs after the object graph is deserialized and attaches the handlers that the
			// serialization constructor leaves unset.
			_deviceApplications.ToolDeviceRenamed += ToolDeviceNameChanged;
			// Without a stored device names list, FixDeviceNames attaches these handlers later.
			if(_deviceNames != null)
			{
				_deviceNames.DeviceNameAdded += _deviceNames_DeviceNameAdded;
				_deviceNames.DeviceNameRemoved += _deviceNames_DeviceNameRemoved;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			_deviceApplications.ToolDeviceRenamed -= ToolDeviceNameChanged;
			_deviceNames.DeviceNameAdded -= _deviceNames_DeviceNameAdded;
			_deviceNames.DeviceNameRemoved -= _deviceNames_DeviceNameRemoved;
		}

		void _deviceNames_DeviceNameRemoved(DeviceName deviceName)
		{
			// Names with no matching device are ignored without notification.
			DesignedDeviceApplication toolDevice = _deviceApplications[deviceName];
			if(toolDevice == null)
				return;
			_deviceApplications.Remove(toolDevice);
			NotifyDeviceApplicationsChanged();
		}

		void _deviceNames_DeviceNameAdded(DeviceName deviceName, ISidDocument sidDocument)
		{
			_deviceApplications.Add(new DesignedDeviceApplication(deviceName, sidDocument));
			NotifyDeviceApplicationsChanged();
		}

		public int DeviceCount
		{
			get { return _deviceApplications.Count; }
		}

		public override DeviceApplications DeviceApplications
		{
			get { return _deviceApplications; }
		}

		public void UpdateOnImport(DeviceName deviceName, ToolHomePage oldHomePage, ToolHomePage newHomePage)
		{
			// The replacement list holds one device built from the new name and the first device's
			// SidDescription.
			if(_deviceApplications.Count > 1)
			{
				throw new Exception("Only view's with one device can be updated.");
			}

			// The rename handler moves to the new list, which otherwise would not report renames
			// to this view.
			_deviceApplications.ToolDeviceRenamed -= ToolDeviceNameChanged;
			_deviceApplications = new DeviceApplications(new DesignedDeviceApplication(deviceName, _deviceApplications[0].SidDescription));
			_deviceApplications.ToolDeviceRenamed += ToolDeviceNameChanged;
			// The new home page replaces the old one in place, or goes in at index 0 when the old
			// one is absent.
			if(Pages.Contains(oldHomePage))
			{
				Pages.ReplacePage(oldHomePage, newHomePage);
			}
			else
			{
				Pages.InsertPageAt(0, newHomePage);
			}

			// Rechecking each child subtree moves device-bound nodes that name another device onto
			// the single remaining device.
			foreach(Node node in Children)
			{
				SetContext(node);
			}
		}

		internal DataLogProvider DataLogProvider
		{
			get { return _dataLogProvider; }
			set
			{
				_dataLogProvider = value;
				this.ForEachNodeInGraph<ITrendChartDescriptor>(
						node => node.SetDataLogProvider(_dataLogProvider)
					);
			}
		}

		public void SetDeviceSidDocument(DesignedDeviceApplication designedDeviceApplication, ISidDocument sidDoc,
			IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
		{
			// Property listeners hear of the change when a document is being replaced or the new
			// document describes a different application. Specification listeners are notified
			// after the document is set.
			if(designedDeviceApplication.SidDocument != null ||
				!designedDeviceApplication.SidDescription.ApplicationDescription.Equals(sidDoc.ApplicationDescription))
			{
				NotifyDeviceApplicationsChanged();
			}

			designedDeviceApplication.SidDocument = sidDoc;

			NotifySpecificationChangedListeners(this, specificationChangedReport, synchronizingObject);
		}

		public DeviceName GetDeviceName(string name)
		{
			return _deviceNames.GetName(name);
		}

		public override bool CanRemoveChildren(Node[] children)
		{
			// Removal must also leave two pages: with 4 pages, at most 2 may be removed.
			return !children.Any(child => child is ToolHomePage)
				&& children.Length < (Pages.PageCount - 1);
		}

		private void RegisterChangeEventHandlers()
		{
			_deviceApplications.ToolDeviceRenamed += ToolDeviceNameChanged;
			_deviceNames.DeviceNameAdded += _deviceNames_DeviceNameAdded;
			_deviceNames.DeviceNameRemoved += _deviceNames_DeviceNameRemoved;
		}

		private void ToolDeviceNameChanged(DesignedDeviceApplication toolDevice, string oldName)
		{
			NotifyDeviceApplicationsChanged();
		}

		private void NotifyDeviceApplicationsChanged()
		{
			SignalPropertyChanged("DeviceApplications");
			BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
		}

		protected override void NotifySubGraphChanged(Stack<Node> nodeHierarchy, NodeChangeType changeType)
		{
			base.NotifySubGraphChanged(nodeHierarchy, changeType);
			// Peek returns the top of the hierarchy stack, and only a trend chart there receives
			// the provider.
			Node newNode = nodeHierarchy.Peek();
			if (newNode is ITrendChartDescriptor)
			{
				((ITrendChartDescriptor)newNode).SetDataLogProvider(_dataLogProvider);
			}
		}

		public override string ToString()
		{
			return Name.ToString();
		}

		protected override void SetContext(Node node)
		{
			base.SetContext(node);
			var deviceAssociate = node as IDeviceAssociate;
			// Nodes without a device, or whose device belongs to this view, are left alone.
			// Otherwise a single-device view takes them over, and a multi-device view clears their
			// device.
			if(deviceAssociate == null || _deviceApplications.ContainsDevice(deviceAssociate.DeviceName))
				return;
			if(_deviceApplications.Count == 1)
			{
				deviceAssociate.DeviceName = _deviceApplications[0].Name;
			}
			else
			{
				deviceAssociate.DeviceName = null;
			}
		}

		public override void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			base.AddLocalizationIndicesTo(indices);
			// Device names join the view's own name when localization indices are collected,
			// assigned or cleared.
			foreach (DeviceName deviceName in _deviceNames)
			{
				deviceName.AddLocalizationIndicesTo(indices);
			}
		}

		public override void AssignLocalizationIndices()
		{
			base.AssignLocalizationIndices();
			foreach (DeviceName deviceName in _deviceNames)
			{
				deviceName.AssignLocalizationIndices();
			}
		}

		public override void ClearLocalizationIndices()
		{
			base.ClearLocalizationIndices();
			foreach (DeviceName deviceName in _deviceNames)
			{
				deviceName.ClearLocalizationIndices();
			}
		}

		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderOnlineView(Name, IsShared, DeviceApplications);
		}
	}
}
