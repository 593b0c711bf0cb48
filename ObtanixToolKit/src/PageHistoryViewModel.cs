/*
 * Tracks page navigation history and turns it into bindable Back, Forward and all-history menu
 * items. Pages view model events feed the history: each new current page is added, and changed
 * availability filters it. Changing the page collection can clear it. A deleted page is removed
 * from it. After each change, RefreshPages rebuilds the three item collections, the button texts
 * and the Can* flags, then raises PropertyChanged for them. Menu items call NavigationRequested,
 * and the Back and Forward buttons call the *NavigationRequested methods. Each of these moves the
 * history, sets the pages view model's current page, then refreshes. Dispose undoes every
 * subscription the constructor made.
 */
using Obtanix.Localize;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.PageHistory;
using System.Windows.Input;
using System.Globalization;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Maintains the page navigation history. This also is responsible for creating the
    /// list of menu items that will allow navigating back in history, forward in history, or the 
    /// complete history.
    /// </summary>
    public class PageHistoryViewModel : INotifyPropertyChanged
    {
        #region Constants

        // Default text that indicates where Forward/Back buttons will navigate
        private const string DefaultBackwardText = "Back";
        private const string DefaultForwardText = "Forward";

        /// <summary>
        /// The maximum number of back/forward menu items displayed
        /// </summary>
        private const int MaxHistoryMenuItems = 10;

        #endregion

        /* ReSharper disable UnusedMember.Global */
        /* These members are bound to a WPF control */
        public string BackwardText { get; private set; }
        public string ForwardText { get; private set; }
        public ObservableCollection<IButtonMenuItemSource> BackwardMenuItems { get; private set; }
        public ObservableCollection<IButtonMenuItemSource> ForwardMenuItems { get; private set; }
        public ObservableCollection<IButtonMenuItemSource> AllHistoryItems { get; private set; }
        /// <summary>
        /// Both flags count the menu items rather than the history itself, so they change only when
        /// RefreshPages rebuilds the menus and raises their notifications.
        /// </summary>
        public bool CanNavigateBackwards { get { return BackwardMenuItems.Count > 0; } }
        public bool CanNavigateForwards { get { return ForwardMenuItems.Count > 0; } }

        /// <summary>
        /// Indicates whether the list of all pages in history should be displayed
        /// </summary>
        public bool AllHistoryShowing
        {
            get { return _allHistoryShowing; }
            // CanSelectFromAllHistory depends on this flag, so a notification is raised for it
            // too.
            set 
            { 
                _allHistoryShowing = value;
                SignalPropertyChanged("AllHistoryShowing");
                SignalPropertyChanged("CanSelectFromAllHistory");
            }
        }

        /// <summary>
        /// Closes the view containing the list of all pages in history
        /// </summary>
        public void CloseAllHistory()
        {
            // With no subscriber, nothing happens.
            if (HideAllHistoryRequested != null)
            {
                HideAllHistoryRequested();
            }
        }

        /// <summary>
        /// Indicates whether navigating to an item in all history is possible. This will return
        /// true if the all history view is not already open, and there are items in history.
        /// </summary>
        public bool CanSelectFromAllHistory { get { return AllHistoryItems.Count > 0 && !AllHistoryShowing; } }

        #region Methods to respond to view triggers
        /// <summary>
        /// Moves history one step back with ReverseOne, casts the returned item to PageHistoryItem
        /// and makes its page current. It then rebuilds the menus and button text.
        /// </summary>
        public void BackwardNavigationRequested()
        {
            // Riffle the history backwards to find the current history item
            _pagesViewModel.CurrentPage = ((PageHistoryItem)_history.ReverseOne()).Page;
            RefreshPages();
        }
        /// <summary>
        /// Mirror of BackwardNavigationRequested, using AdvanceOne to move one step forward.
        /// </summary>
        public void ForwardNavigationRequested()
        {
            // Advance the history to find the current history item
            _pagesViewModel.CurrentPage = ((PageHistoryItem)_history.AdvanceOne()).Page;
            RefreshPages();
        }
        #endregion

        /* ReSharper restore UnusedMember.Global */

        #region Constructor / Dispose

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="pagesViewModel">View model containing the list of all pages owned by the current project.</param>
        /// <param name="serviceProvider">The service provider for Tool Kit</param>
        public PageHistoryViewModel(IServiceProvider serviceProvider,PagesViewModel pagesViewModel)
        {
            _serviceProvider = serviceProvider;
            _pagesViewModel = pagesViewModel;

            // A culture change rebuilds the menus and button text through RefreshPages.
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;

            // Create the history menu items
            BackwardMenuItems = new ObservableCollection<IButtonMenuItemSource>();
            ForwardMenuItems = new ObservableCollection<IButtonMenuItemSource>();
            AllHistoryItems = new ObservableCollection<IButtonMenuItemSource>();

            // The service is looked up from the provider on each access. If none is registered,
            // HistoryNavigationAllowed is signalled once here, because no later notification will
            // come for it.
            if (ApplicationStateService != null)
            {
                ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
            }
            else
            {
                SignalPropertyChanged("HistoryNavigationAllowed");
            }
            
            // _pages stays null until the first PagesChanged event, and until then RefreshPages
            // builds no Back or Forward items.
            _pagesViewModel.PagesChanged += PagesChanged;
            _pagesViewModel.CurrentPageChanged += CurrentPageChanged;
            _pagesViewModel.PageAvailabilityChanged += PageAvailabilityChanged;
        }

        /// <summary>
        /// Unsubscribes everything the constructor and PagesChanged subscribed to, then drops the
        /// history. After this, RefreshPages and NavigationRequested skip their history-dependent
        /// work.
        /// </summary>
        public void Dispose()
        {
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;

            if (ApplicationStateService != null)
            {
                ApplicationStateService.PropertyChanged -= ApplicationStateServicePropertyChanged;
            }

            StopListeningToPageCollectionEvents();
            _pages = null;

            _pagesViewModel.PagesChanged -= PagesChanged;
            _pagesViewModel.CurrentPageChanged -= CurrentPageChanged;
            _pagesViewModel.PageAvailabilityChanged -= PageAvailabilityChanged;

            _history = null;
        }
        #endregion

        /// <summary>
        /// One menu entry for one history item. It is its own ICommand, so binding Command runs the
        /// navigation callback with that item. CanExecute always returns true, and
        /// CanExecuteChanged is never raised.
        /// </summary>
        private class NavigationMenuItemSource : IButtonMenuItemSource, ICommand
        {
            /// <summary>
            /// The header is read from the page each time, so after a rename a refresh shows the
            /// new name.
            /// </summary>
            public string Header { get { return _pageHistoryItem.Page.DisplayName; } }
            public override string ToString() { return Header; }

            public ICommand Command { get { return this; } }

            private readonly PageHistoryItem _pageHistoryItem;
            private readonly Action<PageHistoryItem> _navigationRequested;

            public NavigationMenuItemSource(PageHistoryItem pageHistoryItem,Action<PageHistoryItem> navigationRequested)
            {
                _pageHistoryItem = pageHistoryItem;
                _navigationRequested = navigationRequested;
            }

            #region ICommand Implementation
            public bool CanExecute(object parameter)
            {
                return true;
            }
            public event EventHandler CanExecuteChanged;            
            public void Execute(object parameter)
            {
                _navigationRequested(_pageHistoryItem);
            }
            #endregion
        }

        #region member variables
        private readonly PagesViewModel _pagesViewModel;
        private IPageCollection _pages;
        private Page _currentPage;
        /// <summary>
        /// Created inline, so the history exists before any event arrives.
        /// </summary>
        private History _history = new History();
        private IServiceProvider _serviceProvider;
        private bool _allHistoryShowing;
        #endregion

        public event Action HideAllHistoryRequested;


        #region page actions
        /// <summary>
        /// Detaches from the old collection before attaching to the new one, so handlers are
        /// neither doubled nor left on the old collection. If the contents changed, the history is
        /// cleared and _currentPage reset, so the next current page is recorded even if it is the
        /// same instance. The menus are not rebuilt here.
        /// </summary>
        private void PagesChanged(IPageCollection pageCollection, bool pageCollectionContentsChanged)
        {
            StopListeningToPageCollectionEvents();

            _pages = pageCollection;

            if (_pages != null)
            {
                _pages.PageDeleted += PageDeleted;
                _pages.PageNameChanged += PageNameChanged;
            }

            if (pageCollectionContentsChanged)
            {
                _history.Clear();
                _currentPage = null;
            }
        }

        private void StopListeningToPageCollectionEvents()
        {
            // Remove events
            if (_pages != null)
            {
                _pages.PageDeleted -= PageDeleted;
                _pages.PageNameChanged -= PageNameChanged;
            }
        }

        private void PageAvailabilityChanged()
        {
            // Keeps only history items whose page Guid the pages view model reports as available,
            // then rebuilds the menus from the filtered history.
            _history.CreateFilteredHistories(historyItem => _pagesViewModel.IsPageAvailable(((PageHistoryItem) historyItem).Page.Guid));
            RefreshPages();
        }

        /// <summary>
        /// A null page is ignored. A page that is the same instance as the last one recorded is
        /// also ignored, so a repeated notification adds no duplicate entry. The check uses
        /// reference identity, not Equals.
        /// </summary>
        private void CurrentPageChanged(Page page)
        {
            if (page != null)
            {
                if (!ReferenceEquals(page, _currentPage))
                {
                    _history.Add(new PageHistoryItem(page));
                    _currentPage = page;
                    RefreshPages();
                }
            }
        }


        private void RefreshPages()
        {
            // Populate the history back and forward menu items
            BackwardMenuItems.Clear();
            ForwardMenuItems.Clear();
            // Back and Forward items need both a history and a page collection.
            if (_history != null && _pages != null)
            {
                PageHistoryItem historyItem = null;
                // At most MaxHistoryMenuItems entries are shown. For example, 15 backward entries
                // give items for indices 0 to 9.
                for (int i = 0; i < _history.BackwardHistory.Length && i < MaxHistoryMenuItems; i++)
                {
                    historyItem = (PageHistoryItem)_history.BackwardHistory[i];
                    BackwardMenuItems.Add(new NavigationMenuItemSource(historyItem, NavigationRequested));
                }

                for (int i = 0; i < _history.ForwardHistory.Length && i < MaxHistoryMenuItems; i++)
                {
                    historyItem = (PageHistoryItem)_history.ForwardHistory[i];
                    ForwardMenuItems.Add(new NavigationMenuItemSource(historyItem, NavigationRequested));
                }
            }

            // Populate the all-history menu items
            AllHistoryItems.Clear();
            // The all-history list needs only the history and has no cap.
            if (_history != null)
            {
                foreach (PageHistoryItem historyItem in _history.EntireHistory)
                {
                    AllHistoryItems.Add(new NavigationMenuItemSource(historyItem, NavigationRequested));
                }
            }

            // If, in staying up-to-date with changes in the project, we removed all items
            // from history, close the all history menu
            if (AllHistoryItems.Count == 0)
            {
                // This fires HideAllHistoryRequested whenever the rebuilt list is empty, even if
                // it was not open.
                CloseAllHistory();
            }

            // Update the back and forward button text to indicate where routing will navigate
            BackwardText = BackwardMenuItems.Count > 0 ? "Back to " + ((NavigationMenuItemSource)BackwardMenuItems[0]).Header : DefaultBackwardText;
            ForwardText = ForwardMenuItems.Count > 0 ? "Forward to " + ((NavigationMenuItemSource)ForwardMenuItems[0]).Header : DefaultForwardText;

            // Notifications are raised for every derived value, whether or not it changed.
            SignalPropertyChanged("BackwardText");
            SignalPropertyChanged("ForwardText");
            SignalPropertyChanged("CanNavigateBackwards");
            SignalPropertyChanged("CanNavigateForwards");
            SignalPropertyChanged("CanSelectFromAllHistory");
        }

        /// <summary>
        /// Navigates only if the history accepts the item's Guid, that is, if
        /// NavigateToRecentHistoryItem returns non-null. Otherwise the current page and the menus
        /// stay unchanged.
        /// </summary>
        private void NavigationRequested(PageHistoryItem pageHistoryItem)
        {
            // Navigate to page
            if (_history != null && _history.NavigateToRecentHistoryItem(pageHistoryItem.Guid) != null)
            {
                _pagesViewModel.CurrentPage = pageHistoryItem.Page;
                RefreshPages();
            }
        }
        #endregion

        private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            RefreshPages();
        }

        #region interface implementation: INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void SignalPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// This clears all history currently maintained for page selection
        /// </summary>
        public void ResetHistory()
        {
            // The menus are not rebuilt here, so they show the old entries until the next refresh.
            _history.Reset();
        }

        private IToolDocumentProvider ToolDocumentProvider
        {
            // Resolved from the service provider on every access.
            get { return (IToolDocumentProvider) _serviceProvider.GetService(typeof (IToolDocumentProvider)); }
        }

        #region page collection events

        /// <summary>
        /// Looks up the history item by Guid, makes its page current and rebuilds the menus.
        /// </summary>
        private void _pageHistorySelectionForm_SelectedPageChanged(Guid historyGuid)
        {
            Page page = ((PageHistoryItem)_history.GetHistoryItem(historyGuid)).Page;
            _pagesViewModel.CurrentPage = page;
            RefreshPages();
        }

        private void PageDeleted(IPageCollection pages, Page page)
        {
            // Removes every entry whose page Equals the deleted page, then rebuilds the menus so
            // the page no longer appears.
            foreach (PageHistoryItem historyItem in _history.EntireHistory)
            {
                if (historyItem.Page.Equals(page))
                {
                    _history.Remove(historyItem);
                }
            }

            RefreshPages();
        }

        private void PageNameChanged(IPageCollection pages, Page page)
        {
            // Refresh page names from history
            RefreshPages();
        }
        #endregion

        #region application state

        public bool HistoryNavigationAllowed
        {
            get
            {
                // True only when a tool document exists and it has a current online view. Both are
                // read through the provider at the moment of the check.
                return ToolDocumentProvider.ToolDocument != null && ToolDocumentProvider.ToolDocument.CurrentOnlineView != null;
            }
        }

        private IApplicationStateService ApplicationStateService
        {
            get { return (IApplicationStateService) _serviceProvider.GetService(typeof (IApplicationStateService)); }
        }

        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ViewSelected changes affect HistoryNavigationAllowed, so all other property
            // changes are ignored.
            if (e.PropertyName.Equals("ViewSelected"))
            {
                SignalPropertyChanged("HistoryNavigationAllowed");
            }
        }

        #endregion
    }
}
