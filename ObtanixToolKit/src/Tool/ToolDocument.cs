using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// A tool: its properties, its devices, and its graph of online views and settings views whose pages hold
	/// the controls. The file is a BinaryFormatter stream of the format version, the properties, and then the
	/// device names, the graph and the home page in one piece (so shared nodes stay shared).
	/// </summary>
	public class ToolDocument : IServiceProvider, ISettingsPagesService, IDataLogStore, IDisposable
	{
		/// <summary>Format versions of the tool file; the readers of older data compare against these.</summary>
		public enum ToolDocumentVersion
		{
			EnhancedTrendChart = 34,
			Current = 58
		}

		/// <summary>Stands in for the ToolVersion objects of old tool files, whose content is not used.</summary>
		[Serializable]
		public class ToolVersion : ISerializable
		{
			public ToolVersion() { }

			protected ToolVersion(SerializationInfo info, StreamingContext context) { }

			public void GetObjectData(SerializationInfo info, StreamingContext context) { }
		}

		private ToolProperties _toolProperties;
		private DeviceNamesList _deviceNames;
		private Graph _graph;
		private ToolHomePage _toolHomePage;
		private OnlineView _currentOnlineView;
		private readonly List<DataLog> _dataLogs = new List<DataLog>();

		public event Action<BaseView> CurrentOnlineViewChanging;
		public event Action<BaseView> CurrentOnlineViewChanged;
		public event Action OnlineViewsChanged;
		public event Action<OnlineView> OnlineViewAdded;
		public event Action<OnlineView> OnlineViewRemoved;
		public event Action<SettingsView> SettingsViewAdded;
		public event Action<SettingsView> SettingsViewRemoved;
		public event Action SharingUpdated;
		public event Action<string> ToolPropertyChanged;

		/// <summary>A new tool for one device: the device of the given SID and one online view with the home page and one page.</summary>
		public ToolDocument(ISidDocument sidDocument)
			: this(new ToolProperties("New Tool"), new DeviceNamesList(), new Graph())
		{
			IsNewTool = true;
			_toolHomePage = new ToolHomePage(_toolProperties);
			DeviceName deviceName = _deviceNames.Add(NewDeviceName(), sidDocument);
			var onlineView = new OnlineView(NewViewName(), new DesignedDeviceApplication(deviceName, sidDocument), _deviceNames, _toolHomePage);
			_graph.Add(onlineView);
			_graph.ClearHasChanges();
		}

		private ToolDocument(ToolProperties toolProperties, DeviceNamesList deviceNames, Graph graph)
		{
			_toolProperties = toolProperties;
			_deviceNames = deviceNames;
			_graph = graph;
			_toolProperties.PropertyChanged += ToolPropertiesChanged;
			ConversionBinder = version => new LegacySerializationBinder(version);
			ContextProvider = version => new DocumentSerializationContext(version);
		}

		#region Opening and saving

		public static ToolDocument Open(string fileName, string toolDocumentName, Func<int, SerializationBinder> conversionBinder, Func<int, DocumentSerializationContext> getContext)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				ToolDocument toolDocument = Open(stream, toolDocumentName, conversionBinder, getContext);
				toolDocument.FileName = fileName;
				return toolDocument;
			}
		}

		/// <summary>
		/// Reads a tool. The binder and the context are made for the version the file names; the stored tool
		/// name, when empty, becomes toolDocumentName.
		/// </summary>
		public static ToolDocument Open(Stream stream, string toolDocumentName, Func<int, SerializationBinder> conversionBinder, Func<int, DocumentSerializationContext> getContext)
		{
			int version;
			DocumentSerializationContext context;
			BinaryFormatter formatter = CreateReader(stream, conversionBinder, getContext, out version, out context);
			var toolProperties = (ToolProperties)formatter.Deserialize(stream);
			if (string.IsNullOrEmpty(toolProperties.ToolName.DefaultText))
				toolProperties.ToolName = new LocalizedString(toolDocumentName);

			var toolDocument = new ToolDocument(toolProperties, null, null);
			context.ServiceProvider = toolDocument;
			var content = (object[])formatter.Deserialize(stream);
			toolDocument._deviceNames = (DeviceNamesList)content[0];
			toolDocument._graph = (Graph)content[1];
			toolDocument._toolHomePage = (ToolHomePage)content[2];
			context.SignalDeserializationFinished();

			toolDocument._toolHomePage.ToolProperties = toolProperties;
			foreach (BaseView view in toolDocument.AllViews)
				view.FixupOnDeserializationFinished();
			if (version <= 30)
				toolDocument.OnlineViews.ForEach(view => view.FixDeviceNames(toolDocument._deviceNames));

			toolDocument.ConversionBinder = conversionBinder;
			toolDocument.ContextProvider = getContext;
			toolDocument._graph.ClearHasChanges();
			toolProperties.ClearHasChanges();
			return toolDocument;
		}

		/// <summary>Reads only the properties at the start of a tool file (no binder is needed for them).</summary>
		public static ToolProperties GetToolProperties(string toolName, Stream stream)
		{
			int version;
			DocumentSerializationContext context;
			BinaryFormatter formatter = CreateReader(stream, null, null, out version, out context);
			var toolProperties = (ToolProperties)formatter.Deserialize(stream);
			if (string.IsNullOrEmpty(toolProperties.ToolName.DefaultText))
				toolProperties.ToolName = new LocalizedString(toolName);
			return toolProperties;
		}

		private static BinaryFormatter CreateReader(Stream stream, Func<int, SerializationBinder> conversionBinder,
			Func<int, DocumentSerializationContext> getContext, out int version, out DocumentSerializationContext context)
		{
			object header = new BinaryFormatter().Deserialize(stream);
			if (!(header is int))
				throw new FormatException("Invalid file type.  File is not a tool.");
			version = (int)header;
			if (version > (int)ToolDocumentVersion.Current)
				throw new FormatException("Unsupported file version: " + version + ".");
			context = getContext == null ? new DocumentSerializationContext(version) : getContext(version);
			var formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, context));
			if (conversionBinder != null)
				formatter.Binder = conversionBinder(version);
			return formatter;
		}

		/// <summary>Writes the tool to the stream in the current format; fileName becomes the document's file name.</summary>
		public void SaveTo(string fileName, Stream stream)
		{
			var formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, new DocumentSerializationContext((int)ToolDocumentVersion.Current)));
			new BinaryFormatter().Serialize(stream, (int)ToolDocumentVersion.Current);
			formatter.Serialize(stream, _toolProperties);
			formatter.Serialize(stream, new object[] { _deviceNames, _graph, _toolHomePage });
			FileName = fileName;
			IsNewTool = false;
			_graph.ClearHasChanges();
			_toolProperties.ClearHasChanges();
		}

		public Func<int, SerializationBinder> ConversionBinder { get; private set; }

		public Func<int, DocumentSerializationContext> ContextProvider { get; private set; }

		#endregion

		#region Properties

		public string FileName { get; set; }

		/// <summary>True for a tool made by the constructor and not yet saved.</summary>
		public bool IsNewTool { get; private set; }

		public bool HasChanged
		{
			get { return IsNewTool || _graph.HasChanges || _toolProperties.HasChanges; }
		}

		public bool IgnoreChangeNotification
		{
			get { return _graph.IgnoreChangeNotification; }
			set { _graph.IgnoreChangeNotification = value; }
		}

		public IServiceProvider ServiceProvider
		{
			get { return _graph.ServiceProvider; }
			set { _graph.ServiceProvider = value; }
		}

		public LocalizedString ToolName
		{
			get { return _toolProperties.ToolName; }
		}

		public LocalizedString Version
		{
			get { return _toolProperties.Version; }
		}

		public LocalizedString Description
		{
			get { return _toolProperties.Description; }
		}

		public string HelpFileName
		{
			get { return _toolProperties.HelpFileName; }
		}

		public bool HideHomePage
		{
			get { return _toolProperties.HideHomePage; }
		}

		public bool ShowPropertiesOnHomePage
		{
			get { return _toolProperties.ShowPropertiesOnHomePage; }
		}

		public ToolProperties ToolProperties
		{
			get { return _toolProperties; }
		}

		public ToolHomePage ToolHomePage
		{
			get { return _toolHomePage; }
		}

		public List<OnlineView> OnlineViews
		{
			get { return _graph.RootNode.Children.OfType<OnlineView>().ToList(); }
		}

		public List<SettingsView> SettingsViews
		{
			get { return _graph.RootNode.Children.OfType<SettingsView>().ToList(); }
		}

		public IEnumerable<BaseView> AllViews
		{
			get { return OnlineViews.Cast<BaseView>().Concat(SettingsViews).ToList(); }
		}

		/// <summary>The device applications of every online view.</summary>
		public DeviceApplications DeviceApplications
		{
			get { return new DeviceApplications(OnlineViews.SelectMany(view => view.DeviceApplications).ToArray()); }
		}

		/// <summary>The SID specifications the tool's devices and settings views are designed for, each once.</summary>
		public string[] AssociatedSidSpecifications
		{
			get
			{
				return DeviceApplications.Select(device => device.Specification)
					.Concat(SettingsViews.Select(view => view.Specification))
					.Where(specification => specification != null).Distinct().ToArray();
			}
		}

		/// <summary>The view being shown; listeners hear of the old view before the change and of the new one after it.</summary>
		public OnlineView CurrentOnlineView
		{
			get { return _currentOnlineView; }
			set
			{
				if (value == _currentOnlineView)
					return;
				if (CurrentOnlineViewChanging != null)
					CurrentOnlineViewChanging(_currentOnlineView);
				_currentOnlineView = value;
				if (CurrentOnlineViewChanged != null)
					CurrentOnlineViewChanged(_currentOnlineView);
			}
		}

		#endregion

		#region Views

		/// <summary>A new tool, or a tool with a single view, opens on its first view; otherwise the view is chosen when connecting.</summary>
		public void SelectInitialOnlineView(bool isNewTool)
		{
			List<OnlineView> onlineViews = OnlineViews;
			if (onlineViews.Count == 0)
				CurrentOnlineView = null;
			else if (isNewTool || onlineViews.Count == 1)
				CurrentOnlineView = CurrentOnlineView ?? onlineViews[0];
			else
				CurrentOnlineView = null;
		}

		public OnlineView GetOnlineView(LocalizedString name)
		{
			return OnlineViews.FirstOrDefault(view => view.Name.Equals(name));
		}

		/// <summary>The online views with a device application of the given SID specification.</summary>
		public List<OnlineView> GetMatchingViews(string specification)
		{
			return OnlineViews.Where(view => view.DeviceApplications.Any(device => device.Specification == specification)).ToList();
		}

		/// <summary>A new view over the devices of the first view, with the home page and one new page.</summary>
		public OnlineView AddOnlineView()
		{
			var deviceApplications = new DeviceApplications();
			foreach (OnlineView firstView in OnlineViews.Take(1))
				deviceApplications.AddRange(firstView.DeviceApplications.Select(device => device.ShallowCopy()));
			var onlineView = new OnlineView(NewViewName(), deviceApplications, _deviceNames, _toolHomePage);
			AddView(onlineView);
			return onlineView;
		}

		/// <summary>Adds a shared copy of the view: a view of its own over the same pages.</summary>
		public OnlineView AddOnlineView(OnlineView view)
		{
			OnlineView copy = view.ShallowCopy("Copy of " + view.Name);
			AddView(copy);
			return copy;
		}

		/// <summary>At least one online view must remain.</summary>
		public bool CanRemoveOnlineViews(OnlineView[] views)
		{
			return views.Length > 0 && views.Length < OnlineViews.Count;
		}

		public void RemoveOnlineView(OnlineView view)
		{
			if (view == _currentOnlineView)
				CurrentOnlineView = null;
			_graph.Remove(view);
			if (OnlineViewRemoved != null)
				OnlineViewRemoved(view);
			SignalOnlineViewsChanged();
			view.Dispose();
		}

		public SettingsView AddSettingsView(string specification)
		{
			var settingsView = new SettingsView(specification);
			AddView(settingsView);
			return settingsView;
		}

		/// <summary>Adds a shared copy of the settings view: same specification, device and pages.</summary>
		public SettingsView AddSettingsView(SettingsView view)
		{
			SettingsView copy = view.ShallowCopy();
			AddView(copy);
			return copy;
		}

		public void RemoveSettingsView(SettingsView view)
		{
			_graph.Remove(view);
			if (SettingsViewRemoved != null)
				SettingsViewRemoved(view);
			view.Dispose();
		}

		public bool ContainsCompatibleSettingsEditor(string specification)
		{
			return SettingsViews.Any(view => view.Specification == specification);
		}

		/// <summary>
		/// Takes over views of another tool. Online views are moved onto this tool's device (a tool with one device)
		/// and home page; settings views keep their own device.
		/// </summary>
		public void ImportViews(List<BaseView> views, ToolHomePage importedHomePage)
		{
			foreach (BaseView view in views)
			{
				var onlineView = view as OnlineView;
				if (onlineView != null)
				{
					OnlineView firstView = OnlineViews.FirstOrDefault();
					if (firstView == null || firstView.DeviceCount != 1)
						throw new InvalidOperationException("Views can only be imported into a tool with one device.");
					onlineView.UpdateOnImport(firstView.DeviceApplications[0].Name, importedHomePage, _toolHomePage);
					onlineView.FixDeviceNames(_deviceNames);
				}
				else
				{
					var settingsView = (SettingsView)view;
					settingsView.UpdateOnImport(settingsView.DeviceApplications[0].Name);
				}
				AddView(view);
			}
		}

		public void SignalSharingUpdated()
		{
			if (SharingUpdated != null)
				SharingUpdated();
		}

		private void AddView(BaseView view)
		{
			_graph.Add(view);
			var onlineView = view as OnlineView;
			if (onlineView != null)
			{
				if (OnlineViewAdded != null)
					OnlineViewAdded(onlineView);
				SignalOnlineViewsChanged();
			}
			else if (SettingsViewAdded != null)
			{
				SettingsViewAdded((SettingsView)view);
			}
		}

		private void SignalOnlineViewsChanged()
		{
			if (OnlineViewsChanged != null)
				OnlineViewsChanged();
		}

		private string NewViewName()
		{
			var names = new HashSet<string>(OnlineViews.Select(view => view.Name.ToString()));
			int number = 1;
			while (names.Contains("View " + number))
				number++;
			return "View " + number;
		}

		#endregion

		#region Devices

		/// <summary>Adds a device; every online view gets a device application for it.</summary>
		public DeviceName AddDevice(ISidDocument sidDocument)
		{
			return _deviceNames.Add(NewDeviceName(), sidDocument);
		}

		/// <summary>At least one device must remain.</summary>
		public bool CanRemoveDevices(DeviceName[] deviceNames)
		{
			return deviceNames.Length > 0 && deviceNames.Length < _deviceNames.Count;
		}

		public void RemoveDevice(DeviceName deviceName)
		{
			_deviceNames.Remove(deviceName);
		}

		private string NewDeviceName()
		{
			int number = 1;
			while (_deviceNames.GetName("Device " + number) != null)
				number++;
			return "Device " + number;
		}

		#endregion

		/// <summary>Controls shown as rows, which a parameter group stacks.</summary>
		public static bool IsRowDescriptor(IControlDescriptor controlDescriptor)
		{
			return controlDescriptor is TextRowDescriptor || controlDescriptor is EnumerationRowDescriptor
				|| controlDescriptor is StringViewDescriptor || controlDescriptor is CheckBoxViewDescriptor
				|| controlDescriptor is LedViewDescriptor || controlDescriptor is DateTimeViewDescriptor;
		}

		public void Specify(IGraphRenderer formatter)
		{
			formatter.RenderToolDocument(ToolName, Version, Description, HelpFileName, HideHomePage, ShowPropertiesOnHomePage);
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(DeviceApplications))
				return DeviceApplications;
			if (serviceType == typeof(ISettingsPagesService) || serviceType == typeof(ToolDocument))
				return this;
			return ServiceProvider == null ? null : ServiceProvider.GetService(serviceType);
		}

		#region ISettingsPagesService

		public PageCollection GetSettingsPages(Guid[] pageGuids)
		{
			var pages = new PageCollection(new Node());
			foreach (Guid guid in pageGuids)
			{
				Page page = GetSettingsPage(guid);
				if (page != null)
					pages.AddPage(page);
			}
			return pages;
		}

		public Page GetSettingsPage(Guid pageGuid)
		{
			return SettingsViews.Select(view => view.GetPage(pageGuid)).FirstOrDefault(page => page != null);
		}

		public SettingsView GetSettingsView(Guid[] pageGuids)
		{
			return SettingsViews.FirstOrDefault(view => pageGuids.Any(guid => view.GetPage(guid) != null));
		}

		#endregion

		#region IDataLogStore

		public List<DataLog> DataLogs
		{
			get { return _dataLogs; }
		}

		public void Add(DataLog dataLog)
		{
			if (!_dataLogs.Contains(dataLog))
				_dataLogs.Add(dataLog);
		}

		public void Remove(DataLog dataLog)
		{
			_dataLogs.Remove(dataLog);
		}

		/// <summary>No two data logs of the tool may write the same file.</summary>
		public bool AllowDataLogFileNameChange(DataLog newFileNameDataLog, string fileName)
		{
			return !_dataLogs.Any(dataLog => dataLog != newFileNameDataLog
				&& string.Equals(dataLog.FileName, fileName, StringComparison.OrdinalIgnoreCase));
		}

		#endregion

		private void ToolPropertiesChanged(string property)
		{
			if (ToolPropertyChanged != null)
				ToolPropertyChanged(property);
		}

		public void Dispose()
		{
			CurrentOnlineView = null;
			_toolProperties.PropertyChanged -= ToolPropertiesChanged;
			foreach (BaseView view in AllViews)
				view.Dispose();
			_toolHomePage.Dispose();
			_graph.Dispose();
			_dataLogs.Clear();
		}
	}
}
