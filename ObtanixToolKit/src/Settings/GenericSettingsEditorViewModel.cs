using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// View model of the generic settings editor: the settings file's parameters in a tree by name, and the
	/// parameters of the selected folder for editing.
	/// </summary>
	public class GenericSettingsEditorViewModel : BaseSettingsEditorViewModel, IGenericSettingsEditorViewModel
	{
		private readonly IServiceProvider _serviceProvider;
		private List<IParameterDescriptor> _selectedParameterDescriptors = new List<IParameterDescriptor>();

		public GenericSettingsEditorViewModel(GenericSettingsEditorView owner, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory,
			ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
			: base(owner, settingsFile, titleFactory, synchronizingObject, serviceProvider)
		{
			_serviceProvider = serviceProvider;
			owner.SetBinding(System.Windows.Window.TitleProperty, new System.Windows.Data.Binding("EditorTitle"));
			owner._menu.Items.Add(ToolKitDesignedSettingsEditorViewModel.BuildFileMenu(this, Search));
			SettingsTree = new GenericSettingsTree(titleFactory.Title, NodeSelectionChanged);
			foreach (IParameter parameter in settingsFile.SortedSettings)
			{
				if (!parameter.IsHidden)
					SettingsTree.AddParameter(parameter);
			}
		}

		public GenericSettingsTree SettingsTree { get; private set; }

		/// <summary>
		/// The parameters of the selected folder; a new list on each selection, so the editor panel rebuilds its rows.
		/// </summary>
		public List<IParameterDescriptor> SelectedParameterDescriptors
		{
			get { return _selectedParameterDescriptors; }
			private set
			{
				_selectedParameterDescriptors = value;
				SignalPropertyChanged(() => SelectedParameterDescriptors);
			}
		}

		public override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IWriteConstraintChangeService))
				return this;

			if (serviceType == typeof(IUserInteraction))
				return UserInteraction;

			return _serviceProvider.GetService(serviceType);
		}

		public void Search()
		{
			SearchViewFactory.BuildGenericSettingsEditorBasedSearchView(SettingsTree, SettingsFile);
		}

		public override void Export(SettingsFile settingsFile, IExportFormatter formatter)
		{
			settingsFile.Export(formatter, ApplicationProperties.Singleton.DecimalPrecision.ToString());
		}

		private void NodeSelectionChanged(TreeNode node)
		{
			var settingsNode = node as GenericSettingsTreeNode;
			if (settingsNode != null && settingsNode.IsSelected)
				SelectedParameterDescriptors = new List<IParameterDescriptor>(settingsNode.ParameterDescriptors);
		}
	}
}
