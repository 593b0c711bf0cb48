using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using Obtanix.Settings;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.StatusBars;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// The ToolKit's designed settings editor: shows the settings view's pages for a settings file in a page
	/// view inside the editor window. Given a selection service, it opens the pages in design mode instead.
	/// </summary>
	public class ToolKitDesignedSettingsEditorViewModel : DesignedSettingsEditorViewModel
	{
		private readonly SettingsPageViewHost _pageViewHost;

		public ToolKitDesignedSettingsEditorViewModel(DesignedSettingsEditorView view, SettingsView settingsView, IServiceProvider serviceProvider,
			SettingsEditorTitleFactory titleFactory, ISynchronizeInvoke synchronizingObject, PresentationFactory presentationFactory,
			ToolKitSelectionService toolKitSelectionService)
			: base(view, settingsView, serviceProvider, titleFactory, synchronizingObject, toolKitSelectionService)
		{
			view.DataContext = this;
			view.SetBinding(System.Windows.Window.TitleProperty, new Binding("EditorTitle"));
			view._statusBar.SetBinding(SettingsEditorStatusBar.SelectedSettingsConstraintProperty, new Binding("WriteConstraint"));
			view._statusBar.SetBinding(SettingsEditorStatusBar.SettingsCountProperty, new Binding("SettingsFile.Count"));
			view._menu.Items.Add(BuildFileMenu(this, Search));

			_pageViewHost = new SettingsPageViewHost(PagesViewModel, this, presentationFactory, view, UserInteraction, toolKitSelectionService != null);
			view.ContentView = _pageViewHost.Content;

			if (toolKitSelectionService != null)
			{
				InitializedInDesignMode = true;
				InitializeInDesignMode();
			}
		}

		public override bool IsUndoAvailable
		{
			get { return InitializedInDesignMode; }
		}

		public override void ShowDesignToolsWindow()
		{
			var designTools = SettingsPageViewHost.DesignTools(this);
			if (designTools != null)
				designTools.Show();
		}

		public override void SelectComponent(Stack<Node> selectionStack, Node parent)
		{
			if (InitializedInDesignMode)
				_pageViewHost.PageView.SelectControl(selectionStack, parent, ToolKitSelectionService);
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
			if (InitializedInDesignMode)
				_pageViewHost.PageView.DeselectControl(selectionStack, ToolKitSelectionService);
		}

		public override void SaveDesign()
		{
			if (InitializedInDesignMode)
				_pageViewHost.PageView.Save();
		}

		public override void Dispose()
		{
			_pageViewHost.Dispose();
			base.Dispose();
		}

		protected override void OpenFile()
		{
			base.OpenFile();
			_pageViewHost.PageView.NotifyParametersAvailable(SettingsFile);
		}

		protected override void LocalizationProviderCurrentCultureChanged(CultureInfo obj)
		{
			_pageViewHost.PageView.ReloadPage();
		}

		/// <summary>
		/// The editor's File menu; its commands are the editor's own.
		/// </summary>
		internal static MenuItem BuildFileMenu(BaseSettingsEditorViewModel editor, Action search)
		{
			var fileMenu = new MenuItem { Header = "_File" };
			fileMenu.Items.Add(Command("_Save", editor.SaveSettingsFile, editor.CanSaveSettingsFile));
			fileMenu.Items.Add(Command("Save _As...", editor.SaveSettingsFileAs, editor.CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Export...", editor.ExportSettings, editor.CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Properties...", editor.ViewProperties, editor.CanSaveSettingsFile));
			fileMenu.Items.Add(Command("Se_arch...", search, editor.CanSaveSettingsFile));
			fileMenu.Items.Add(Command("_Close", editor.Close, editor.CanAlwaysExecute));
			return fileMenu;
		}

		private static MenuItem Command(string header, Action execute, Func<bool> canExecute)
		{
			return new MenuItem { Header = header, Command = new RelayCommand(parameter => execute(), parameter => canExecute()) };
		}
	}
}
