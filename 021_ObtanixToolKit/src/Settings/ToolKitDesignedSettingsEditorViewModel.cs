using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.Settings;
using Obtanix.ToolKit.StatusBars;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// The ToolKit's designed settings editor: shows the settings view's pages for a settings file in a page
	/// view inside the editor window. The tool designer is not built here, so the editor has no design mode.
	/// </summary>
	public class ToolKitDesignedSettingsEditorViewModel : DesignedSettingsEditorViewModel
	{
		private readonly SettingsPageView _pageView;

		public ToolKitDesignedSettingsEditorViewModel(DesignedSettingsEditorView view, SettingsView settingsView, IServiceProvider serviceProvider,
			SettingsEditorTitleFactory titleFactory, ISynchronizeInvoke synchronizingObject, PresentationFactory presentationFactory)
			: base(view, settingsView, serviceProvider, titleFactory, synchronizingObject, null)
		{
			view.DataContext = this;
			view.SetBinding(System.Windows.Window.TitleProperty, new System.Windows.Data.Binding("EditorTitle"));
			view._statusBar.SetBinding(SettingsEditorStatusBar.SelectedSettingsConstraintProperty, new System.Windows.Data.Binding("WriteConstraint"));
			view._statusBar.SetBinding(SettingsEditorStatusBar.SettingsCountProperty, new System.Windows.Data.Binding("SettingsFile.Count"));
			view._menu.Items.Add(BuildFileMenu());

			_pageView = new SettingsPageView(PagesViewModel, this, presentationFactory);
			view.ContentView = new FixedWindowsFormsHost { Child = _pageView };
		}

		public override bool IsUndoAvailable
		{
			get { return InitializedInDesignMode; }
		}

		public override void ShowDesignToolsWindow()
		{
		}

		public override void SelectComponent(Stack<Node> selectionStack, Node parent)
		{
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
		}

		public override void Dispose()
		{
			_pageView.Dispose();
			base.Dispose();
		}

		protected override void OpenFile()
		{
			base.OpenFile();
			_pageView.NotifyParametersAvailable(SettingsFile);
		}

		protected override void LocalizationProviderCurrentCultureChanged(CultureInfo obj)
		{
			_pageView.ReloadPage();
		}

		private MenuItem BuildFileMenu()
		{
			var fileMenu = new MenuItem { Header = "_File" };
			fileMenu.Items.Add(Command("_Save", SaveSettingsFile, CanSaveSettingsFile));
			fileMenu.Items.Add(Command("Save _As...", SaveSettingsFileAs, CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Export...", ExportSettings, CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Properties...", ViewProperties, CanSaveSettingsFile));
			fileMenu.Items.Add(Command("Se_arch...", Search, CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Close", Close, CanAlwaysExecute));
			return fileMenu;
		}

		internal static MenuItem Command(string header, Action execute, Func<bool> canExecute)
		{
			return new MenuItem { Header = header, Command = new RelayCommand(parameter => execute(), parameter => canExecute()) };
		}
	}
}
