/*
 * Abstract view model for a dialog that reads settings from a device into a local SettingsFile,
 * lets its pages edit them and writes them back. InitializeInRunMode starts a
 * SaveSettingsProcedure, which despite its name reads from the device. Its callbacks supply the
 * groups and notes, report progress and finally hand the file to PagesViewModel. ApplyChanges then
 * runs a LoadSettingsProcedure that writes the file back, and its events drive StatusText,
 * Progress and SettingsCount. The class also mirrors the current page's undo and redo history into
 * observable collections, answers a few service types itself and passes page commands on to
 * PagesViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Design;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Base view model for editors that read settings from the device, edit them locally and write them back
    /// </summary>
    public abstract class OfflineSettingsEditorViewModel : DialogViewModel, INotifyPropertyChanged, IServiceProvider, IWriteConstraintChangeService, IDisposable, IComponentSelectionService
    {
        #region Constructor

        /// <summary>
        /// Design mode is set by whether a selection service is passed. The constructor subscribes
        /// to culture changes, the window's Activated and Closed events and page changes; Dispose
        /// removes only the culture handler.
        /// </summary>
        public OfflineSettingsEditorViewModel(Window view, IUserInteraction userInteraction, IServiceProvider serviceProvider, OfflineEditorButtonDescriptor descriptor, ISynchronizeInvoke synchronizingObject, ToolKitSelectionService toolKitSelectionService) : base(view, userInteraction, true)
        {
            UserInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _synchronizingObject = synchronizingObject;

            _offlineEditorButtonDescriptor = descriptor;
            
            SearchViewFactory = new SearchViewFactory(view);

            EditorTitle = descriptor.EditorTitle.ToString();

            _toolKitSelectionService = toolKitSelectionService;
            // True exactly when a selection service was given; CanUndo and CanRedo require it.
            InitializedInDesignMode = (_toolKitSelectionService != null);
            // The base constructor made this the view's data context before the flag was set.
            SignalPropertyChanged(() => InitializedInDesignMode);

            LocalizationProvider.CurrentCultureChanged += LocalizationProviderCurrentCultureChanged;

            // The design flag and a minimum of one settings page are passed to the pages view
            // model.
            PagesViewModel = new PagesViewModel(_offlineEditorButtonDescriptor, serviceProvider, userInteraction, (_toolKitSelectionService != null), MinimumAllowedSettingsPages);

            view.Activated += SettingsEditorActivated;
            view.Closed += SettingsEditorClosed;
            UndoChangeHistory = new ObservableCollection<IChangeOperation>();
            RedoChangeHistory = new ObservableCollection<IChangeOperation>();
            // Hooked after both history collections exist, because CurrentPageChanged clears them.
            PagesViewModel.CurrentPageChanged += CurrentPageChanged;
        }

        #endregion Constructor

        #region Destructor

        /// <summary>
        /// Cancels only a read still running. Setting _userCancelled first makes SaveSettingsFailed
        /// stay silent if cancelling raises it.
        /// </summary>
        public virtual void Dispose()
        {
            LocalizationProvider.CurrentCultureChanged -= LocalizationProviderCurrentCultureChanged;

            if (_saveSettingsProcedure != null)
            {
                _userCancelled = true;
                _saveSettingsProcedure.Cancel("Operation cancelled by user");
                _saveSettingsProcedure.Dispose();
                _saveSettingsProcedure = null;
            }

            if (_parameterDocument != null)
            {
                // Unhooked so the session no longer calls into this view model after disposal.
                _parameterDocument.Session.Reconnecting -= SessionReconnecting;
                _parameterDocument.Session.Connected -= SessionConnected;
                _parameterDocument = null;
            }

            if (PagesViewModel != null)
            {
                PagesViewModel.Dispose();
                PagesViewModel = null;
            }
        }

        #endregion Destructor

        #region Properties

        public string EditorTitle { get; private set; }        
        public PagesViewModel PagesViewModel { get; private set; }
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                SignalPropertyChanged(() => StatusText);
            }
        }
        public string WriteConstraint
        {
            get { return _writeConstraint; }
            set
            {
                _writeConstraint = value;
                SignalPropertyChanged(() => WriteConstraint);
            }
        }
        /// <summary>
        /// Holds a count of settings processed, on the same scale as SettingsCount, not a fraction;
        /// the read and write handlers reset it to 0 when they finish.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                SignalPropertyChanged(() => Progress);
            }
        }
        public long SettingsCount
        {
            get
            {
                return _settingsCount;
            }
            set
            {
                _settingsCount = value;
                SignalPropertyChanged(() => SettingsCount);
            }
        }
        public bool StatusChanging
        {
            get { return _statusChanging; }
            set
            {
                _statusChanging = value;
                SignalPropertyChanged(() => StatusChanging);
            }
        }
        /// <summary>
        /// All five conditions must hold. Right after a read the change flag is cleared, so this is
        /// false until an edit is made; it is also false while a write runs or the session is
        /// disconnected.
        /// </summary>
        public bool CanApplyChanges()
        {
            return (SettingsFile != null && _parameterDocument != null && _loadSettingsProcedure == null && SettingsFile.HasChanged && _parameterDocument.Session.IsConnected);
        }

        /// <summary>
        /// Computed, so every handler that can change CanApplyChanges raises a notification for
        /// this property.
        /// </summary>
        public string CloseButtonText
        {
            get { return CanApplyChanges() ? "Cancel" : "Close"; }
        }

        /// <summary>
        /// CloseView sets this to true; it is raised like the other properties so bound listeners
        /// see it.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                SignalPropertyChanged(() => DialogResult);
            }
        }

        public bool InitializedInDesignMode { get; private set; }

        #endregion Properties

        #region Methods 

        /// <summary>
        /// Matches only the given descriptor object. IsEditorForButton instead matches any
        /// descriptor sharing the same Pages instance.
        /// </summary>
        public bool IsEditorFor(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            return _offlineEditorButtonDescriptor == offlineEditorButtonDescriptor;
        }

        public void ApplyChanges()
        {
            // Only the subclass's ChangesCanBeApplied gate is checked here; CanApplyChanges is a
            // separate query for commands.
            if (!ChangesCanBeApplied)
                return;

            // A running write procedure makes CanApplyChanges false while the write runs.
            _loadSettingsProcedure = new LoadSettingsProcedure(SettingsFile, _parameterDocument, _synchronizingObject,
                LoadSettingsFinished, LoadSettingsFailed, null, null,
                _offlineEditorButtonDescriptor.ExecuteLockIOAndReset,
                _offlineEditorButtonDescriptor.ExecuteSaveValues, null);
            // All progress events are hooked before Start, so none raised at startup are missed.
            _loadSettingsProcedure.GettingRunStatus += GettingRunStatus;
            _loadSettingsProcedure.LockIOWarning += LockIOWarning;
            _loadSettingsProcedure.LockingIO += LockingIO;
            _loadSettingsProcedure.ExecutingPreLoadFunction += ExecutingPreLoadFunction;
            _loadSettingsProcedure.SettingWritten += SettingWritten;
            _loadSettingsProcedure.Saving += Saving;
            _loadSettingsProcedure.Resetting += Resetting;
            _loadSettingsProcedure.ExecutingPostLoadFunction += ExecutingPostLoadFunction;
            _loadSettingsProcedure.Start();
            // The write procedure now exists, so the button text switches from Cancel to Close.
            SignalPropertyChanged(() => CloseButtonText);
        }

        public void ApplyChangesAndClose()
        {
            if (!ChangesCanBeApplied)
                return;

            // Set before ApplyChanges so LoadSettingsFinished or LoadSettingsFailed sees it and
            // closes the view either way.
            _closeOnLoadFinish = true;
            ApplyChanges();
        }

        public virtual void GotFocus()
        {
        }

        public void GotoPreviousPage()
        {
            PagesViewModel.GotoPreviousPage();
        }
        
        public bool CanGotoPreviousPage()
        {
            return PagesViewModel != null && PagesViewModel.CanGotoPreviousPage();
        }
        
        public void GotoNextPage()
        {
            PagesViewModel.GotoNextPage();
        }

        /// <summary>
        /// A null page means the descriptor's first page; First() throws if the descriptor has no
        /// pages.
        /// </summary>
        public void GoToPage(Page page)
        {
            if (page == null)
            {
                page = _offlineEditorButtonDescriptor.Pages.First();
            }

            PagesViewModel.CurrentPage = page;

            // Forces commands to re-evaluate, since CanUndo, CanRedo and the page commands depend
            // on the current page.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanGotoNextPage()
        {
            return PagesViewModel != null && PagesViewModel.CanGotoNextPage();
        }

        #endregion Methods
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region IWriteConstraintChangeService Members

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            WriteConstraint = displayableWriteConstraint;         
        }

        #endregion

        #region IServiceProvider Implementation

        /// <summary>
        /// Answers three service types itself and sends all others to the injected provider. For
        /// example, the IUIService lookup in SettingsEditorActivated reaches that provider.
        /// </summary>
        public virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof (IWriteConstraintChangeService))
            {
                return this;
            }

            if (serviceType == typeof(PagesViewModel))
            {
                return PagesViewModel;
            }

            if (serviceType == typeof(IUserInteraction))
                return UserInteraction;
            
            return _serviceProvider.GetService(serviceType);
        }

        #endregion

        #region Command Methods

        public void InsertPageBefore()
        {
            PagesViewModel.InsertPageBefore();
        }

        public bool CanInsertPageBefore()
        {
            return PagesViewModel != null && PagesViewModel.CanInsertPageBefore();
        }

        public void InsertPageAfter()
        {
            PagesViewModel.InsertPageAfter();
        }

        public bool CanInsertPageAfter()
        {
            return PagesViewModel != null && PagesViewModel.CanInsertPageAfter();
        }

        public void DeletePage()
        {
            PagesViewModel.DeleteCurrentPage();
        }

        public bool CanDeletePage()
        {
            return PagesViewModel != null && PagesViewModel.CanDeleteCurrentPage();
        }

        public void Search()
        {
            SearchViewFactory.BuildPageBasedSearchView(PagesViewModel, null, true);
        }

        /// <summary>
        /// Undo is offered only in design mode and only when the current page has recorded changes.
        /// </summary>
        public bool CanUndo()
        {
            return PagesViewModel != null && PagesViewModel.CurrentPage != null &&
                   PagesViewModel.CurrentPage.ChangeHistory.UndoHistory.Length != 0 && InitializedInDesignMode;
        }

        public void Undo()
        {
            PagesViewModel.CurrentPage.ChangeHistory.Undo();
        }

        public bool CanRedo()
        {
            return PagesViewModel != null && PagesViewModel.CurrentPage != null &&
                   PagesViewModel.CurrentPage.ChangeHistory.RedoHistory.Length != 0 && InitializedInDesignMode;
        }

        public void Redo()
        {
            PagesViewModel.CurrentPage.ChangeHistory.Redo();
        }

        #endregion Command Methods

        #region IEditor Members

        public bool IsEditorForButton(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            return offlineEditorButtonDescriptor.Pages == _offlineEditorButtonDescriptor.Pages;
        }

        /// <summary>
        /// Must run before any write can be enabled, because _parameterDocument stays null until
        /// then. The device read starts at once.
        /// </summary>
        public virtual void InitializeInRunMode(IParameterDocument parameterDocument)
        {
            _parameterDocument = parameterDocument;

            InitializeSessionListeners();
            ReadSettings();
        }

        #endregion

        #region Collection Wiring

        /// <summary>
        /// The old history's handlers are removed first, because the clear helpers unhook whatever
        /// _currentChangeHistory still points to. Only then is the new page's history attached.
        /// </summary>
        private void CurrentPageChanged(Page page)
        {
            ClearUndoItems();
            ClearRedoItems();

            if (page == null)
            {
                _currentChangeHistory = null;
                return;
            }
            
            _currentChangeHistory = page.ChangeHistory;
            _currentChangeHistory.UndoHistoryChanged += UndoHistoryChanged;
            _currentChangeHistory.RedoHistoryChanged += RedoHistoryChanged;

            // Fills the collections at once instead of waiting for the next history change.
            UndoHistoryChanged();
            RedoHistoryChanged();
        }

        public ObservableCollection<IChangeOperation> UndoChangeHistory { get; private set; }
        public ObservableCollection<IChangeOperation> RedoChangeHistory { get; private set; }

        /// <summary>
        /// The getter always returns null so a bound selector resets. Choosing an entry undoes back
        /// to that operation, and a null value is ignored.
        /// </summary>
        public object UndoButtonSelection
        {
            get
            {
                //Always go back to default
                return null;
            }
            set
            {
                if (value != null)
                {
                    _currentChangeHistory.UndoTo((IChangeOperation)value);
                }
            }
        }

        public object RedoButtonSelection
        {
            get
            {
                //Always go back to default
                return null;
            }
            set
            {
                if (value != null)
                {
                    _currentChangeHistory.RedoTo((IChangeOperation)value);
                }
            }
        }

        private void UndoHistoryChanged()
        {
            // The collection is rebuilt in full on every change, keeping the order of the
            // history's UndoHistory.
            UndoChangeHistory.Clear();
            foreach (IChangeOperation change in _currentChangeHistory.UndoHistory)
            {
                UndoChangeHistory.Add(change);
            }
        }

        private void RedoHistoryChanged()
        {
            RedoChangeHistory.Clear();
            foreach (IChangeOperation change in _currentChangeHistory.RedoHistory)
            {
                RedoChangeHistory.Add(change);
            }
        }

        private void ClearUndoItems()
        {
            UndoChangeHistory.Clear();
            if (_currentChangeHistory != null)
            {
                _currentChangeHistory.UndoHistoryChanged -= UndoHistoryChanged;
            }
        }

        private void ClearRedoItems()
        {
            RedoChangeHistory.Clear();
            if (_currentChangeHistory != null)
            {
                _currentChangeHistory.RedoHistoryChanged -= RedoHistoryChanged;
            }
        }

        #endregion Collection Wiring

        #region Member Accessors

        protected ToolKitSelectionService ToolKitSelectionService
        {
            get
            {
                return _toolKitSelectionService;
            }
        }

        protected IUserInteraction UserInteraction { get; private set; }

        protected SearchViewFactory SearchViewFactory { get; private set; }

        protected SettingsFile SettingsFile { get; private set; }

        #endregion Member Accessors               

        #region Private Methods

        private IDesignToolsWindowService GetDesignToolsWindowService()
        {
            return (IDesignToolsWindowService)_serviceProvider.GetService(typeof(IDesignToolsWindowService));
        }

        private void InitializeSessionListeners()
        {
            _parameterDocument.Session.Reconnecting += SessionReconnecting;
            _parameterDocument.Session.Connected += SessionConnected;
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            CommandManager.InvalidateRequerySuggested();
            SignalPropertyChanged(() => CloseButtonText);
        }

        private void SessionReconnecting(ISession obj)
        {
            CommandManager.InvalidateRequerySuggested();
            SignalPropertyChanged(() => CloseButtonText);
        }

        private void ReadSettings()
        {
            // Each read starts from a fresh SettingsFile, so edits from a previous read are
            // dropped.
            SettingsFile = new SettingsFile(string.Empty);
            _saveSettingsProcedure = new SaveSettingsProcedure(_parameterDocument, SettingsFile, false, true, SaveSettingsFinished, SaveSettingsFailed);
            // Handlers are hooked before Start so the first callbacks are caught.
            _saveSettingsProcedure.ReadyForGroups += ReadyForGroups;
            _saveSettingsProcedure.ReadyForNotes += ReadyForNotes;
            _saveSettingsProcedure.SaveStarted += SaveStarted;
            _saveSettingsProcedure.SettingRead += SettingRead;
            _saveSettingsProcedure.Start();
        }

        protected virtual void SaveSettingsFinished()
        {
            // The pages receive the file only after the read completes. The change flag is then
            // cleared before Changed is subscribed, so later edits are measured from the read
            // state.
            PagesViewModel.ParameterDocumentAvailable(SettingsFile);

            Progress = 0;
            StatusChanging = false;
            StatusText = string.Empty;

            _saveSettingsProcedure.Dispose();
            _saveSettingsProcedure = null;
            SettingsFile.ClearChanged();
            SettingsFile.Changed += SettingsFileChanged;
        }

        private void SaveSettingsFailed(string reason)
        {
            // A failure caused by Dispose cancelling the read shows no error and does not close
            // the view.
            if (_userCancelled)
                return;

            // A failed read shows the reason and closes the editor, since there is nothing to
            // edit.
            UserInteraction.DisplayError(SaveSettingsFailedTitle, string.Format(SaveSettingsFailedMessage, reason));
            CloseView();
        }

        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var groups = new List<GroupDescriptor>();
            // One group, built from this editor's pages and the document, is handed back so the
            // read can continue.
            groups.Add(SettingsGroupBuilder.Build(_offlineEditorButtonDescriptor.Pages, parameterDocument));
            _saveSettingsProcedure.ContinueSaveWithGroups(groups);
        }

        private void ReadyForNotes()
        {
            _saveSettingsProcedure.ContinueSaveWithNotes(string.Empty, _synchronizingObject);
        }

        private void SaveStarted(long numberOfSettings)
        {
            SettingsCount = numberOfSettings;
            Progress = 0;
            StatusChanging = true;
            // Calling SettingRead(0) shows "Reading 1 of N" before any setting arrives.
            SettingRead(0);
        }

        private void SettingRead(long readCount)
        {
            Progress = readCount;
            // readCount is shown plus one against the stored total; readCount 4 with 10 settings
            // reads "Reading 5 of 10 settings from the device".
            StatusText = string.Format(SettingReadMessage, readCount + 1, _settingsCount);
        }

        private void SettingsFileChanged(object sender)
        {
            // An edit can make CanApplyChanges true, so commands and the button text are
            // refreshed.
            CommandManager.InvalidateRequerySuggested();
            SignalPropertyChanged(() => CloseButtonText);
        }

        /// <summary>
        /// The change flag is cleared after the write, so the written state counts as
        /// unchanged.
        /// </summary>
        private void LoadSettingsFinished()
        {
            Progress = 0;
            StatusChanging = false;
            StatusText = string.Empty;
            _loadSettingsProcedure.Dispose();
            _loadSettingsProcedure = null;
            SettingsFile.ClearChanged();

            // Closes only when the write was started through ApplyChangesAndClose.
            if (_closeOnLoadFinish)
            {
                CloseView();
            }
            SignalPropertyChanged(() => CloseButtonText);
        }

        /// <summary>
        /// The change flag is kept, so the unwritten edits can be applied again. If the editor was
        /// closing, it closes even though the write failed.
        /// </summary>
        private void LoadSettingsFailed(string reason)
        {
            // The error is shown before the procedure is released.
            UserInteraction.DisplayError(LoadSettingsFailedTitle, string.Format(LoadSettingsFailedMessage, reason));
            _loadSettingsProcedure.Dispose();
            _loadSettingsProcedure = null;

            Progress = 0;
            StatusChanging = false;
            StatusText = string.Empty;

            if (_closeOnLoadFinish)
            {
                CloseView();
            }
            // With the write procedure cleared, applying may be possible again, so commands are
            // re-evaluated.
            CommandManager.InvalidateRequerySuggested();
            SignalPropertyChanged(() => CloseButtonText);
        }

        private void GettingRunStatus(int numberOfSettings)
        {
            // The total for the write phase is set here, before SettingWritten starts reporting
            // progress against it.
            SettingsCount = numberOfSettings;
            Progress = 0;
            StatusChanging = true;
            StatusText = GettingRunStatusMessage;
        }

        private void LockIOWarning(string warning)
        {
            // Declining the warning closes the dialog without continuing the write; accepting lets
            // the procedure lock I/O and go on.
            if (!UserInteraction.WarnUserYesNo(LockIOWarningTitle, warning))
            {
                CloseView();
                return;
            }

            _loadSettingsProcedure.ContinueLoadWithLockIO();
        }

        private void LockingIO(int numberOfSettings)
        {
            StatusText = LockIOMessage;
        }

        private void ExecutingPreLoadFunction(string functionName)
        {
            StatusText = string.Format(FunctionText, functionName);
        }

        private void ExecutingPostLoadFunction(string functionName)
        {
            StatusText = string.Format(FunctionText, functionName);
        }

        private void SettingWritten(int writeCount)
        {
            Progress = writeCount;
            // Same plus-one display as reading: writeCount 0 of 3 shows "Writing 1 of 3 settings
            // to the device".
            StatusText = string.Format(SettingWrittenMessage, writeCount + 1, _settingsCount);
        }

        private void Saving()
        {
            StatusText = SavingMessage;
        }

        private void Resetting()
        {
            StatusText = ResettingMessage;
        }

        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            // Does nothing when no one has subscribed; otherwise the property expression is passed
            // to Notify.
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }

        private void CloseView()
        {
            // Every close path, including failed reads and writes, ends with DialogResult set to
            // true.
            DialogResult = true;
        }

        private void SettingsEditorActivated(object sender, EventArgs e)
        {
            // The shared UIService is pointed at this dialog's interaction and window each time
            // the dialog is activated, so the active editor owns any UI it shows.
            var uiService = GetService(typeof(IUIService)) as UIService;
            if (uiService != null)
            {
                uiService.UserInteraction = UserInteraction;
                uiService.OwnerWindow = new WindowWrapper(View);
            }
        }

        private void SettingsEditorClosed(object sender, EventArgs e)
        {
            var uiService = GetService(typeof(IUIService)) as UIService;
            // The default is restored only if the service still points at this dialog, so closing
            // one editor does not take the service from another active one.
            if (uiService != null && uiService.UserInteraction == UserInteraction)
            {
                uiService.SetUserInteractionToDefault();
            }
        }

        #endregion Private Methods

        #region Private & Protected Members
        protected abstract void LocalizationProviderCurrentCultureChanged(CultureInfo obj);
        private IParameterDocument _parameterDocument;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly OfflineEditorButtonDescriptor _offlineEditorButtonDescriptor;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        /// <summary>
        /// Non-null only while a device read is running; cleared by SaveSettingsFinished or
        /// Dispose.
        /// </summary>
        private SaveSettingsProcedure _saveSettingsProcedure;
        /// <summary>
        /// Non-null only while a write is running, which keeps CanApplyChanges false.
        /// </summary>
        private LoadSettingsProcedure _loadSettingsProcedure;
        private ChangeHistory _currentChangeHistory;
        private bool _closeOnLoadFinish;
        private string _statusText;
        private long _settingsCount;
        private double _progress;
        private string _writeConstraint;
        private bool _statusChanging;
        private bool? _dialogResult;
        /// <summary>
        /// Set only by Dispose, to suppress the read-failure error.
        /// </summary>
        private bool _userCancelled;
        private const string SaveSettingsFailedTitle = "Error Reading Settings";
        private const string SaveSettingsFailedMessage = "Reading the settings from the device failed:\n\n{0}";
        private const string SettingReadMessage = "Reading {0} of {1} settings from the device";
        private const string ResettingMessage = "Resetting the device"; 
        private const string SavingMessage = "Saving changes in the device";
        private const string SettingWrittenMessage = "Writing {0} of {1} settings to the device";
        private const string FunctionText = "{0}...";
        private const string LockIOMessage = "Locking device I/O";
        private const string LockIOWarningTitle = "Lock I/O Warning";
        private const string GettingRunStatusMessage = "Getting RunStatus from the device";
        private const string LoadSettingsFailedTitle = "Error Writing Settings";
        private const string LoadSettingsFailedMessage = "Writing the settings to the device failed:\n\n{0}";
        public abstract void SelectComponent(Stack<Node> selectionStack, Node view);
        public abstract void DeselectComponent(Stack<Node> selectionStack);
        public abstract bool IsUndoAvailable { get; }
        /// <summary>
        /// Subclass gate checked by ApplyChanges and ApplyChangesAndClose before anything is
        /// written.
        /// </summary>
        protected abstract bool ChangesCanBeApplied { get; }
        private const int MinimumAllowedSettingsPages = 1;
        #endregion Private & Protected Members        
    }
}
