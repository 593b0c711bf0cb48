using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// The ToolKit's offline settings editor: reads the settings on the button's pages from the device, shows
	/// them in a page view for editing and writes the changes back. Given a selection service, it opens the pages
	/// in design mode instead and reads nothing.
	/// </summary>
	public class ToolKitOfflineSettingsEditorViewModel : OfflineSettingsEditorViewModel
	{
		private readonly SettingsPageViewHost _pageViewHost;

		public ToolKitOfflineSettingsEditorViewModel(OfflineSettingsEditorView view, IUserInteraction userInteraction, IServiceProvider serviceProvider,
			OfflineEditorButtonDescriptor descriptor, ISynchronizeInvoke synchronizingObject, PresentationFactory presentationFactory,
			ToolKitSelectionService toolKitSelectionService)
			: base(view, userInteraction, serviceProvider, descriptor, synchronizingObject, toolKitSelectionService)
		{
			view.Title = EditorTitle;
			view.SetBinding(DialogCloser.DialogResultProperty, new Binding("DialogResult"));
			view._closeButton.SetBinding(ContentControl.ContentProperty, new Binding("CloseButtonText"));
			view._closeButton.Click += (sender, e) => view.Close();
			view.SetCommandToolBar(BuildCommandToolBar());

			_pageViewHost = new SettingsPageViewHost(PagesViewModel, this, presentationFactory, view, userInteraction, toolKitSelectionService != null);
			view.ContentView = _pageViewHost.Content;
		}

		public override bool IsUndoAvailable
		{
			get { return InitializedInDesignMode; }
		}

		protected override bool ChangesCanBeApplied
		{
			get { return CanApplyChanges(); }
		}

		public override void SelectComponent(Stack<Node> selectionStack, Node view)
		{
			if (InitializedInDesignMode)
				_pageViewHost.PageView.SelectControl(selectionStack, view, ToolKitSelectionService);
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
			if (InitializedInDesignMode)
				_pageViewHost.PageView.DeselectControl(selectionStack, ToolKitSelectionService);
		}

		/// <summary>
		/// Shows the first page before the read starts; its values arrive when the read has finished.
		/// </summary>
		public override void InitializeInRunMode(IParameterDocument parameterDocument)
		{
			GoToPage(PagesViewModel.CurrentPage);
			base.InitializeInRunMode(parameterDocument);
		}

		public override void Dispose()
		{
			_pageViewHost.Dispose();
			base.Dispose();
		}

		protected override void SaveSettingsFinished()
		{
			base.SaveSettingsFinished();
			_pageViewHost.PageView.NotifyParametersAvailable(SettingsFile);
		}

		protected override void LocalizationProviderCurrentCultureChanged(CultureInfo obj)
		{
			_pageViewHost.PageView.ReloadPage();
		}

		private ToolBar BuildCommandToolBar()
		{
			var toolBar = new ToolBar();
			toolBar.Items.Add(Button("Apply", ApplyChanges));
			toolBar.Items.Add(Button("Apply and Close", ApplyChangesAndClose));
			var status = new TextBlock { Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
			status.SetBinding(TextBlock.TextProperty, new Binding("StatusText"));
			toolBar.Items.Add(status);
			return toolBar;
		}

		private Button Button(string content, Action execute)
		{
			return new Button { Content = content, Command = new WpfUtility.Commands.RelayCommand(parameter => execute(), parameter => CanApplyChanges()) };
		}
	}
}
