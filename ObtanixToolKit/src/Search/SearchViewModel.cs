/*
 * Backs the search window and also acts as the ISearchUI that search providers register with. A
 * provider hands over callbacks for searching, navigating and swapping the pages view model. The
 * window's Search command forwards the typed text to the search callback. The provider answers
 * through SetSearchResults, which publishes the flattened results and their count for binding.
 * NavigateToSearchResult sends the selected result's navigation object back to the navigate
 * callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The viewmodel for the UI
    /// </summary>
    internal class SearchViewModel : INotifyPropertyChanged, ISearchUI
    {
        /// <summary>
        /// Provider callbacks, which stay null until Navigate, StartSearch and
        /// PagesViewModelService are called; Search and NavigateToSearchResult need them registered
        /// first.
        /// </summary>
        private Action<object> _navigateToPage;
        private Action<string> _startSearch;
        private Action<PagesViewModel> _setPagesViewModel;

        /// <summary>
        /// Holds the last searched text so that UpdatePagesViewModel can run the same search again.
        /// </summary>
        private string _searchText;
        private bool _allowParameterValueSearch;
        private ObservableCollection<SearchResult> _searchResults;
        private SearchResult _selectedSearchResult;
        private int _searchResultCount;

        #region Constructors
        public SearchViewModel(bool allowParameterValueSearch)
        {
            AllowParameterValueSearch = allowParameterValueSearch;
        }

        #endregion

        #region Properties
        public bool AllowParameterValueSearch
        {
            get { return _allowParameterValueSearch; }
            set
            {
                _allowParameterValueSearch = value;
                SignalPropertyChanged(() => AllowParameterValueSearch);
            }
        }

        public ObservableCollection<SearchResult> SearchResults
        {
            get { return _searchResults; }
            set
            {
                _searchResults = value;
                SignalPropertyChanged(() => SearchResults);
            }
        }

        public SearchResult SelectedSearchResult
        {
            get { return _selectedSearchResult; }
            set
            {
                _selectedSearchResult = value;
                SignalPropertyChanged(() => SelectedSearchResult);
            }
        }

        public int SearchResultCount
        {
            get { return _searchResultCount; }
            set
            {
                _searchResultCount = value;
                SignalPropertyChanged(() => SearchResultCount);
            }
        }
        #endregion

        #region Search Commands Implementation
        /// <summary>
        /// Blank or whitespace-only text cannot be searched; the argument is cast to string.
        /// </summary>
        public bool CanSearch(object searchText)
        {
            return (!string.IsNullOrWhiteSpace((string)searchText));
        }

        public void Search(object searchText)
        {
            _searchText = (string)searchText;
            _startSearch(_searchText);
        }

        public bool CanNavigateToSearchResult()
        {
            return true;
        }

        /// <summary>
        /// Needs a selected result; its navigation object is passed unchanged to the provider's
        /// navigate callback.
        /// </summary>
        public void NavigateToSearchResult()
        {
            _navigateToPage(SelectedSearchResult.NavigationObject);
        }
        #endregion

        #region ISearchUI Implementation
        /// <summary>
        /// After the pages view model is replaced, the last search runs again against the new pages
        /// so the results shown match them. Nothing happens if no provider registered the setter,
        /// and there is no rerun if nothing has been searched yet.
        /// </summary>
        public void UpdatePagesViewModel(PagesViewModel pagesViewModel)
        {
            if (_setPagesViewModel != null)
            {
                _setPagesViewModel(pagesViewModel);
                if (!string.IsNullOrWhiteSpace(_searchText))
                {
                    if (_startSearch != null)
                        _startSearch(_searchText);
                }
            }
        }

        public void Navigate(Action<object> navigate)
        {
            _navigateToPage = navigate;
        }

        public void StartSearch(Action<string> startSearch)
        {
            _startSearch = startSearch;
        }

        public void PagesViewModelService(Action<PagesViewModel> setPagesViewModel)
        {
            _setPagesViewModel = setPagesViewModel;
        }

        /// <summary>
        /// Flattens the grouped results into one row per item, and each row keeps its adaptor for
        /// the page name and for navigation. For example, two pages with 3 and 1 matches give 4
        /// rows and a count of 4.
        /// </summary>
        public void SetSearchResults(IDictionary<INavigationAdaptor, List<SearchResultItem>> results)
        {
            var currResults = new ObservableCollection<SearchResult>();
            if (results.Count > 0)
            {
                var enu = results.GetEnumerator();
                while (enu.MoveNext())
                {
                    foreach (var r in enu.Current.Value)
                    {
                        currResults.Add(new SearchResult(enu.Current.Key, r));
                    }
                }
            }
            // A new collection is assigned instead of refilling the old one, so the setter raises
            // the change notification for bindings.
            SearchResults = currResults;
            SearchResultCount = SearchResults.Count;
        }
        #endregion

        #region PropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion

        #region SearchResult class
        /// <summary>
        /// One display row: Page shows the adaptor's ObjectName, MatchingText shows the matched
        /// text, and Notes warns when the item may not be visible.
        /// </summary>
        public class SearchResult
        {
            private readonly SearchResultItem _searchResultItem;
            private readonly INavigationAdaptor _navigationAdaptor;

            public SearchResult(INavigationAdaptor navigationAdaptor, SearchResultItem searchResultItem)
            {
                _navigationAdaptor = navigationAdaptor;
                _searchResultItem = searchResultItem;
            }

            public object NavigationObject
            {
                get { return _navigationAdaptor.NavigationObject; }
            }

            public string Page
            {
                get { return _navigationAdaptor.ObjectName; }
            }

            public string MatchingText
            {
                get { return _searchResultItem.FullText; }
            }

            public string Notes
            {
                get { return _searchResultItem.MayNotBeVisible ? "May not be visible." : string.Empty; }
            }

        }
        #endregion
    }
}
