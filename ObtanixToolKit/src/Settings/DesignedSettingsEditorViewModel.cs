/*
 * Abstract WPF view model for a window that edits the pages of one SettingsView, either in design
 * mode or in run mode against a SettingsFile. The constructor builds a PagesViewModel and a
 * PageHistoryViewModel over the settings view and hooks settings-view, culture and owner-window
 * events. The public command methods mostly forward to those two view models behind Can* guards
 * that check for null. Whenever the current page changes, its ChangeHistory is tracked and
 * mirrored into the UndoChangeHistory and RedoChangeHistory collections. After construction a
 * caller runs InitializeInDesignMode or InitializeInRunMode, and Dispose detaches the handlers and
 * disposes the child view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph.ConstraintChange;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Derived classes supply the design tools window, component selection and the response to
    /// culture changes, and the class also answers service lookups through GetService.
    /// </summary>
    public abstract class DesignedSettingsEditorViewModel : BaseSettingsEditorViewModel, IDisposable, IComponentSelectionService
    {
        private SearchView _searchView;
        private bool _initializedInDesignMode;
        private readonly IServiceProvider _serviceProvider;
        private readonly SettingsView _settingsView;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        /// <summary>
        /// Change history of the current page whose undo and redo events are subscribed; null while
        /// no page is current.
        /// </summary>
        private ChangeHistory _currentChangeHistory;

        /// <summary>
        /// Called by InitializeInDesignMode after the current page has been applied.
        /// </summary>
        public abstract void ShowDesignToolsWindow();
        public abstract void SelectComponent(Stack<ToolGraph.Node> selectionStack, ToolGraph.Node parent);
        public abstract void DeselectComponent(Stack<ToolGraph.Node> selectionStack);

        public DesignedSettingsEditorViewModel(Window owner, SettingsView settingsView, IServiceProvider serviceProvider, SettingsEditorTitleFactory titleFactory, ISynchronizeInvoke synchronizingObject, ToolKitSelectionService toolKitSelectionService)
            : base(owner, titleFactory, synchronizingObject, serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _settingsView = settingsView;
            _toolKitSelectionService = toolKitSelectionService;

            _settingsView.SpecificationChanged += SettingsViewSpecificationChanged;
            // PagesViewModel is built first because PageHistoryViewModel takes it as an argument
            // on the next line.
            PagesViewModel = new PagesViewModel(_settingsView, this, this.UserInteraction, _toolKitSelectionService != null, 1);
            PageHistoryViewModel = new PageHistoryViewModel(this, this.PagesViewModel);
            PageHistoryViewModel.HideAllHistoryRequested += HideAllHistory;
            WindowPositioner.Singleton.SetWindowPosition(owner, ApplicationProperties.DesignedSettingsWindowPosition);
            LocalizationProvider.CurrentCultureChanged += LocalizationProviderCurrentCultureChanged;
            owner.Activated += SettingsEditorActivated;
            owner.Closed += SettingsEditorClosed;
            UndoChangeHistory = new ObservableCollection<IChangeOperation>();
            RedoChangeHistory = new ObservableCollection<IChangeOperation>();
            // Subscribed only after both change-history collections exist, because the handler
            // clears them before anything else.
            PagesViewModel.CurrentPageChanged += CurrentPageChanged;
        }

        public abstract bool IsUndoAvailable { get; }

        protected abstract void LocalizationProviderCurrentCultureChanged(CultureInfo obj);

        #region Dispose Patten

        /// <summary>
        /// Closes any open search view, detaches the settings-view and culture handlers, then
        /// disposes the child view models and sets them to null. The page and history Can* methods
        /// test these properties for null, so they return false after disposal.
        /// </summary>
        public virtual void Dispose()
        {
            if (_searchView != null)
            {
                _searchView.Close();
                _searchView = null;
            }

            _settingsView.SpecificationChanged -= SettingsViewSpecificationChanged;
            _settingsView.SpecificationChanged -= SettingsViewSpecificationChanged;

            // Remove event handler for localization provider        
            LocalizationProvider.CurrentCultureChanged -= LocalizationProviderCurrentCultureChanged;
            
            if (PagesViewModel != null)
            {
                PagesViewModel.Dispose();
                PagesViewModel = null;
            }

            if (PageHistoryViewModel != null)
            {
                PageHistoryViewModel.Dispose();
                PageHistoryViewModel = null;
            }
        }

        #endregion // Dispose Patten

        #region Folder Node Bindings

        public PageHistoryViewModel PageHistoryViewModel { get; private set; }
        public PagesViewModel PagesViewModel { get; private set; }

        #endregion

        #region Properties

        public bool InitializedInDesignMode
        {
            get { return _initializedInDesignMode; }
            protected set
            {
                _initializedInDesignMode = value;
                SignalPropertyChanged(() => InitializedInDesignMode);
            }
        }

        /// <summary>
        /// False when PageHistoryViewModel is null; the setter writes through to
        /// PageHistoryViewModel and raises the change for this editor's own binding. ShowAllHistory
        /// sets it to true, and HideAllHistory, run on the history view model's
        /// HideAllHistoryRequested event, sets it back to false.
        /// </summary>
        public bool AllHistoryShowing
        {
            get { return PageHistoryViewModel != null && PageHistoryViewModel.AllHistoryShowing; }
            private set
            {
                PageHistoryViewModel.AllHistoryShowing = value;
                SignalPropertyChanged(() => AllHistoryShowing);
            }
        }

        public PageCollection PageCollection
        {
            get { return _settingsView.Pages; }
        }

        #endregion

        /// <summary>
        /// A null page falls back to the first page of the settings view. Afterwards WPF is asked
        /// to requery command CanExecute, so navigation and page buttons reflect the new page.
        /// </summary>
        public void GoToPage(Page page)
        {
            if (page == null)
            {
                page = _settingsView.Pages.First();
            }
            PagesViewModel.CurrentPage = page;
            CommandManager.InvalidateRequerySuggested();
        }

        protected void InitializeInDesignMode()
        {
            GoToPage(PagesViewModel.CurrentPage);
            ShowDesignToolsWindow();
        }

        /// <summary>
        /// SettingsFile is assigned before OpenFile, which reads its notes and hands it to
        /// PagesViewModel. Passing the current page through GoToPage turns a null current page into
        /// the first page.
        /// </summary>
        public virtual void InitializeInRunMode(SettingsFile settingsFile)
        {
            SettingsFile = settingsFile;
            GoToPage(PagesViewModel.CurrentPage);
            OpenFile();
        }

        public virtual void SaveDesign()
        {
        }

        public bool ContainsSettingsView(SettingsView settingsView)
        {
            return _settingsView == settingsView;
        }

        protected ToolKitSelectionService ToolKitSelectionService
        {
            get { return _toolKitSelectionService; }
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

        public bool CanGotoNextPage()
        {
            return PagesViewModel != null && PagesViewModel.CanGotoNextPage();
        }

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

        public void PageNavigateBackward()
        {
            PageHistoryViewModel.BackwardNavigationRequested();
        }

        public bool CanPageNavigateBackward()
        {
            return PageHistoryViewModel != null && PageHistoryViewModel.CanNavigateBackwards;
        }

        public void PageNavigateForward()
        {
            PageHistoryViewModel.ForwardNavigationRequested();
        }

        public bool CanPageNavigateForward()
        {
            return PageHistoryViewModel != null && PageHistoryViewModel.CanNavigateForwards;
        }

        public void ShowAllHistory()
        {
            AllHistoryShowing = true;
        }

        public bool CanShowAllHistory()
        {
            return !AllHistoryShowing;
        }

        public void Search()
        {
            SearchViewFactory.BuildPageBasedSearchView(PagesViewModel, SettingsFile, true);
        }

        /// <summary>
        /// Undo is offered only in design mode and only when the current page has at least one
        /// recorded change; CanRedo follows the same rule for the redo list.
        /// </summary>
        public bool CanUndo()
        {
            return PagesViewModel != null && PagesViewModel.CurrentPage != null && PagesViewModel.CurrentPage.ChangeHistory.UndoHistory.Length != 0 && InitializedInDesignMode;
        }

        public void Undo()
        {
            PagesViewModel.CurrentPage.ChangeHistory.Undo();
        }

        public bool CanRedo()
        {
            return PagesViewModel != null && PagesViewModel.CurrentPage != null && PagesViewModel.CurrentPage.ChangeHistory.RedoHistory.Length != 0 && InitializedInDesignMode;
        }

        public void Redo()
        {
            PagesViewModel.CurrentPage.ChangeHistory.Redo();
        }

        public ObservableCollection<IChangeOperation> UndoChangeHistory { get; private set; }
        public ObservableCollection<IChangeOperation> RedoChangeHistory { get; private set; }

        /// <summary>
        /// The getter always returns null. When the binding sets an operation, the current page's
        /// history is undone back to that operation, and a null value is ignored.
        /// RedoButtonSelection works the same way for redo.
        /// </summary>
        public object UndoButtonSelection
        {
            get { return null; }
            set { if (value != null) _currentChangeHistory.UndoTo((IChangeOperation)value); }
        }

        public object RedoButtonSelection
        {
            get { return null; }
            set { if (value != null) _currentChangeHistory.RedoTo((IChangeOperation)value); }
        }

        /// <summary>
        /// Runs on PagesViewModel.CurrentPageChanged. The mirrors are cleared and the previous
        /// history's handlers removed before the switch, so edits on a page that is no longer
        /// current do not rewrite the lists. With a null page both lists stay empty.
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

            // Called once directly so the lists show the new page's existing history at once,
            // rather than only after its next change.
            UndoHistoryChanged();
            RedoHistoryChanged();
        }

        /// <summary>
        /// On each change event the whole mirror is rebuilt from UndoHistory in its order, rather
        /// than applying the single change.
        /// </summary>
        private void UndoHistoryChanged()
        {
            UndoChangeHistory.Clear();
            foreach (var change in _currentChangeHistory.UndoHistory)
            {
                UndoChangeHistory.Add(change);
            }
        }

        private void RedoHistoryChanged()
        {
            RedoChangeHistory.Clear();
            foreach (var change in _currentChangeHistory.RedoHistory)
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

        /// <summary>
        /// Three service types are answered here: IWriteConstraintChangeService returns the editor
        /// itself, PagesViewModel returns the current pages view model (null after Dispose), and
        /// IUserInteraction returns this editor's UserInteraction. Every other type goes to the
        /// service provider passed to the constructor.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService))
            {
                return this;
            }

            if (serviceType == typeof(PagesViewModel))
            {
                return PagesViewModel;
            }

            if (serviceType == typeof(IUserInteraction))
            {
                return UserInteraction;
            }

            return _serviceProvider.GetService(serviceType);
        }

        protected virtual void OpenFile()
        {
            NotesText = SettingsFile.Notes;
            PagesViewModel.ParameterDocumentAvailable(SettingsFile);
            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void SettingsViewSpecificationChanged(SettingsView sender)
        {
            SignalPropertyChanged(() => EditorTitle);
        }

        private void HideAllHistory()
        {
            AllHistoryShowing = false;
        }

        /// <summary>
        /// Writes the file header with an empty string argument, then the settings view's content,
        /// and then closes the formatter itself.
        /// </summary>
        public override void Export(SettingsFile settingsFile, DataAccess.IExportFormatter formatter)
        {
            settingsFile.ExportHeader(formatter, String.Empty);
            _settingsView.Export(settingsFile, formatter);
            formatter.Close();
        }

        /// <summary>
        /// On each activation of the owner window, the UIService obtained through GetService is
        /// pointed at this editor's UserInteraction and owner window. If the service is not a
        /// UIService, nothing happens.
        /// </summary>
        private void SettingsEditorActivated(object sender, EventArgs e)
        {
            var uiService = GetService(typeof(System.Windows.Forms.Design.IUIService)) as UIService;
            if (uiService != null)
            {
                uiService.UserInteraction = UserInteraction;
                uiService.OwnerWindow = new WindowWrapper(Owner);
            }
        }

        private void SettingsEditorClosed(object sender, EventArgs e)
        {
            var uiService = GetService(typeof(System.Windows.Forms.Design.IUIService)) as UIService;
            // The default is restored only when the service still points at this editor's
            // UserInteraction, so closing one editor does not reset a service that another editor
            // took over on activation.
            if (uiService != null && uiService.UserInteraction == UserInteraction)
            {
                uiService.SetUserInteractionToDefault();
            }
        }
    }
}
