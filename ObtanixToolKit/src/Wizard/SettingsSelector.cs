/*
 * Shows the group-selection step inside the shared wizard and reports back through the finished
 * callback once the user clicks Next. If the document does not support groups, no panel is shown,
 * the callback runs at once, and SelectedGroups is empty. The Next and Cancel listeners exist only
 * while the panel is showing and are removed on either click; the selection-changed listener stays
 * until Dispose.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
	public class SettingsSelector : System.IDisposable
	{
		private readonly SettingsSelectionPanelViewModel _settingsSelectionPanelViewModel;
		private readonly ElementHost _wpfElementHost;

		private IWizardUI _wizardForm;
		private readonly IParameterDocument _paramDocument;
		private readonly System.Action _finished;

		public SettingsSelector(IWizardUI wizardForm, IParameterDocument paramDocument, System.Action finished)
		{
			_wizardForm = wizardForm;
			_paramDocument = paramDocument;
			_finished = finished;
			_settingsSelectionPanelViewModel = new SettingsSelectionPanelViewModel(_paramDocument.SidDocument);
			_wpfElementHost = new ElementHost(
				new SettingsSelectionPanelView(),
				_settingsSelectionPanelViewModel);
		}

		public void Dispose()
		{
			_settingsSelectionPanelViewModel.SelectionChanged -= SettingsSelectionChanged;
		}

		public ICollection<GroupDescriptor> SelectedGroups
		{
			get
			{
				// A fresh empty array is returned when the document has no groups, so callers
				// never see the view model's selection in that case.
				if (!_paramDocument.SidDocument.SupportsGroups) return new GroupDescriptor[0];
				
				return _settingsSelectionPanelViewModel.SelectedGroups;
			}
		}

		public void SelectGroups()
		{
			if (_paramDocument.SidDocument.SupportsGroups)
			{
				_wizardForm.NextButtonEnabled = false;
				// These listeners are added alongside any the wizard's owner already has, so one
				// click reaches both.
				_wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
				_wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;
				_settingsSelectionPanelViewModel.SelectionChanged += SettingsSelectionChanged;
				_wizardForm.SwitchPanel(_wpfElementHost, "Group Selection", "Select the settings to be saved");
			}
			else
			{
				// The callback runs synchronously inside SelectGroups.
				_finished();
			}
		}


		private void SettingsSelectionChanged(bool validSelection)
		{
			// Next is enabled only while the view model reports a valid selection.
			_wizardForm.NextButtonEnabled = validSelection;
		}
		private void _wizardForm_NextButtonClicked(object sender, System.EventArgs e)
		{
			RemoveWizardListeners();
			_finished();
		}

		/// <summary>
		/// Cancel only detaches; the finished callback is not called.
		/// </summary>
		private void _wizardForm_CancelButtonClicked(object sender, System.EventArgs e)
		{
			RemoveWizardListeners();
		}

		private void RemoveWizardListeners()
		{
			_wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
			_wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
		}
	}
}
