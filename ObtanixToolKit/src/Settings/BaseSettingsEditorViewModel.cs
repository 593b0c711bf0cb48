/*
 * Provides the shared command logic behind a settings editor window: saving, Save As, export, the
 * properties and load-message dialogs, partial-settings creation, help, and the prompt to save on
 * close. The constructor hooks the owner window's Closing event, so unsaved changes in
 * SettingsFile are caught whenever the window closes. Saving runs through SaveFile, which falls
 * back to Save As when there is no path, stops on a read-only file, backs the file up and then
 * saves. A failure reported by the save, or thrown from it, shows an error and restores the
 * backup. The _saveFailed flag carries the outcome of a save back to the closing handler.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.WinFormsUtility;

namespace Obtanix.ToolKit.Settings
{
    public abstract class BaseSettingsEditorViewModel : IServiceProvider, INotifyPropertyChanged, IWriteConstraintChangeService
    {
        /// <summary>
        /// Builds the window title from the file or source the editor was opened with; EditorTitle
        /// reads its Title on every get.
        /// </summary>
        private SettingsEditorTitleFactory _titleFactory;
        /// <summary>
        /// Backup taken just before the latest save; SaveFailed restores from it, so it is set
        /// before any save can fail.
        /// </summary>
        private BackupFile _backupFile;
        /// <summary>
        /// Set true by a read-only refusal or a save failure; the closing handler clears it before
        /// saving and checks it afterwards to decide whether to cancel the close.
        /// </summary>
        private bool _saveFailed;
        private string _writeConstraint;
        /// <summary>
        /// Passed to SettingsFile.Save together with the failure callback.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// {0} is the settings file's path and {1} the failure message.
        /// </summary>
        private const string SaveFailedWarning = "Cannot save the file '{0}': \n\n{1}";
        private const string SaveDialogFilter = "Settings Files|*.wset";
        private const string SaveDialogName = "Save Settings File";
        private const string ReadOnlyWarning = "Cannot save the file '{0}'. The file exists and is marked Read-only. Save the file with a different file name or to another location.";

        /// <summary>
        /// Chains to the other constructor for the shared setup, then sets the file; the other
        /// constructor leaves SettingsFile null for a derived class to set.
        /// </summary>
        public BaseSettingsEditorViewModel(System.Windows.Window owner, SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory, ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
            : this(owner, titleFactory, synchronizingObject, serviceProvider)
        {
            SettingsFile = settingsFile;
        }

        public BaseSettingsEditorViewModel(System.Windows.Window owner, SettingsEditorTitleFactory titleFactory, ISynchronizeInvoke synchronizingObject, IServiceProvider serviceProvider)
        {
            Owner = owner;
            UserInteraction = new WpfUserInteraction(owner, "ToolKit");
            _titleFactory = titleFactory;
            _synchronizingObject = synchronizingObject;
            _serviceProvider = serviceProvider;
            SearchViewFactory = new SearchViewFactory(owner);
            // With this subscription every attempt to close the owner window goes through the save
            // prompt in SettingsEditorClosing.
            owner.Closing += SettingsEditorClosing;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract object GetService(Type serviceType);

        public SettingsFile SettingsFile { get; protected set; }

        public string EditorTitle
        {
            get { return _titleFactory.Title; }
        }

        public string WriteConstraint
        {
            get { return _writeConstraint; }
            protected set
            {
                _writeConstraint = value;
                SignalPropertyChanged(() => WriteConstraint);
            }
        }

        /// <summary>
        /// Reads as empty when no file is loaded; the setter needs a loaded file and raises a
        /// change only when the text actually differs.
        /// </summary>
        public string NotesText
        {
            get
            {
                if (SettingsFile != null)
                    return SettingsFile.Notes;
                return string.Empty;
            }
            set
            {
                if (string.Equals(SettingsFile.Notes, value))
                    return;

                SettingsFile.Notes = value;
                SignalPropertyChanged(() => NotesText);

            }
        }

        public bool PartialSettingsCreationAllowed
        {
            get { return SettingsFile != null && SettingsFile.PartialSettingsCreationAllowed; }
        }

        protected IUserInteraction UserInteraction { get; private set; }

        protected SearchViewFactory SearchViewFactory { get; private set; }

        /// <summary>
        /// SettingsExporter drives the export and calls back into the abstract Export with the
        /// chosen formatter.
        /// </summary>
        public void ExportSettings()
        {
            var exporter = new SettingsExporter(UserInteraction);
            exporter.Export(Owner, SettingsFile, Export);
        }
        
        public abstract void Export(SettingsFile settingsFile, IExportFormatter formatter);

        public void Close()
        {
            Owner.Close();    
        }

        /// <summary>
        /// Routing through the property, not the field, raises the change notification for
        /// bindings.
        /// </summary>
        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            WriteConstraint = displayableWriteConstraint;
        }

        public void CreatePartialSettingsFile()
        {
            // The settings manager service comes from the injected provider, not from this class's
            // own GetService.
            var service = (SettingsManagerService) _serviceProvider.GetService(typeof(SettingsManagerService));
            service.CreatePartialSettings(Owner, SettingsFile);
        }

        public bool CanCreatePartialSettingsFile()
        {
            return PartialSettingsCreationAllowed;
        }

        public void ViewProperties()
        {
            var viewModel = new SettingsFilePropertiesViewModel(new SettingsFilePropertiesView(), Owner, SettingsFile);
            viewModel.ShowDialog();
        }

        /// <summary>
        /// When the file has no path yet, SaveFile turns this into Save As.
        /// </summary>
        public void SaveSettingsFile()
        {
            SaveFile(SettingsFile.FilePath);
        }

        public bool CanSaveSettingsFile()
        {
            return SettingsFile != null;
        }

        /// <summary>
        /// Starts the dialog on the current file when it has a path, otherwise in the configured
        /// settings directory. On OK the path is set before saving, so SaveFile sees a non-null
        /// path, and the title, which can be built from that path, is refreshed afterwards.
        /// Cancelling leaves path and file unchanged.
        /// </summary>
        public void SaveSettingsFileAs()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = SaveDialogFilter;
            dialog.Title = SaveDialogName;
            
            if (SettingsFile.FilePath != null)
                dialog.FileName = SettingsFile.FilePath;
            else
                dialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;

            var dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                SettingsFile.FilePath = dialog.FileName;
                SaveFile(dialog.FileName);
                SignalPropertyChanged(() => EditorTitle);
            }
        }

        public bool CanAlwaysExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the table of contents of a compiled help file beside the executing assembly, named
        /// after the main window's assembly; for example a main window from an assembly named
        /// Editor gives Editor.chm.
        /// </summary>
        public void DisplayHelpContents()
        {
            Help.ShowHelp(null, Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" +
                                System.Windows.Application.Current.MainWindow.GetType().Assembly.GetName().Name +
                                ".chm", HelpNavigator.TableOfContents);
        }

        public void ShowLoadMessageDialog()
        {
            var viewModel = new EditPartialSettingsFileLoadMessagePropertiesViewModel(new EditPartialSettingsFileLoadMessagePropertiesView(), Owner, SettingsFile);
            viewModel.ShowDialog();
        }

        protected System.Windows.Window Owner { get; private set; }

        /// <summary>
        /// Raises PropertyChanged for the property named by the lambda, and does nothing when no
        /// handler is attached.
        /// </summary>
        protected void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
                PropertyChanged.Notify(property);
        }

        /// <summary>
        /// A null path hands over to Save As, which calls back here with the chosen path, so the
        /// file is saved once. A read-only file stops the save with a notice and marks it failed.
        /// </summary>
        protected void SaveFile(string filePath)
        {
            if (filePath == null)
            {
                SaveSettingsFileAs();
                return;
            }

            if (WarnReadOnlyFile(filePath))
                return;
        
            if (filePath != null)
            {
                // Taken before writing so a failed save can put the earlier content back.
                _backupFile = new BackupFile(filePath);
                _backupFile.Backup();
            }

            try
            {
                // Errors reported through the SaveFailed callback and errors thrown here end in
                // the same handling.
                SettingsFile.Save(null, SaveFailed, _synchronizingObject);
            }
            catch (Exception exception)
            {
                SaveFailed(exception.Message);
            }
        }

        private bool WarnReadOnlyFile(string filePath)
        {
            // Only an existing file with the read-only attribute counts; a new path passes.
            if (File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                UserInteraction.InformUser(string.Empty, string.Format(ReadOnlyWarning, Path.GetFileName(filePath)));
                _saveFailed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the error with the file path, marks the save failed for the closing handler, then
        /// restores the backup.
        /// </summary>
        private void SaveFailed(string failure)
        {
            UserInteraction.DisplayError(string.Empty, string.Format(SaveFailedWarning, SettingsFile.FilePath, failure));
            _saveFailed = true;
            RestoreBackupFile();
        }

        private void RestoreBackupFile()
        {
            try
            {
                // An IO error while restoring is shown as a notice instead of escaping from the
                // failure handling.
                _backupFile.Restore();
            }
            catch (IOException ex)
            {
                UserInteraction.InformUser(string.Empty, ex.Message);
            }
        }
        
        /// <summary>
        /// Closes without prompting when no file is loaded or nothing has changed.
        /// </summary>
        private void SettingsEditorClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (SettingsFile == null || !SettingsFile.HasChanged)
                return;

            var result = UserInteraction.AskUserYesNoCancel("ToolKit",
                "Do you want to save changes to the settings file?");

            // No closes without saving; Yes saves and closes, but stays open if the save fails or
            // Save As is cancelled; Cancel keeps the window open.
            if (result == UserSelection.No)
                return;

            if (result == UserSelection.Yes)
            {
                // Cleared first so only a failure from this save keeps the window open.
                _saveFailed = false;
                SaveFile(SettingsFile.FilePath);
                // A path still null after saving means Save As was cancelled, so nothing was
                // written.
                if (_saveFailed || SettingsFile.FilePath == null)
                    e.Cancel = true;
                return;
            }

            // Any answer other than Yes or No lands here.
            e.Cancel = true;
        }
    }
}
