using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Windows;
using Obtanix.DataAccess.Serialization;
using Obtanix.Settings;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// The ToolKit's main view model: shows the current page in an online page view inside the
	/// main window and registers the settings manager. In design mode the page view is the root of a
	/// designer surface and the design tools window shows the tool tree and components.
	/// </summary>
	public class ToolKitMainViewModel : MainViewModel
	{
		private OnlinePageView _pageView;
		private DesignSurface _designSurface;
		private ToolKitSelectionService _toolKitSelectionService;
		private DesignToolsViewModel _designToolsViewModel;
		private DesignToolsView _designToolsView;
		private readonly ISynchronizeInvoke _synchronizer;

		public ToolKitMainViewModel(IServiceContainer serviceContainer, string productName, string startupFileName, Window mainWindow,
			Action<object> toolDocumentOpened, Action toolDocumentClosed, ISynchronizeInvoke synchronizer)
			: base(serviceContainer, productName, startupFileName, mainWindow, toolDocumentOpened, toolDocumentClosed, synchronizer)
		{
			_synchronizer = synchronizer;
			serviceContainer.AddService(typeof(SettingsManagerService), new SettingsManagerService(
				BuildDesignedSettingsEditorViewModel, BuildOfflineSettingsEditorViewModel, BuildGenericSettingsEditor,
				UserInteraction, this, PresentationFactory, MainWindow, synchronizer));
		}

		public override bool IsUndoAvailable
		{
			get { return IsDesignEnvironmentLoaded; }
		}

		public override bool IsDesignEnvironmentLoaded
		{
			get { return _designSurface != null; }
		}

		public override void SelectComponent(Stack<Node> selectionStack, Node parent)
		{
			if (IsDesignEnvironmentLoaded)
				_pageView.SelectControl(selectionStack, parent, _toolKitSelectionService);
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
			if (IsDesignEnvironmentLoaded)
				_pageView.DeselectControl(selectionStack, _toolKitSelectionService);
		}

		public override DesignToolsViewModel CreateDesignToolsViewModel()
		{
			var view = _designToolsView = new DesignToolsView { Owner = MainWindow };
			_toolKitSelectionService = new ToolKitSelectionService(ToolDocument, SettingsManagerService, PagesViewModel, this);
			var toolTreeFactory = new Design.ToolTree.ToolKitToolTreeFactory(ToolDocument, _toolKitSelectionService, UserInteraction, this, view);
			return new DesignToolsViewModel(view, ToolDocument, this, _synchronizer, new ToolKitComponentsPanelViewModel(ToolDocument, this),
				new ToolKitToolExplorerPanelViewModel(toolTreeFactory, ToolDocument, _toolKitSelectionService, UserInteraction), (WpfUserInteraction)UserInteraction, _toolKitSelectionService);
		}

		/// <summary>
		/// Makes the design tools once per design session, joins them to the page designer's selection and shows them.
		/// </summary>
		public override void ShowDesignToolsWindow()
		{
			if (_designToolsViewModel == null)
				_designToolsViewModel = CreateDesignToolsViewModel();
			if (_designSurface != null)
				_designToolsViewModel.AddSelectionService(_designSurface);
			_designToolsViewModel.Show();
		}

		public override object GetService(Type serviceType)
		{
			if (serviceType == typeof(DesignToolsView))
				return _designToolsViewModel == null ? null : _designToolsView;
			if ((serviceType == typeof(System.Windows.Forms.Design.IUIService) || serviceType == typeof(System.Drawing.Design.IToolboxService)) && _designSurface != null)
				return _designSurface.GetService(serviceType);
			if (serviceType == typeof(PresentationFactory))
				return PresentationFactory;
			return base.GetService(serviceType);
		}

		protected override SerializationBinder ConversionBinder(int formatVersion)
		{
			return new LegacySerializationBinder(formatVersion);
		}

		protected override DocumentSerializationContext ContextProvider(int formatVersion)
		{
			return new ComponentConversionContext(formatVersion);
		}

		protected override IUserInteraction GetPageViewUserInteraction()
		{
			return UserInteraction;
		}

		protected override void GoToRunMode()
		{
			base.GoToRunMode();
			if (IsDesignEnvironmentLoaded)
				DestroyPageView();
			if (_designToolsViewModel != null)
			{
				_designToolsViewModel.Dispose();
				_designToolsViewModel = null;
			}
			ShowPageView();
		}

		protected override void LoadDesignEnvironment()
		{
			base.LoadDesignEnvironment();
			if (_pageView != null)
				DestroyPageView();
			ShowDesignedPageView();
		}

		protected override void DestroyPageView()
		{
			base.DestroyPageView();
			_pageView = null;
			if (_designSurface != null)
			{
				_designSurface.Dispose();
				_designSurface = null;
			}
			((MainView)MainWindow).ToolContentView = null;
		}

		/// <summary>
		/// Makes the page view once per open tool and hosts it in the main window's content area.
		/// </summary>
		private void ShowPageView()
		{
			if (_pageView != null)
				return;

			_pageView = new OnlinePageView(PagesViewModel, this, PresentationFactory);
			SetPageViewModel(_pageView);
			((MainView)MainWindow).ToolContentView = new FixedWindowsFormsHost { Child = _pageView };
			_pageView.GoToPage(PagesViewModel.CurrentPage);
		}

		/// <summary>
		/// Loads a page view as the root component of a new designer surface, with the services its
		/// designer and controls ask for, and hosts the surface's view in the main window's content area.
		/// </summary>
		private void ShowDesignedPageView()
		{
			_designSurface = new HostSurfaceManager().CreateDesignSurface(this);
			var host = (IDesignerHost)_designSurface.GetService(typeof(IDesignerHost));
			host.AddService(typeof(DragDropComponentsService), new DragDropComponentsService());
			host.AddService(typeof(System.Drawing.Design.IToolboxService), new ToolKitToolboxService());
			host.AddService(typeof(System.ComponentModel.Design.Serialization.INameCreationService), new NameCreationService());
			host.AddService(typeof(System.Windows.Forms.Design.IUIService), new UIService(new WindowWrapper(MainWindow), UserInteraction));
			var serializationProvider = new DesignerSerializationProvider(host, PresentationFactory);
			host.AddService(typeof(System.ComponentModel.Design.Serialization.ComponentSerializationService), serializationProvider);
			host.AddService(typeof(System.ComponentModel.Design.Serialization.IDesignerSerializationService), serializationProvider);
			_designSurface.BeginLoad(typeof(OnlinePageView));

			_pageView = (OnlinePageView)host.RootComponent;
			_pageView.Initialize(PagesViewModel, this, PresentationFactory);
			SetPageViewModel(_pageView);
			((MainView)MainWindow).ToolContentView = new FixedWindowsFormsHost { Child = (System.Windows.Forms.Control)_designSurface.View };
			_pageView.GoToPage(PagesViewModel.CurrentPage);
		}

		private void BuildDesignedSettingsEditorViewModel(DesignedSettingsEditorView view, SettingsView settingsView, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
		{
			var viewModel = new ToolKitDesignedSettingsEditorViewModel(view, settingsView, this, titleFactory, _synchronizer, PresentationFactory,
				settingsFile == null ? _toolKitSelectionService : null);
			if (settingsFile != null)
				viewModel.InitializeInRunMode(settingsFile);
		}

		private OfflineSettingsEditorViewModel BuildOfflineSettingsEditorViewModel(OfflineSettingsEditorView view, IUserInteraction userInteraction, OfflineEditorButtonDescriptor descriptor, Obtanix.DataAccess.IParameterDocument parameterDocument)
		{
			view.Owner = MainWindow;
			var viewModel = new ToolKitOfflineSettingsEditorViewModel(view, userInteraction, this, descriptor, _synchronizer, PresentationFactory,
				parameterDocument == null ? _toolKitSelectionService : null);
			if (parameterDocument != null)
				viewModel.InitializeInRunMode(parameterDocument);
			return viewModel;
		}

		private Window BuildGenericSettingsEditor(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
		{
			var view = new GenericSettingsEditorView { Title = titleFactory.Title, Owner = MainWindow };
			view.DataContext = new GenericSettingsEditorViewModel(view, settingsFile, titleFactory, _synchronizer, this);
			((WindowsManagerService)GetService(typeof(WindowsManagerService))).AddWindow(view);
			return view;
		}
	}
}
