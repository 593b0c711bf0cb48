using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// The ToolKit's offline settings editor: reads the settings on the button's pages from the device, shows
	/// them in a page view for editing and writes the changes back. Without a parameter document nothing is read.
	/// </summary>
	public class ToolKitOfflineSettingsEditorViewModel : OfflineSettingsEditorViewModel
	{
		private readonly SettingsPageView _pageView;

		public ToolKitOfflineSettingsEditorViewModel(OfflineSettingsEditorView view, IUserInteraction userInteraction, IServiceProvider serviceProvider,
			OfflineEditorButtonDescriptor descriptor, ISynchronizeInvoke synchronizingObject, PresentationFactory presentationFactory)
			: base(view, userInteraction, serviceProvider, descriptor, synchronizingObject, null)
		{
			view.Title = EditorTitle;
			view.SetBinding(DialogCloser.DialogResultProperty, new System.Windows.Data.Binding("DialogResult"));
			view._closeButton.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("CloseButtonText"));
			view._closeButton.Click += (sender, e) => view.Close();
			view.SetCommandToolBar(BuildCommandToolBar());

			_pageView = new SettingsPageView(PagesViewModel, this, presentationFactory);
			view.ContentView = new FixedWindowsFormsHost { Child = _pageView };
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
		}

		public override void DeselectComponent(Stack<Node> selectionStack)
		{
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
			_pageView.Dispose();
			base.Dispose();
		}

		protected override void SaveSettingsFinished()
		{
			base.SaveSettingsFinished();
			_pageView.NotifyParametersAvailable(SettingsFile);
		}

		protected override void LocalizationProviderCurrentCultureChanged(CultureInfo obj)
		{
			_pageView.ReloadPage();
		}

		private ToolBar BuildCommandToolBar()
		{
			var toolBar = new ToolBar();
			toolBar.Items.Add(Button("Apply", ApplyChanges));
			toolBar.Items.Add(Button("Apply and Close", ApplyChangesAndClose));
			var status = new TextBlock { Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
			status.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("StatusText"));
			toolBar.Items.Add(status);
			return toolBar;
		}

		private Button Button(string content, Action execute)
		{
			return new Button { Content = content, Command = new WpfUtility.Commands.RelayCommand(parameter => execute(), parameter => CanApplyChanges()) };
		}
	}
}
