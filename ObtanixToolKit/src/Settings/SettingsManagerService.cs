using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Wizard;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Design;

using Obtanix.Utility;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// This service, is only available in the designer for designing.  It is responsible for opening settings or new editors.
	/// </summary>
	public class SettingsManagerService
	{
		/// <summary>
		/// Filter for Settings Files supported by this tool.
		/// </summary>
		public static string SettingsFileFilter = "Settings Files (*.wset)| *.wset";

		// Sets the parent of this Settings editor instance to _toolDocument
		private ToolDocument _toolDocument;
		/// <summary>
		/// Shows wait and informational messages to the user; every Wait() in this class is paired
		/// with StopWaiting() in a finally block.
		/// </summary>
		private readonly IUserInteraction _userInteraction;
		private readonly System.IServiceProvider _serviceProvider;
		private readonly WindowsManagerService _windowsManagerService;
		private readonly SettingsEditorFactory _settingsEditorFactory;
		private readonly Window _window;

		/// <summary>
		/// The three delegates build the designed, offline and generic editors and are passed
		/// unchanged to the editor factory, which this service owns.
		/// </summary>
		public SettingsManagerService(
			System.Action<DesignedSettingsEditorView, SettingsView, SettingsFile, SettingsEditorTitleFactory> buildDesignedSettingsEditorViewModel,
			System.Func<OfflineSettingsEditorView, IUserInteraction, OfflineEditorButtonDescriptor, IParameterDocument, OfflineSettingsEditorViewModel> buildOfflineSettingsEditorViewModel,
			System.Func<SettingsFile, SettingsEditorTitleFactory, Window> buildGenericSettingsEditor,
			IUserInteraction userInteraction,
			System.IServiceProvider serviceProvider,
			PresentationFactory presentationFactory,
			Window window,
			ISynchronizeInvoke synchronizingObject)
		{
			_userInteraction = userInteraction;
			_serviceProvider = serviceProvider;
			_window = window;

			// The windows manager is fetched once here, so the service provider must already hold
			// it when this service is constructed.
			_windowsManagerService = (WindowsManagerService)_serviceProvider.GetService(typeof(WindowsManagerService));

			_settingsEditorFactory = new SettingsEditorFactory(_serviceProvider, presentationFactory, _window, buildDesignedSettingsEditorViewModel, buildOfflineSettingsEditorViewModel, buildGenericSettingsEditor, synchronizingObject);
		}

		/// <summary>
		/// Write-only; until it is set, strict-compatibility files are rejected and
		/// FindSettingsEditor never builds a new editor.
		/// </summary>
		public ToolDocument ToolDocument
		{
			set
			{
				_toolDocument = value;
			}
		}

		/// <summary>
		/// Only designed editors keep a design to save; offline and generic editors in the open
		/// window list are skipped.
		/// </summary>
		public void SaveDesignedEditors()
		{
			foreach (object view in _windowsManagerService.OpenWindows)
			{
				if (view is DesignedSettingsEditorView)
					((DesignedSettingsEditorViewModel)((DesignedSettingsEditorView)view).DataContext).SaveDesign();
			}
		}

		/// <summary>
		/// Returns false and stops at the first window that refuses to close, so windows earlier in
		/// the list may already be closed.
		/// </summary>
		public bool CloseSettingsEditors(bool includeGenericEditor)
		{
			// Windows are collected first and closed afterwards, so closing never alters
			// OpenWindows while it is being enumerated.
			List<object> windowsToClose = new List<object>();

			// If (We want to include our generic editor) or
			// If (This view is a designeded or offline editor)
			// then mark it to close
			foreach (object view in _windowsManagerService.OpenWindows)
			{
				// && binds tighter than ||, so includeGenericEditor only affects generic editors;
				// designed and offline editors are always closed.
				if (view is DesignedSettingsEditorView || view is IGenericSettingsEditorView && includeGenericEditor || view is OfflineSettingsEditorView)
					windowsToClose.Add(view);
			}

			// Close all marked windows
			foreach (object window in windowsToClose)
			{
				if (!_windowsManagerService.CloseWindow(window))
					return false;
			}

			return true;
		}

		public void CloseSettingsEditor(SettingsView settingsView)
		{
			foreach (object view in _windowsManagerService.OpenWindows)
			{
				// Only the first designed editor that holds the view is closed, then the method
				// returns.
				if (view is DesignedSettingsEditorView && ((DesignedSettingsEditorViewModel)((DesignedSettingsEditorView)view).DataContext).ContainsSettingsView(settingsView))
				{
					_windowsManagerService.CloseWindow(view);

					return;
				}
			}
		}
		public void CloseOfflineSettingsEditor(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
		{
			foreach (object view in _windowsManagerService.OpenWindows)
			{
				if (view is OfflineSettingsEditorView && ((OfflineSettingsEditorViewModel)((OfflineSettingsEditorView)view).DataContext).IsEditorFor(offlineEditorButtonDescriptor))
				{
					_windowsManagerService.CloseWindow(view);

					return;
				}
			}
		}
		/// <summary>
		/// Files without strict compatibility can open in any editor; strict ones need a tool
		/// document with an editor matching the specification.
		/// </summary>
		public bool ValidSettingsEditorExists(Obtanix.Sid.ISidDocument sidDocument)
		{
			if (!sidDocument.StrictSpecificationCompatibility)
				return true;

			if (_toolDocument == null)
				return false;

			return _toolDocument.ContainsCompatibleSettingsEditor(sidDocument.Specification);
		}
		public bool ValidSettingsEditorExists(SettingsFile settingsFile)
		{
			if (!settingsFile.StrictSpecificationCompatibility)
				return true;

			if (_toolDocument == null)
				return false;

			return _toolDocument.ContainsCompatibleSettingsEditor(settingsFile.SidSpecification);
		}

		/// <summary>
		/// Returns an already open editor for the same file path, or else a newly built one, or
		/// null when no tool document with settings views exists.
		/// </summary>
		public object FindSettingsEditor(Window owner, SettingsFile file)
		{
			foreach (object view in _windowsManagerService.OpenWindows)
			{
				if (view is IGenericSettingsEditorView)
				{
					var viewModel = ((Window)view).DataContext as IGenericSettingsEditorViewModel;
					// The path comparison is ordinal and case-sensitive, so the same file reached
					// through differently cased paths is not matched.
					if (file.FilePath.Equals(viewModel.SettingsFile.FilePath))
						return view;
				}
				else if (view is DesignedSettingsEditorView)
				{
					var viewModel = ((DesignedSettingsEditorView)view).DataContext as DesignedSettingsEditorViewModel;
					if (file.FilePath.Equals(viewModel.SettingsFile.FilePath))
						return view;
				}
			}

			// A new editor needs at least one settings view in the tool document, otherwise there
			// is nothing to host the file.
			if (_toolDocument != null && _toolDocument.SettingsViews.Count > 0)
				return _settingsEditorFactory.BuildSettingsEditor(owner, file, _toolDocument, SettingsEditorTitleFactory.CreatedFromFile(file));
			else
				return null;
		}

		public IComponentSelectionService ActivateDesignedSettingsEditorIfOpen(SettingsView settingsView, ToolKitSelectionService toolKitSelectionService)
		{
			DesignedSettingsEditorView view = null;
			foreach (object window in _windowsManagerService.OpenWindows)
			{
				if (window is DesignedSettingsEditorView)
				{
					view = (DesignedSettingsEditorView)window;
					if (((DesignedSettingsEditorViewModel)view.DataContext).ContainsSettingsView(settingsView))
					{
						view.Activate();
						return (DesignedSettingsEditorViewModel)view.DataContext;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Reuses the open designed editor for the settings view when there is one, otherwise
		/// builds one in design mode, then moves either to the page.
		/// </summary>
		public IComponentSelectionService ActivateDesignedSettingsEditorToPage(SettingsView settingsView, Page page)
		{
			DesignedSettingsEditorViewModel viewModel = null;
			DesignedSettingsEditorView view = null;
			foreach (object window in _windowsManagerService.OpenWindows)
			{
				if (window is DesignedSettingsEditorView)
				{
					view = (DesignedSettingsEditorView)window;
					viewModel = (DesignedSettingsEditorViewModel)view.DataContext;
					if (viewModel.ContainsSettingsView(settingsView))
					{
						view.Activate();
						break;
					}
					else
						view = null; // This form does not match, so clear view
				}
			}
			// If this editor is not already open
			if (view == null)
			{
				// Create new editor
				view = _settingsEditorFactory.BuildAndOpenInDesignMode(settingsView, SettingsEditorTitleFactory.CreatedFromSettingsView(settingsView));
				viewModel = (DesignedSettingsEditorViewModel)view.DataContext;
			}

			viewModel.GoToPage(page);
			return viewModel;
		}

		/// <summary>
		/// Follows the same reuse-or-build pattern as ActivateDesignedSettingsEditorToPage; a null
		/// page is still passed on to GoToPage.
		/// </summary>
		public IComponentSelectionService ActivateOfflineSettingsEditorForDesigning(OfflineEditorButtonDescriptor descriptor, ToolKitSelectionService toolKitSelectionService, Obtanix.ToolKit.Tool.Page page = null)
		{
			OfflineSettingsEditorViewModel viewModel = null;
			OfflineSettingsEditorView view = null;
			foreach (object window in _windowsManagerService.OpenWindows)
			{
				if (window is OfflineSettingsEditorView)
				{
					view = (OfflineSettingsEditorView)window;
					viewModel = (OfflineSettingsEditorViewModel)view.DataContext;
					if (viewModel.IsEditorForButton(descriptor))
					{
						view.Activate();
						break;
					}
					else
						view = null; // This form does not match, so clear view
				}
			}
			// If this editor is not already open
			if (view == null)
			{
				// Create new editor
				view = _settingsEditorFactory.BuildOfflineSettingsEditorForDesigning(descriptor);
				viewModel = (OfflineSettingsEditorViewModel)view.DataContext;
			}

			viewModel.GoToPage(page);
			return viewModel;
		}

		public IComponentSelectionService ActivateOfflineSettingsEditorIfOpen(OfflineEditorButtonDescriptor descriptor, ToolKitSelectionService toolKitSelectionService)
		{
			foreach (object window in _windowsManagerService.OpenWindows)
			{
				if (window is OfflineSettingsEditorView)
				{
					OfflineSettingsEditorView view = (OfflineSettingsEditorView)window;
					if (((OfflineSettingsEditorViewModel)view.DataContext).IsEditorForButton(descriptor))
					{
						view.Activate();
						return (OfflineSettingsEditorViewModel)view.DataContext;
					}
					view = null;
				}
			}

			return null;
		}

		/// <summary>
		/// Always builds a new offline editor; it does not look for one that is already open.
		/// </summary>
		public void ActivateOfflineSettingsEditor(OfflineEditorButtonDescriptor descriptor, IParameterDocument parameterDocument)
		{
			_settingsEditorFactory.BuildOfflineSettingsEditor(descriptor, parameterDocument);
		}

		/// <summary>
		/// Prompts the user for a settings file with a open file dialog.  
		/// </summary>
		/// <param name="owner">The window to own the dialog.</param>
		/// <returns>The file name or null if the user canceled the dialog.</returns>
		public string PromptForSettingsFile(System.Windows.Forms.IWin32Window owner)
		{
			using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
			{
				fileDialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
				fileDialog.Title = "Open Settings File";
				fileDialog.Filter = SettingsFileFilter;
				// Only Cancel returns null; any other result is taken as a chosen file, and its
				// folder is remembered for the next dialog.
				if (fileDialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.Cancel)
					return null;
				ApplicationProperties.Singleton.SettingsFileDirectory = Path.GetDirectoryName(fileDialog.FileName);
				return fileDialog.FileName;
			}
		}
		/// <summary>
		/// Opens a settings file and all associated files.  
		/// Tries to upgrade SettingsFile to supported versions.
		/// </summary>
		/// <param name="owner">This dialogs parent.</param>
		/// <param name="fileName">The settings file full name.</param>
		/// <returns>The settings file or null if unsuccessful.</returns>
		public SettingsFile OpenSettingsFile(System.Windows.Forms.IWin32Window owner, string fileName)
		{
			try
			{
				this._userInteraction.Wait();
				SettingsFile settingsFile = new SettingsFile(fileName);

				// Not a legacy 1.0 file, so this file can be read w/o a sid
				if (settingsFile.Version != 1)
				{
					settingsFile.Read();
					return settingsFile;
				}
				// Legacy version 1.0 settings file that needs upgrading
				else if (SettingsFile.IsSupportedVersion(settingsFile.Version))
				{
					this._userInteraction.InformUser(string.Empty, $"The file: {Path.GetFileName(settingsFile.FilePath)} " +
							$"needs to be converted. In order to convert, " +
							$"the tool will search for the proper SID file.");

					// Get SID file
					var sidDocument = GetSidFile(owner, settingsFile.SidIdentifier);

					if (sidDocument == null) // If User cancels out, stop trying to open file
						return null;

					// Upgrade SettingsFile to use this SID file
					settingsFile.Read(sidDocument);
					return settingsFile;
				}

				// File is an unsupported file format, so return null;
				this._userInteraction.InformUser(string.Empty, "Unable to open file. Unsupported file format.");
				return null;
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				this._userInteraction.InformUser(string.Empty, $"Error reading the settings file: {fileName}. The file may not be a valid settings file.\n\nPlease see the diagnostics log for more information.");
				return null;
			}
			finally
			{
				this._userInteraction.StopWaiting();
			}
		}

		/// <summary>
		/// Tries to locate SID file using specification.  
		/// If not successful, prompts user for SID file.
		/// </summary>
		/// <param name="owner">This dialogs parent.</param>
		/// <param name="sidIdentifier">Identifier of the SID we are looking for.</param>
		/// <returns>The SID doc of null</returns>
		private ISidDocument GetSidFile(System.Windows.Forms.IWin32Window owner, ApplicationIdentifier sidIdentifier)
		{
			var sidConfigurationService = (ISidDocumentProvider)this._serviceProvider.GetService(typeof(ISidDocumentProvider));

			var sidDocument = sidConfigurationService.GetSidDocument(sidIdentifier);

			if (sidDocument == null)
			{
				// When this is the only SID provider, no other source exists, so the user is told
				// instead of being offered a choice.
				if (sidConfigurationService.IsOneAndOnlySidProvider)
				{
					this._userInteraction.InformUser(string.Empty, $"The proper SID file ({sidIdentifier}) could not be found.");
					return null;
				}
				else
				{
					SidNotFoundViewModel sidNotFoundVM = new SidNotFoundViewModel(new SidNotFoundView(), owner, sidIdentifier, this._serviceProvider);

					// if User can select a different sid from their computer
					if (sidNotFoundVM.ShowDialog().Approved)
						sidDocument = sidNotFoundVM.SidDocument;
				}
			}

			return sidDocument;
		}

		/// <summary>
		/// Executes a wizard to associate a sid and settings file togehter.
		/// </summary>
		public void ReassociateSettingsFile(System.Windows.Forms.IWin32Window owner, Window wpfOwner)
		{
			using (WizardUI ReassociateSettingsWizard = new WizardUI("Associate Settings File with Application", Resources.DocumentExchange_48x48))
			using (new ReassociateSettings(ReassociateSettingsWizard, this._serviceProvider, wpfOwner))
			{
				ReassociateSettingsWizard.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Stops with no message when either file fails to open, because OpenSettingsFile has
		/// already told the user why.
		/// </summary>
		public void CompareSettingsFiles(System.Windows.Forms.IWin32Window owner, Window wpfOwner)
		{
			try
			{
				SettingsComparisonFileSelectionViewModel settingsSelectionVM = new SettingsComparisonFileSelectionViewModel(new SettingsComparisonFileSelectionView(), wpfOwner);

				SettingsFile referenceSettings = null;
				SettingsFile otherSettings = null;

				// Canceling returns before Wait; the finally still calls StopWaiting.
				if (settingsSelectionVM.ShowDialog().Canceled)
					return;

				this._userInteraction.Wait();

				referenceSettings = OpenSettingsFile(owner, settingsSelectionVM.SettingsFile1Name);
				if (referenceSettings == null)
					return;
				otherSettings = OpenSettingsFile(owner, settingsSelectionVM.SettingsFile2Name);
				if (otherSettings == null)
					return;

				var settingsComparisonView = new SettingsComparisonView();
				// The comparison view is created first because it is passed in as the owner of the
				// difference objects.
				SettingsComparisonViewModel settingsComparisonVM = new SettingsComparisonViewModel(this.BuildSettingsDifferences(referenceSettings, otherSettings, settingsComparisonView), referenceSettings, otherSettings, settingsComparisonView, this._userInteraction);
				settingsComparisonView.DataContext = settingsComparisonVM;
				settingsComparisonView.Owner = wpfOwner;

				settingsComparisonView.ShowDialog();
			}
			finally
			{
				this._userInteraction.StopWaiting();
			}
		}
		public void CreatePartialSettings(Window owner, SettingsFile settingsFile)
		{
			PartialSettingsCreationViewModel partialSettingsVM = new PartialSettingsCreationViewModel(new PartialSettingsCreationView(), owner, settingsFile, this._settingsEditorFactory, this._toolDocument, this._userInteraction);
			partialSettingsVM.ShowDialog();
		}

		/// <summary>
		/// Creates a new settings editor with the default values based on the sid specification or optionally based on groups.
		/// </summary>
		public void CreateNewFromSID(System.Windows.Forms.IWin32Window owner, Window wpfOwner)
		{
			// Each early return passes through finally, so StopWaiting also runs when Wait was
			// never called.
			try
			{
				ISidDocument sid = SelectSidSpecificationDocument(owner, wpfOwner, "Please select the SID Specification file that goes with the application program you intend to use the settings file with.");

				if (sid == null)
					return;

				this._userInteraction.Wait();

				// Both checks run before any group dialog so the user is not asked to choose
				// groups for a file that could not be created or opened.
				if (!sid.AllowSettingsCreationFromDefaultValues)
				{
					this._userInteraction.InformUser(string.Empty, "This SID file does not allow settings files to be created from defaults.");
					return;
				}

				if (!ValidSettingsEditorExists(sid))
				{
					this._userInteraction.InformUser(string.Empty, string.Format("This settings file, created from SID default values, can only be opened in an editor that is compatible with specification version {0}.", sid.Specification));
					return;
				}

				// Without group support the empty list is passed on, so the file is built from the
				// SID without group selection.
				ICollection<GroupDescriptor> groups = new List<GroupDescriptor>();

				if (sid.SupportsGroups)
				{
					SettingsSelectionView settingsSelectionView = new SettingsSelectionView();
					SettingsSelectionViewModel settingsSelectionVM = new SettingsSelectionViewModel(sid);
					settingsSelectionView.DataContext = settingsSelectionVM;
					settingsSelectionView.Owner = wpfOwner;
					bool? dialogSuccess = settingsSelectionView.ShowDialog();
					// A null result (closed window) is handled the same way as Cancel.
					if (dialogSuccess != true)
						return;
					else
						groups = settingsSelectionVM.SelectedGroups;
				}

				SettingsFile file = new SettingsFile(sid, groups);
				this._settingsEditorFactory.BuildSettingsEditor(wpfOwner, file, this._toolDocument, SettingsEditorTitleFactory.CreatedWithDefaults(sid));
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error creating settings file from sid: " + ex);
				this._userInteraction.InformUser(string.Empty, "Settings File could not be created. See the Diagnostic Log for more information.");
			}
			finally
			{
				this._userInteraction.StopWaiting();
			}
		}


		private ISidDocument SelectSidSpecificationDocument(System.Windows.Forms.IWin32Window owner, Window wpfOwner, string message)
		{
			// Waiting covers only the construction of the selector, not the time the dialog is
			// open.
			this._userInteraction.Wait();

			SidSpecSelectorViewModel sidSelectionVM = new SidSpecSelectorViewModel(new SidSpecSelectorView(), this._serviceProvider, wpfOwner);
			sidSelectionVM.Message = message;

			this._userInteraction.StopWaiting();

			if (sidSelectionVM.ShowDialog().Canceled)
				return null;

			return sidSelectionVM.SidDocument;
		}

		/// <summary>
		/// Opens a settings editor for the file or activates an editor if it is already open.  
		/// </summary>
		/// <param name="fileName">The file to open.</param>
		public void EditSettingsFile(System.Windows.Forms.IWin32Window winformOwner, Window owner, string fileName)
		{
			if (fileName == null)
				return;

			try
			{
				this._userInteraction.Wait();

				// Open a settings file and all associated files
				SettingsFile settingsFile = OpenSettingsFile(winformOwner, fileName);

				if (settingsFile != null)
				{
					if (!ValidSettingsEditorExists(settingsFile))
					{
						this._userInteraction.InformUser(string.Empty, string.Format("The settings file {0} can only be opened in an editor that is compatible with specification version {1}.", System.IO.Path.GetFileName(fileName), settingsFile.SidSpecification));
						return;
					}

					// If settings editor is already open for this file, then activate it.
					object window = FindSettingsEditor(owner, settingsFile);

					// Bring window to the foreground.
					if (window != null)
					{
						// Editors may be either Windows Forms forms or WPF windows, so both kinds
						// are handled.
						if (window is System.Windows.Forms.Form)
							((System.Windows.Forms.Form)window).Activate();
						else if (window is Window)
							((Window)window).Activate();
					}
					else
					{
						_settingsEditorFactory.BuildSettingsEditor(owner, settingsFile, this._toolDocument, SettingsEditorTitleFactory.CreatedFromFile(settingsFile));
					}
				}
			}
			finally
			{
				this._userInteraction.StopWaiting();
			}
		}

		/// <summary>
		/// Builds a <see cref="Obtanix.Settings.SettingsFileDifference"/> based off the given <see cref="Obtanix.Settings.SettingsFile"/>s.
		/// </summary>
		/// <param name="referenceSettings">The settings file that will be used as the base for comparisons.</param>
		/// <param name="otherSettings">The settings file to compare against the given reference.</param>
		/// <param name="owner">The settings comparison view model.</param>
		/// <returns>The difference between the <see cref="Obtanix.Settings.SettingsFile"/>s.</returns>
		private SettingsFileDifference BuildSettingsDifferences(SettingsFile referenceSettings, SettingsFile otherSettings, Window owner)
		{
			SettingsFileDifference difference = new SettingsFileDifference(Path.GetFileNameWithoutExtension(referenceSettings.FilePath), Path.GetFileNameWithoutExtension(otherSettings.FilePath));

			IEnumerable<ParameterName> differentValueNames = referenceSettings.GetParameterValueDifferences(otherSettings);
			difference.AddValueDifferences(differentValueNames.Select(name => BuildSettingsValueDifference(referenceSettings.GetIParameter(name), otherSettings.GetIParameter(name), owner)).ToList());

			difference.AddOtherSettingDifferences(this.BuildNameDifferenceList(referenceSettings, otherSettings));
			// The arguments are swapped, giving the settings present in the other file but missing
			// from the reference.
			difference.AddReferenceSettingDifferences(this.BuildNameDifferenceList(otherSettings, referenceSettings));

			return difference;
		}

		/// <summary>
		/// This method is a helper for BuildSettingsDifferences. It creates the ValueDifferences in BuildSettingsDifferences.
		/// </summary>
		private IValueDifference BuildSettingsValueDifference(IParameter parameter1, IParameter parameter2, Window owner)
		{
			// Only two basic parameters are compared directly; any mix involving a composite
			// parameter uses the composite difference.
			if (parameter1 is IBasicParameter && parameter2 is IBasicParameter)
				return new BasicValueDifference((IBasicParameter)parameter1, (IBasicParameter)parameter2);
			else
				return new CompositeSettingsValueDifference(parameter1, parameter2, owner);
		}

		/// <summary>
		/// This method is a helper for BuildSettingsDifferences. It creates the NameDifferences in BuildSettingsDifferences.
		/// </summary>
		private IEnumerable<NameDifference> BuildNameDifferenceList(SettingsFile otherSettings, SettingsFile referenceSettings)
		{
			// Lists the names in referenceSettings that are missing from otherSettings; each entry
			// is tagged with the other file's name.
			return from parameterName in referenceSettings.GetSettingsMissingFrom(otherSettings)
				   select new NameDifference(referenceSettings.GetIParameter(parameterName), Path.GetFileNameWithoutExtension(otherSettings.FilePath));
		}
	}
}
