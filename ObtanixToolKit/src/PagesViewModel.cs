/*
 * Keeps the page list of the open tool document in step with the selected view, and drives page
 * navigation, insertion, deletion, moving, sharing, renaming and localization. SetPageCollection
 * is the central step: it swaps the active page collection, rewires its PageAdded, PageDeleted and
 * PageMoved events, tells PagesChanged subscribers, then rebuilds the cursor (PageEnumerator) and
 * the PageViewModel rows and picks a current page. Commands change Pages, and the collection's
 * events then update the rows and the cursor. Network and device events create or drop a parameter
 * polling group and register parameter documents with ParameterDocumentUserRegistry, which the
 * page visibility controllers are built from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Two constructors set up different wiring: the first follows the network and tool document
    /// open or close events and starts with no page collection, and the second takes the already
    /// open tool document and a view and builds the page collection at once.
    /// </summary>
    public class PagesViewModel : INotifyPropertyChanged, IDisposable
    {
        const string PageImageKey = "Page";
        const string SharedPageImageKey = "SharedPage";

        IUserInteraction _userInteraction;
        /// <summary>
        /// Lower bound on the page count that the delete commands enforce; the uint argument is
        /// cast to int when stored.
        /// </summary>
        int _minimumAllowedPages;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Page> CurrentPageChanged;

        /// <summary>
        /// One shared image pair is handed to every PageViewModel row, and each row picks one of
        /// the two from Page.IsShared when its image is read.
        /// </summary>
        public BitmapImage _sharedImage = null;
        public BitmapImage _pageImage = null;

        /// <summary>
        /// Created lazily by ParameterDocumentAvailable and dropped on a network change or when the
        /// registry runs out of documents; GetPollingGroup hands out
        /// NullParameterPollingGroup.Singleton while this is null.
        /// </summary>
        IParameterPollingGroup _pollingGroup;
        INetwork _network;
        INetworkProvider _networkProvider;
        /// <summary>
        /// Built only when no view is selected and the home page is not hidden; it holds just the
        /// tool home page and is cleared when SetPageCollection replaces it.
        /// </summary>
        PageCollection _homePageOnlyPageCollection;

        /// <summary>
        /// Backing delegates for the custom PagesChanged and PageAvailabilityChanged accessors
        /// below.
        /// </summary>
        event Action _pageAvailabilityChanged;
        event Action<IPageCollection, bool> _pagesChanged;

        /// <summary>
        /// Initialize must run first because it sets ServiceProvider, and the INetworkProvider and
        /// IToolDocumentProvider lookups go through it. ToolDocument stays null here until
        /// ToolDocumentOpened fires.
        /// </summary>
        public PagesViewModel(IServiceProvider serviceProvider, IUserInteraction userInteraction, uint minimumAllowedPages)
        {
            Initialize(serviceProvider, userInteraction, minimumAllowedPages);

            _networkProvider = (INetworkProvider)ServiceProvider.GetService(typeof(INetworkProvider));
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry(_networkProvider);
            _networkProvider.NetworkChanged += NetworkChanged;
            ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;

        }

        /// <summary>
        /// The registry is built without a network provider and no network or tool document
        /// open/close events are hooked, so _network stays null. ToolDocumentProvider.ToolDocument
        /// must already be set, since SharingUpdated is subscribed on it directly;
        /// CurrentViewChanged then builds the first page collection.
        /// </summary>
        public PagesViewModel(BaseView view, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isDesigning, uint minimumAllowedPages)
        {
            Initialize(serviceProvider, userInteraction, minimumAllowedPages);

            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();

            Designing = isDesigning;
            ToolDocument = ToolDocumentProvider.ToolDocument;
            ToolDocument.SharingUpdated += SharingUpdated;
            CurrentViewChanged(view);
        }

        public void Dispose()
        {
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged -= LocalizationAddInChanged;
            if (_networkProvider != null) _networkProvider.NetworkChanged -= NetworkChanged;
            // Passing null detaches DeviceCreated and every device handler from the current
            // network and disposes the polling group.
            if (_network != null) NetworkChanged(null);
            ToolDocumentProvider.ToolDocumentOpened -= ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed -= ToolDocumentClosed;
            if (ToolDocument != null) ToolDocument.SharingUpdated -= SharingUpdated;

            if (Pages != null)
            {
                Pages.PageAdded -= PageAdded;
                Pages.PageDeleted -= PageDeleted;
                Pages.PageMoved -= PageMoved;
            }

            // A VisiblePageCollection is created by this class in CreateVisiblePageCollection, so
            // it is disposed here; a plain PageCollection is only detached.
            if (Pages != null && Pages is VisiblePageCollection)
            {
                ((VisiblePageCollection)Pages).Dispose();
            }

            Pages = null;

            if (PageEnumerator != null)
            {
                PageEnumerator.Dispose();
            }
        }

        /// <summary>
        /// Shared by both constructors; the images and the localization subscriptions are set up
        /// once per instance, and Dispose removes the localization handlers again.
        /// </summary>
        private void Initialize(IServiceProvider serviceProvider, IUserInteraction userInteraction, uint minimumAllowedPages)
        {
            ServiceProvider = serviceProvider;
            _userInteraction = userInteraction;
            _minimumAllowedPages = (int)minimumAllowedPages;

            PageViewModels = new ObservableCollection<PageViewModel>();

            // BitmapImage needs UriSource set between BeginInit and EndInit; both images load from
            // pack URIs inside the ToolKit assembly.
            _sharedImage = new BitmapImage();
            _sharedImage.BeginInit();
            _sharedImage.UriSource = new Uri("pack://application:,,,/ToolKit;component/Images/Sharing.png", UriKind.Absolute);
            _sharedImage.EndInit();

            _pageImage = new BitmapImage();
            _pageImage.BeginInit();
            _pageImage.UriSource = new Uri("pack://application:,,,/ToolKit;component/Images/Page.png", UriKind.Absolute);
            _pageImage.EndInit();

            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
        }

        /// <summary>
        /// A handler already in the invocation list is not added twice. A new subscriber is called
        /// at once with the current Pages and true, so it catches up without waiting for the next
        /// collection change.
        /// </summary>
        public event Action<IPageCollection, bool> PagesChanged
        {
            add
            {
                if (_pagesChanged != null && Array.IndexOf(_pagesChanged.GetInvocationList(), value) >= 0) return;

                _pagesChanged += value;
                if (Pages != null) value(Pages, true);
            }
            remove { _pagesChanged -= value; }
        }

        /// <summary>
        /// Same duplicate check as PagesChanged; the new handler is invoked immediately, even while
        /// Pages is still null.
        /// </summary>
        public event Action PageAvailabilityChanged
        {
            add
            {
                if (_pageAvailabilityChanged != null && Array.IndexOf(_pageAvailabilityChanged.GetInvocationList(), value) >= 0) return;

                _pageAvailabilityChanged += value;
                value.Invoke();
            }
            remove { _pageAvailabilityChanged -= value; }
        }

        public virtual bool Designing { get; private set; }

        public ObservableCollection<PageViewModel> PageViewModels { get; private set; }

        /// <summary>
        /// Evaluated lazily in PageViewModels order, so each Count(), First() or ElementAt()
        /// re-reads IsSelected. Code that changes rows while using it takes a ToArray snapshot
        /// first.
        /// </summary>
        public IEnumerable<PageViewModel> SelectedPageItems
        {
            get { return PageViewModels.Where(viewModel => viewModel.IsSelected); }
        }

        public PageViewModel CurrentPageItem
        {
            get
            {
                if (CurrentPage == null)
                {
                    return null;
                }
                else
                {
                    // Rows are matched with Page.Equals rather than by reference.
                    return PageViewModels.FirstOrDefault(item => item.Page.Equals(CurrentPage));
                }
            }
            // A null value is ignored. Setting CurrentPage re-enters this setter through the
            // CurrentPage setter; the second pass sees CurrentPage already equal to value.Page,
            // skips the assignment and only selects the row, which stops the recursion.
            set
            {
                if (value == null)
                {
                    return;
                }

                ClearSelectedPageItems();

                if (CurrentPage != value.Page)
                {
                    CurrentPage = value.Page;
                }

                PageViewModels.FirstOrDefault(item => item.Page.Equals(CurrentPage)).IsSelected = true;
            }
        }

        public Page CurrentPage
        {
            get
            {
                // Null as long as no cursor exists, the cursor has no current page, or the row
                // list is missing.
                if ((PageEnumerator == null) || (PageEnumerator.Current == null) || (PageViewModels == null))
                {
                    return null;
                }
                else
                {
                    return PageEnumerator.Current;
                }
            }
            set
            {
                // The cursor is repositioned by a reset and a forward walk until it meets the same
                // page reference, so the cost grows with the page count.
                PageEnumerator.Reset();

                while (PageEnumerator.MoveNext())
                {
                    if (PageEnumerator.Current == value)
                    {
                        break;
                    }
                }

                CurrentPageItem = PageViewModels.FirstOrDefault(item => item.Page.Equals(CurrentPage));

                SignalPageChanged();
                // Makes WPF re-query CanExecute, so the Can* methods of this class are evaluated
                // again for the new current page.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool PageNavigationAvailable
        {
            get
            {
                // Navigation is offered only with two or more pages.
                return Pages.PageCount > 1;
            }
        }

        public bool PageLocalizationAvailable { get { return LocalizationProvider.AddInAssigned; } }

        /// <summary>
        /// Inline renaming is allowed only in design mode with no localization add-in; with an
        /// add-in, LocalizePage edits the name instead.
        /// </summary>
        public bool RenamePageAvailable { get { return (PageViewModels != null) && Designing && !PageLocalizationAvailable; } }

        /// <summary>
        /// Reads the provider's document on each access instead of the cached ToolDocument.
        /// </summary>
        public bool ViewSelected { get { return ToolDocumentProvider.ToolDocument != null && ToolDocumentProvider.ToolDocument.CurrentOnlineView != null; } }

        protected ToolDocument ToolDocument { get; private set; }

        protected ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; private set; }

        protected IPageCollection Pages { get; private set; }

        protected IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Cursor that defines the current page; it is replaced and the old one disposed whenever
        /// the page collection changes.
        /// </summary>
        protected NodeEnumerator<Page> PageEnumerator { get; private set; }

        /// <summary>
        /// Returns a separate enumerator, so walking it does not move the current page.
        /// </summary>
        public IEnumerator<Page> GetPageEnumerator()
        {
            return Pages.GetEnumerator();
        }

        public void GotoPreviousPage()
        {
            // The cursor is moved first and then assigned back through CurrentPage, whose setter
            // walks to the same page again but also syncs row selection and raises the change
            // notifications.
            PageEnumerator.MovePrevious();
            CurrentPage = PageEnumerator.Current;
        }

        public bool CanGotoPreviousPage()
        {
            // Peeks without moving the cursor.
            return (PageEnumerator != null) && (PageEnumerator.PeekPrevious() != null);
        }

        public void GotoNextPage()
        {
            PageEnumerator.MoveNext();
            CurrentPage = PageEnumerator.Current;
        }

        public bool CanGotoNextPage()
        {
            return (PageEnumerator != null) && (PageEnumerator.PeekNext() != null);
        }

        public void InsertPageBefore()
        {
            // The new page lands directly before the current one, so MovePrevious puts the cursor
            // on it; its row is added by the PageAdded handler.
            Pages.InsertNewPageBefore(PageEnumerator.Current);
            PageEnumerator.MovePrevious();

            CurrentPage = PageEnumerator.Current;
        }

        public bool CanInsertPageBefore()
        {
            // No page may be inserted ahead of the tool home page.
            return PageEnumerator != null && !(PageEnumerator.Current is ToolHomePage);
        }

        public virtual void InsertPageAfter()
        {
            // InsertNewPageAfter inserts and advances the cursor onto the new page without
            // assigning CurrentPage; this wrapper then makes the new page current.
            InsertNewPageAfter();
            
            CurrentPage = PageEnumerator.Current;
        }

        protected void InsertNewPageAfter()
        {
            Pages.InsertNewPageAfter(PageEnumerator.Current);
            PageEnumerator.MoveNext();
        }

        public bool CanInsertPageAfter()
        {
            return PageEnumerator != null;
        }

        public void CreateNewPage()
        {
            // Walks the cursor to the last selected row's page so the new page goes right after
            // the selection. With no selected row the loop never breaks.
            PageEnumerator.Reset();
            while (PageEnumerator.MoveNext())
            {
                if (SelectedPageItems.Count() > 0 && PageEnumerator.Current == SelectedPageItems.Last().Page)
                {
                    break;
                }
            }

            InsertPageAfter();
        }

        public void DeleteSelectedPages()
        {
            DeletePages(SelectedPageItems);
        }

        public void DeleteCurrentPage()
        {
            DeletePage(CurrentPage);
        }

        private void DeletePage(Page deletedPage)
        {
            // Declining the prompt leaves the collection untouched; row removal and cursor fix-up
            // happen in PageDeleted.
            if (!_userInteraction.WarnUserYesNo(null, String.Format("Page \"{0}\" and all of its components will be permanently deleted. Are you sure you want to do this?", deletedPage.DisplayName)))
            {
                return;
            }

            Pages.DeletePage(deletedPage);
        }

        private void DeletePages(IEnumerable<PageViewModel> deletedPagesItems)
        {
            if (!_userInteraction.WarnUserYesNo(null, "All selected pages and all of theirs components will be permanently deleted. Are you sure you want to do this?"))
            {
                return;
            }

            // Snapshot needed: each DeletePage raises PageDeleted, which removes rows from
            // PageViewModels, and SelectedPageItems is a live query over that collection.
            foreach (var pageItem in deletedPagesItems.ToArray())
            {
                Pages.DeletePage(pageItem.Page);
            }
        }

        public bool CanDeleteSelectedPages()
        {
            // Refused when deletion would drop below the minimum or touch the home page. Example
            // with minimum 2 and 5 pages: 3 selected leaves 5 - 3 = 2, allowed; 4 selected leaves
            // 1 < 2, refused.
            if (Pages == null || PageEnumerator == null ||
                Pages.PageCount <= _minimumAllowedPages ||
                SelectedPageItems.Count() == 0 ||
                ((Pages.PageCount - SelectedPageItems.Count()) < _minimumAllowedPages) ||
                SelectedPageItems.Count(viewModel => viewModel.Page is ToolHomePage) > 0)
                return false;

            return true;
        }

        public bool CanDeleteCurrentPage()
        {
            // Same minimum rule as for selected pages, applied to the single current page.
            return Pages != null && PageEnumerator != null &&
                Pages.PageCount > _minimumAllowedPages && PageEnumerator.Current != null &&
                !(PageEnumerator.Current is ToolHomePage);
        }

        public bool CanEditSelectedPage()
        {
            return SelectedPageItems.Count() == 1;
        }

        public virtual void EditSelectedPage()
        {
            // The CurrentPage setter raises the page-change notifications again after this first
            // signal.
            SignalPageChanged();
            CurrentPage = SelectedPageItems.First().Page;
        }

        public void ShareSelectedPage()
        {
            // Opens a modal sharing dialog for the first selected page; a SharingUpdated event
            // from the document rebuilds the page collection through SharingUpdated.
            var viewModel = new SharingSelectionViewModel(new SharingSelectionView(), ToolDocument, SelectedPageItems.First().Page, _userInteraction);
            viewModel.ShowDialog();
        }

        public bool CanShareSelectedPage()
        {
            if (ToolDocument == null || SelectedPageItems.Count() != 1) return false;

            return (SelectedPageItems.First().Page != ToolDocument.ToolHomePage);
        }

        private void SharingUpdated()
        {
            // Reapplies the current view's pages so rows and visibility follow the new sharing
            // state; SetPageCollection keeps the current page if it is still present.
            if (CurrentView != null) SetPageCollection(CurrentView.Pages);
        }

        public void LocalizePage()
        {
            // The dialog is seeded with the page's current localized name, and the name is
            // replaced only when the user approves.
            var viewModel = new EditLocalizedNameViewModel(new EditLocalizedNameView(), _userInteraction, "Page Name", SelectedPageItems.First().Page.Name);
            if (viewModel.ShowDialog().Approved) SelectedPageItems.First().Page.Name = viewModel.LocalizedName;
        }

        public bool CanLocalizePage()
        {
            return Pages != null && Designing && SelectedPageItems.Count() == 1 && PageLocalizationAvailable;
        }

        public void MovePagesUp()
        {
            // Rows are snapshotted before moving so selection can be restored from the same
            // objects afterwards.
            var selectedItems = SelectedPageItems.ToArray();
            var selectedPageIndexes = selectedItems.Select(item => PageViewModels.IndexOf(item)).ToList();

            // Ascending order moves the topmost page first, so each later index is still valid
            // when its turn comes (see MovePages).
            selectedPageIndexes.Sort();

            MovePages(-1, selectedPageIndexes);

            foreach (var selectedViewModel in PageViewModels)
            {
                selectedViewModel.IsSelected = selectedItems.Contains(selectedViewModel);
            }
        }

        /// <summary>
        /// The i-th selected row (in row order) can move when its index minus i minus
        /// _firstPageIndexAllowed is positive, meaning a gap lies above it. Example with the home
        /// page at 0 (first allowed 1): rows 1 and 2 give 0 and 0, no move; rows 1 and 3 give 0 and
        /// 1, move allowed.
        /// </summary>
        public bool CanMovePagesUp()
        {
            if ((SelectedPageItems == null) || (SelectedPageItems.Count() == 0))
            {
                return false;
            }

            var selectedIndexes = GetSelectedItemsIndexes();

            for (int i = 0; i < SelectedPageItems.Count(); i++)
            {
                var viewModel = SelectedPageItems.ElementAt(i);

                if (PageViewModels.IndexOf(viewModel) - i - _firstPageIndexAllowed > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public void MovePagesDown()
        {
            var selectedItems = SelectedPageItems.ToArray();
            var selectedPageIndexes = selectedItems.Select(item => PageViewModels.IndexOf(item)).ToList();

            selectedPageIndexes.Sort();
            // Descending order moves the bottom page first, keeping the remaining indexes valid.
            selectedPageIndexes.Reverse();

            MovePages(1, selectedPageIndexes);

            foreach (var selectedViewModel in PageViewModels)
            {
                selectedViewModel.IsSelected = selectedItems.Contains(selectedViewModel);
            }
        }

        /// <summary>
        /// The indexes are passed as given; MovePages clamps using each entry's position in the
        /// list, so they are expected in order from the edge the pages move toward.
        /// </summary>
        public void MovePagesDrag(object parameter)
        {
            var movedItems = (MovedItemsIndexesAndStep)parameter;
            MovePages(movedItems.Step, movedItems.ItemsIndexes);
        }

        /// <summary>
        /// True when some selected row lies above the packed-at-bottom range, and the home page is
        /// not selected. Example with 5 pages and 2 selected: the limit is 5 - 2 = 3; rows 3 and 4
        /// fail it, rows 2 and 4 pass through row 2.
        /// </summary>
        public bool CanMovePagesDown()
        {
            var canMove = false;

            if ((SelectedPageItems == null) || (ToolDocument == null) || (SelectedPageItems.Count() == 0))
            {
                return false;
            }

            for (int i = 0; i < SelectedPageItems.Count(); i++)
            {
                var viewModel = SelectedPageItems.ElementAt(i);

                if (PageViewModels.IndexOf(viewModel) < Pages.PageCount - SelectedPageItems.Count())
                {
                    canMove = true;
                    break;
                }
            }

            return ((canMove == true) && (SelectedPageItems.Count(viewmodel => viewmodel.Page == ToolDocument.ToolHomePage) == 0));
        }

        public void RenamePage()
        {
            // Only flips the row's RenamingPage flag; the new name is written through
            // PageViewModel.PageName.
            SelectedPageItems.First().RenamingPage = true;
        }

        public bool CanRenamePage()
        {
            return RenamePageAvailable && SelectedPageItems.Count() == 1;
        }

        /// <summary>
        /// Handler for each row's CurrentPageChanged event, raised by
        /// PageViewModel.ChangeCurrentPage.
        /// </summary>
        public virtual void CurrentPageItemChanged(PageViewModel pageItem)
        {
            CurrentPage = pageItem.Page;
        }

        public Page GetPage(Guid pageGuid)
        {
            // Returns null while no page collection is active.
            if (Pages != null)
            {
                return Pages.GetPage(pageGuid);
            }
            else
            {
                return null;
            }
        }

        #region Private helper methods

        public BaseView CurrentView { get; private set; }

        private List<int> GetSelectedItemsIndexes()
        {
            return new List<int>(SelectedPageItems.Select(viewModel => PageViewModels.IndexOf(viewModel)));
        }

        /// <summary>
        /// Hooks a device's parameter document events; DeviceDisposed undoes the same three
        /// subscriptions and is also called for every device of a network being replaced.
        /// </summary>
        private void DeviceCreated(Device device)
        {
            device.Disposed += DeviceDisposed;
            device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
            device.ParameterDocumentAvailable += ParameterDocumentAvailable;
        }

        private void DeviceDisposed(Device device)
        {
            device.Disposed -= DeviceDisposed;
            device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
            device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
        }

        public void ParameterDocumentAvailable(IParameterDocument paramDocument)
        {
            // The polling group is created on the first available document; without a network the
            // null singleton is stored instead.
            if (_pollingGroup == null)
            {
                _pollingGroup = (_network == null) ? NullParameterPollingGroup.Singleton : _network.CreatePollingGroup();
            }

            // The registry was passed to the visibility controllers when the visible page
            // collection was built.
            ParameterDocumentUserRegistry.ParametersAvailable(paramDocument);
        }

        public void ParameterDocumentUnavailable(IParameterDocument paramDocument)
        {
            if (_pollingGroup != null)
            {
                // Checked before this document is handed to ParametersUnavailable. While documents
                // remain the group is only cleared; otherwise it is disposed and nulled so the
                // next available document creates a fresh one.
                if (ParameterDocumentUserRegistry.ContainsParameterDocuments)
                {
                    _pollingGroup.Clear();
                }
                else
                {
                    _pollingGroup.Dispose();
                    _pollingGroup = null;
                }

                // Nothing is unregistered when no polling group exists.
                ParameterDocumentUserRegistry.ParametersUnavailable(paramDocument);
            }
        }

        public bool IsPageAvailable(Guid pageGuid)
        {
            // False while no page collection is active.
            return Pages != null && Pages.GetPage(pageGuid) != null;
        }

        void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            // Rows are rebuilt so display names are read again under the new culture; the rebuilt
            // rows start unselected, hence CurrentPageItem is signalled too.
            CreatePageItems();

            SignalPropertyChanged(() => PageLocalizationAvailable);
            SignalPropertyChanged(() => RenamePageAvailable);
            SignalPropertyChanged(() => CurrentPageItem);
        }

        void LocalizationAddInChanged(bool changed)
        {
            SignalPropertyChanged(() => PageLocalizationAvailable);
            SignalPropertyChanged(() => RenamePageAvailable);
        }

        /// <summary>
        /// Events from a collection that is no longer active are ignored. The cursor is refreshed
        /// first so it knows the new node; the row is inserted at the page's collection index,
        /// starts in rename mode and becomes the only selected row, while making it current is left
        /// to the caller.
        /// </summary>
        private void PageAdded(IPageCollection pages, Page page)
        {
            if (pages != Pages) return;

            PageEnumerator.Refresh();
            var pageViewModel = new PageViewModel(_sharedImage, _pageImage, page, Designing);
            pageViewModel.CurrentPageChanged += CurrentPageItemChanged;
            pageViewModel.RenamingPage = true;
            PageViewModels.Insert(pages.GetIndexOf(page), pageViewModel);
            ClearSelectedPageItems();
            PageViewModels.First(item => item.Page == page).IsSelected = true;
            SignalPageChanged();
            SignalPageAvailabilityChanged();
        }

        /// <summary>
        /// If the deleted page was current, the cursor restarts at the first page of the
        /// collection.
        /// </summary>
        private void PageDeleted(IPageCollection pages, Page page)
        {
            if (pages != Pages) return;

            PageEnumerator.Refresh();
            var pageViewModel = PageViewModels.FirstOrDefault(item => item.Page == page);

            if (pageViewModel != null)
            {
                pageViewModel.CurrentPageChanged -= CurrentPageItemChanged;
                PageViewModels.Remove(pageViewModel);
            }

            if (page == CurrentPage)
            {
                PageEnumerator.Reset();
                PageEnumerator.MoveNext();
                CurrentPage = PageEnumerator.Current;
                SignalPageChanged();
            }
            SignalPageAvailabilityChanged();
        }

        private void PageMoved(IPageCollection pages, Page page)
        {
            if (pages != Pages) return;
            PageEnumerator.Refresh();
            // The row is moved to wherever the collection now places the page, keeping rows in
            // collection order.
            PageViewModels.Move(PageViewModels.IndexOf(PageViewModels.First(item => item.Page == page)), pages.GetIndexOf(page));
            SignalPageChanged();
        }

        protected void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            if (PropertyChanged != null) PropertyChanged.Notify(property);
        }

        /// <summary>
        /// The string overload serves names with no property of that name in this class, such as
        /// ToolOpen.
        /// </summary>
        void SignalPropertyChanged(string property)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Resolved from ServiceProvider on every access rather than cached.
        /// </summary>
        IToolDocumentProvider ToolDocumentProvider { get { return (IToolDocumentProvider)ServiceProvider.GetService(typeof(IToolDocumentProvider)); } }

        /// <summary>
        /// Detaches from the closing document; the page collection itself is not reset here.
        /// </summary>
        protected virtual void ToolDocumentClosed()
        {
            if (ToolDocument != null)
            {
                ToolDocument.SharingUpdated -= SharingUpdated;
                ToolDocument = null;
            }

            SignalPropertyChanged("ToolOpen");
        }

        /// <summary>
        /// The event argument is not used; the document is read from the provider.
        /// </summary>
        protected virtual void ToolDocumentOpened(object obj)
        {
            ToolDocument = ToolDocumentProvider.ToolDocument;
            ToolDocument.SharingUpdated += SharingUpdated;
            SignalPropertyChanged("ToolOpen");
        }

        protected void CurrentViewChanged(BaseView view)
        {
            CurrentView = view;
            if (PageEnumerator != null) PageEnumerator.Dispose();

            PageEnumerator = null;

            // Without a view, a temporary collection holding only the home page is shown unless
            // the document hides it; with no document or a hidden home page the collection becomes
            // null.
            if (view == null && ToolDocument != null && !ToolDocument.HideHomePage)
            {
                _homePageOnlyPageCollection = new PageCollection(
                    new Node(),
                    ToolDocument.ToolHomePage
                );
                SetPageCollection(_homePageOnlyPageCollection);
            }
            else if (view == null)
            {
                SetPageCollection(null);
            }
            else
            {
                SetPageCollection(view.Pages);

                CurrentPage = PageEnumerator.Current;
            }

            SignalPageChanged();
            SignalPropertyChanged(() => ViewSelected);
        }

        protected void SetPageCollection(IPageCollection newPages)
        {
            var previousCurrentPage = CurrentPage;

            if (Pages != null)
            {
                Pages.PageAdded -= PageAdded;
                Pages.PageDeleted -= PageDeleted;
                Pages.PageMoved -= PageMoved;

                // The temporary home-only collection is cleared only when it is being replaced by
                // a different collection.
                if (Pages == _homePageOnlyPageCollection && Pages != newPages)
                {
                    _homePageOnlyPageCollection.Clear();
                    _homePageOnlyPageCollection = null;
                }
                else
                {
                    if (Pages is VisiblePageCollection)
                    {
                        ((VisiblePageCollection)Pages).Dispose();
                    }
                }
            }

            if (PageEnumerator != null)
            {
                PageEnumerator.Dispose();
            }

            // Design mode or no view uses the full PageCollection, unwrapping a visible wrapper;
            // otherwise the pages are wrapped in a VisiblePageCollection filtered by the view's
            // visibility configuration.
            IPageCollection pageCollection = (newPages == null) ? null :
                this.Designing || CurrentView == null ? (IPageCollection)CreatePageCollection(newPages) : CreateVisiblePageCollection(newPages);
            // False when the collection is the same object or one is a visible wrapper around the
            // other. Example: old Pages is PageCollection P and the new one is a
            // VisiblePageCollection whose FullPageCollection is P, so only the filtering changed
            // and the flag is false.
            var pageCollectionHasChanged = (Pages != pageCollection) &&
                (!((Pages is PageCollection) && (pageCollection is VisiblePageCollection) && (((VisiblePageCollection)pageCollection).FullPageCollection == Pages)) &&
                    !((Pages is VisiblePageCollection) && (pageCollection is PageCollection) && (pageCollection == ((VisiblePageCollection)Pages).FullPageCollection)));

            Pages = pageCollection;

            if (Pages != null)
            {
                Pages.PageAdded += PageAdded;
                Pages.PageDeleted += PageDeleted;
                Pages.PageMoved += PageMoved;
            }

            // Subscribers run before the cursor and rows are rebuilt; at this point PageEnumerator
            // still references the enumerator disposed above.
            if (_pagesChanged != null) _pagesChanged(Pages, pageCollectionHasChanged);

            PageEnumerator = Pages != null ? Pages.GetEnumerator() : null;

            CreatePageItems();

            if (PageEnumerator != null)
            {
                // The previous page is matched by Guid in the new collection; if it is gone,
                // SetInitialPage chooses one.
                if ((previousCurrentPage != null) && (Pages.GetPage(previousCurrentPage.Guid) != null))
                {
                    CurrentPage = previousCurrentPage;
                }
                else
                {
                    SetInitialPage();
                }
            }

            SignalPropertyChanged(() => PageViewModels);
            SignalPageAvailabilityChanged();
        }

        /// <summary>
        /// Runs on a fresh cursor. The first page is accepted when there is no document, in design
        /// mode, or for a new tool; otherwise the tool home page is skipped.
        /// </summary>
        private void SetInitialPage()
        {
            while (PageEnumerator.MoveNext())
            {
                //Try to default to the first non-Home Page, if available.  This eliminates a new online view start up with a read/write page.
                if (((ToolDocument == null) || (Designing == true) || ToolDocument.IsNewTool || (PageEnumerator.Current != ToolDocument.ToolHomePage)))
                {
                    break;
                }
            }

            CurrentPage = PageEnumerator.Current;
        }

        private VisiblePageCollection CreateVisiblePageCollection(IPageCollection pages)
        {
            // Always wraps the underlying full PageCollection, so visible wrappers are never
            // nested.
            var fullPageCollection = pages is PageCollection ? (PageCollection)pages : ((VisiblePageCollection)pages).FullPageCollection;

            // The controller gets GetPollingGroup as a delegate, so it reads the current polling
            // group (or the null singleton) at use time. CurrentView is non-null here because
            // SetPageCollection only calls this with a view set.
            return new VisiblePageCollection(
                fullPageCollection, PagesVisibilityControllerFactory.Build(
                CurrentView.PagesVisibilityConfigurations,
                fullPageCollection.Guids,
                ParameterDocumentUserRegistry,
                GetPollingGroup,
                ToolDocument));
        }

        protected virtual PageCollection CreatePageCollection(IPageCollection pages)
        {
            // Overridable; unwraps a visible wrapper back to its full collection.
            return (pages is VisiblePageCollection) ? ((VisiblePageCollection)pages).FullPageCollection : (PageCollection)pages;
        }

        /// <summary>
        /// Index just after the tool home page; MovePages and CanMovePagesUp keep pages from moving
        /// above it. Set each time the rows are rebuilt.
        /// </summary>
        int _firstPageIndexAllowed;

        void CreatePageItems()
        {
            if (Pages == null || PageViewModels == null) return;

            // All rows are replaced, so selection and rename state are lost on every rebuild.
            PageViewModels.Clear();

            foreach (var page in Pages)
            {
                var pageItem = new PageViewModel(_sharedImage, _pageImage, page, Designing);
                PageViewModels.Add(pageItem);
                pageItem.CurrentPageChanged += CurrentPageItemChanged;
            }

            _firstPageIndexAllowed = Pages.GetIndexOf(ToolDocument.ToolHomePage) + 1;
        }

        private void MovePages(int step, List<int> pageIndexes)
        {
            // Clamps each move so pages pack against the allowed edge. Up example with first
            // allowed 1 and indexes [1,3], step -1: i=0 gives 1-0-1=0 < 1, target 1; i=1 gives
            // 3-1-1=1, target 2. Down example with 5 pages and indexes [4,2], step 1: 4+1 >= 4
            // targets 4; 2+1 >= 3 targets 3.
            var lastPossiblePageIndex = Pages.PageCount - 1;
            for (int i = 0; i < pageIndexes.Count; i++)
            {
                // The row is read by index before its move; processing from the moving edge means
                // earlier moves do not shift the indexes still to come.
                var pageItem = PageViewModels[pageIndexes[i]];
                var currentPageIndex = pageIndexes[i];

                if ((step < 0) && (currentPageIndex - i + step < _firstPageIndexAllowed))
                {
                    Pages.MovePage(pageItem.Page, _firstPageIndexAllowed + i);
                }
                else if ((step >= 0) && (currentPageIndex + step >= (lastPossiblePageIndex - i)))
                {
                    Pages.MovePage(pageItem.Page, lastPossiblePageIndex - i);
                }
                else
                {
                    Pages.MovePage(pageItem.Page, currentPageIndex + step);
                }
            }
        }

        /// <summary>
        /// Never returns null.
        /// </summary>
        protected IParameterPollingGroup GetPollingGroup() { return _pollingGroup == null ? NullParameterPollingGroup.Singleton : _pollingGroup; }

        protected void SignalPageChanged()
        {
            SignalPropertyChanged(() => CurrentPage);
            SignalPropertyChanged(() => CurrentPageItem);

            // The event carries the current page, which may be null.
            if (CurrentPageChanged != null) CurrentPageChanged(CurrentPage);
        }

        void ClearSelectedPageItems()
        {
            foreach (var item in PageViewModels)
            {
                item.IsSelected = false;
            }
        }

        private void SignalPageAvailabilityChanged()
        {
            if (_pageAvailabilityChanged != null) _pageAvailabilityChanged();
        }

        void NetworkChanged(INetwork network)
        {
            if (_network != null)
            {
                _network.DeviceCreated -= DeviceCreated;
                // Each device of the old network is detached just as if it had been disposed.
                foreach (Device device in _network.Devices) DeviceDisposed(device);
            }
            _network = network;
            // The polling group belongs to the old network, so it is disposed before the new one
            // is used.
            if (_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }
            if (_network != null) _network.DeviceCreated += DeviceCreated;
        }

        #endregion
        #region Page View Model

        /// <summary>
        /// One row per page, bound to the shared image pair and the owner's Designing flag. It
        /// listens to the page's NameChanged so PageName updates reach the UI, and forwards
        /// row-level current-page requests to the owner.
        /// </summary>
        public class PageViewModel : INotifyPropertyChanged
        {
            BitmapImage _sharedImage;
            BitmapImage _pageImage;
            bool _renamingPage;
            bool _designing;
            bool _isSelected;

            public event PropertyChangedEventHandler PropertyChanged;
            public event Action<PageViewModel> CurrentPageChanged;

            public PageViewModel(BitmapImage sharedImage, BitmapImage pageImage, Page page, bool designing)
            {
                Page = page;
                Designing = designing;
                _sharedImage = sharedImage;
                _pageImage = pageImage;
                Page.NameChanged += PageNameChanged;
            }

            public Page Page { get; private set; }

            public bool Designing
            {
                get { return _designing; }
                private set
                {
                    _designing = value;
                    SignalPropertyChanged(() => Designing);
                }
            }

            public bool RenamingPage
            {
                get { return _renamingPage; }
                set
                {
                    _renamingPage = value;
                    SignalPropertyChanged(() => RenamingPage);
                }
            }

            /// <summary>
            /// Chosen from IsShared at read time; SignalPageImageChanged must be called for
            /// bindings to pick up a sharing change.
            /// </summary>
            public BitmapImage PageImage { get { return Page.IsShared ? _sharedImage : _pageImage; } }

            public string PageName
            {
                get { return Page.DisplayName; }
                // Wraps the typed text in a new LocalizedString, replacing the page's name; the
                // page's NameChanged then makes PageNameChanged raise PageName.
                set { Page.Name = new LocalizedString(value); }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    SignalPropertyChanged(() => IsSelected);
                }
            }

            public override string ToString()
            {
                return PageName;
            }

            public void ChangeCurrentPage()
            {
                // Handled by the owner's CurrentPageItemChanged, which makes this row's page
                // current.
                if (CurrentPageChanged != null) CurrentPageChanged(this);
            }

            public void RenamePageFinished()
            {
                RenamingPage = false;
            }

            public bool CanAlwaysExecute()
            {
                // CanExecute companion that never disables its command.
                return true;
            }

            public void SignalPageImageChanged()
            {
                SignalPropertyChanged(() => PageImage);
            }

            public void ModeChanged(bool designing)
            {
                // Design mode is passed in at construction and changes only through this method.
                Designing = designing;
            }

            void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
            {
                if (PropertyChanged != null) PropertyChanged.Notify(property);
            }

            void PageNameChanged(Page obj)
            {
                SignalPropertyChanged(() => PageName);
            }
        }

        #endregion
    }
}
