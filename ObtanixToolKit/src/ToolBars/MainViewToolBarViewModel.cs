/*
 * Backs the main view toolbar with bindable state, reading each value from services looked up
 * through the IServiceProvider on every access rather than storing it. Events from the license
 * provider, application state service, tool document provider and pages view model are relayed as
 * PropertyChanged for the affected properties, including derived ones such as CanDesign and
 * IsUndoAvailable. When the current page changes, the handlers move to that page's ChangeHistory
 * and the undo and redo collections are rebuilt from it, while the selection setters pass a picked
 * entry to UndoTo or RedoTo.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Obtanix.Sid;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.ToolBars
{
    public class MainViewToolBarViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly PagesViewModel _pagesViewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// History of the current page, or null when there is none; the undo and redo collections
        /// mirror it.
        /// </summary>
        private ChangeHistory _currentChangeHistory;

        public MainViewToolBarViewModel(IServiceProvider serviceProvider, PagesViewModel pagesViewModel)
        {
            _serviceProvider = serviceProvider;
            _pagesViewModel = pagesViewModel;

            UndoChangeHistory = new ObservableCollection<IChangeOperation>();
            RedoChangeHistory = new ObservableCollection<IChangeOperation>();

            LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
            ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
            _pagesViewModel.CurrentPageChanged += CurrentPageChanged;
        }

        public Boolean Designing
        {
            get { return ApplicationStateService.Designing; }
            set
            {
                ApplicationStateService.Designing = value;
                // Raised here directly, and again whenever the service reports its own Designing
                // change.
                SignalPropertyChanged("Designing");
            }
        }

        public Boolean DeveloperLicenseAuthorized
        {
            get { return LicenseProvider.IsDeveloperLicenseAuthorized; }
        }

        public Boolean CanSaveValues
        {
            get { return ApplicationStateService.CanSaveValues; }
        }

        public Boolean CanDesign
        {
            // True only when a tool document is open and the SID document provider is not a
            // SealedToolDocument.
            get { return ToolOpen && ! (SidDocumentProvider is SealedToolDocument); }
        }

        public Boolean ToolOpen
        {
            get { return ToolDocumentProvider.ToolDocument != null; }
        }

        public Boolean IsUndoAvailable
        {
            // Depends on Designing, which is why a Designing change also raises IsUndoAvailable.
            get { return Designing && ApplicationStateService.IsUndoAvailable; }
        }

        public ObservableCollection<IChangeOperation> UndoChangeHistory { get; private set; }
        public ObservableCollection<IChangeOperation> RedoChangeHistory { get; private set; }

        public Object UndoButtonSelection
        {
            // Always null, so the bound selector shows no selection and each pick reaches the
            // setter as an action; a null value from clearing is ignored.
            get { return null; }
            set
            {
                if (value != null)
                {
                    // Needs a current page, since the history is null when none is selected, and a
                    // value that is an IChangeOperation.
                    _currentChangeHistory.UndoTo((IChangeOperation)value);
                }
            }
        }

        public Object RedoButtonSelection
        {
            get { return null; }

            set
            {
                if (value != null)
                {
                    _currentChangeHistory.RedoTo((IChangeOperation)value);
                }
            }
        }

        private ILicenseProvider LicenseProvider
        {
            // GetService returns null for an unregistered service, so a missing one surfaces as a
            // NullReferenceException at the caller; a wrong registration throws
            // InvalidCastException here.
            get { return (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider)); }
        }

        private IApplicationStateService ApplicationStateService
        {
            get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); }
        }

        private IToolDocumentProvider ToolDocumentProvider
        {
            get { return (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider)); }
        }

        private ISidDocumentProvider SidDocumentProvider
        {
            get { return (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider)); }
        }

        private void LicenseAuthorizationChanged()
        {
            SignalPropertyChanged("DeveloperLicenseAuthorized");
        }

        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each name is checked separately; ToolOpen also raises CanDesign because CanDesign is
            // derived from it.
            if (e.PropertyName.Equals("Designing"))
            {
                SignalPropertyChanged("Designing");
                SignalPropertyChanged("IsUndoAvailable");
            }

            if (e.PropertyName.Equals("CanSaveValues"))
            {
                SignalPropertyChanged("CanSaveValues");
            }

            if (e.PropertyName.Equals("IsUndoAvailable"))
            {
                SignalPropertyChanged("IsUndoAvailable");
            }

            if (e.PropertyName.Equals("ToolOpen"))
            {
                SignalPropertyChanged("ToolOpen");
                SignalPropertyChanged("CanDesign");
            }
        }

        /// <summary>
        /// Opening and closing both change ToolOpen and the CanDesign value computed from it.
        /// </summary>
        private void ToolDocumentClosed()
        {
            SignalPropertyChanged("ToolOpen");
            SignalPropertyChanged("CanDesign");
        }

        private void ToolDocumentOpened(Object obj)
        {
            SignalPropertyChanged("ToolOpen");
            SignalPropertyChanged("CanDesign");
        }

        private void CurrentPageChanged(Page page)
        {
            // Clearing first detaches the handlers from the previous page's history while the
            // field still refers to it; reassigning earlier would leave the old history updating
            // these collections.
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

            // Filling at once shows the new page's existing entries without waiting for its next
            // change event.
            UndoHistoryChanged();
            RedoHistoryChanged();
        }

        private void UndoHistoryChanged()
        {
            // Rebuilt in full on each change, in the order UndoHistory enumerates its entries.
            UndoChangeHistory.Clear();
            foreach (var entry in _currentChangeHistory.UndoHistory)
            {
                UndoChangeHistory.Add(entry);
            }
        }

        private void RedoHistoryChanged()
        {
            RedoChangeHistory.Clear();
            foreach (var entry in _currentChangeHistory.RedoHistory)
            {
                RedoChangeHistory.Add(entry);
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

        private void SignalPropertyChanged(String property)
        {
            // With no subscribers nothing is raised; otherwise handlers run synchronously with
            // this view model as sender.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
