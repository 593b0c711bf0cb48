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
	/// main window and registers the settings manager. The tool designer surface is not built here,
	/// so design mode has no designer loaded.
	/// </summary>
	public class ToolKitMainViewModel : MainViewModel
	{
		private OnlinePageView _pageView;

		public ToolKitMainViewModel(IServiceContainer serviceContainer, string productName, string startupFileName, Window mainWindow,
			Action<object> toolDocumentOpened, Action toolDocumentClosed, ISynchronizeInvoke synchronizer)
			: base(serviceContainer, productName, startupFileName, mainWindow, toolDocumentOpened, toolDocumentClosed, synchronizer)
		{
			serviceContainer.AddService(typeof(SettingsManagerService), new SettingsManagerService(
				BuildDesignedSettingsEditorViewModel, BuildOfflineSettingsEditorViewModel, BuildGenericSettingsEditor,
				UserInteraction, this, PresentationFactory, MainWindow, synchronizer));
		}

		public override bool IsUndoAvailable
		{
			get { return false; }
		}

		public override bool IsDesignEnvironmentLoaded
		{
			get { return false; }
		}

		public override void SelectComponent(Stack<Node> selectionStack, Node parent)
		{
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
		}

		public override DesignToolsViewModel CreateDesignToolsViewModel()
		{
			return null;
		}

		public override void ShowDesignToolsWindow()
		{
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
			ShowPageView();
		}

		protected override void LoadDesignEnvironment()
		{
			base.LoadDesignEnvironment();
			ShowPageView();
		}

		protected override void DestroyPageView()
		{
			base.DestroyPageView();
			_pageView = null;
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

		private void BuildDesignedSettingsEditorViewModel(DesignedSettingsEditorView view, SettingsView settingsView, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
		{
			throw new NotSupportedException("The designed settings editor has no view model in this build.");
		}

		private OfflineSettingsEditorViewModel BuildOfflineSettingsEditorViewModel(OfflineSettingsEditorView view, IUserInteraction userInteraction, OfflineEditorButtonDescriptor descriptor, Obtanix.DataAccess.IParameterDocument parameterDocument)
		{
			throw new NotSupportedException("The offline settings editor has no view model in this build.");
		}

		private Window BuildGenericSettingsEditor(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
		{
			return new GenericSettingsEditorView { Title = titleFactory.Title, Owner = MainWindow };
		}
	}
}
