/*
 * Opens non-modal search windows and closes any still open when the owner window given to the
 * constructor closes. Each builder wires a SearchView to a new SearchViewModel and a search object
 * tied to either a pages view model or a generic settings tree. It then shows the window and
 * records it in the list, and each window removes itself from the list when it closes.
 */
namespace Obtanix.ToolKit
{
    using System.Collections.Generic;
    using System.Windows;

    using Obtanix.DataAccess;
    using Obtanix.ToolKit.Design.ParameterTree;
    using Obtanix.ToolKit.Search;

    public class SearchViewFactory
    {
        /// <summary>
        /// Windows currently open. SearchViewClosed keeps the list current by removing each window
        /// as it closes.
        /// </summary>
        private List<SearchView> _openSearchViews = new List<SearchView>();

        public SearchViewFactory(Window searchViewOwner)
        {
            searchViewOwner.Closed += SearchViewOwnerClosed;
        }

        public void BuildPageBasedSearchView(PagesViewModel pagesViewModel, ISearchableParameterDocument searchableParameterDocument, bool allowParameterValueSearch)
        {
            var searchView = new SearchView();
            searchView.Closed += SearchViewClosed;
            var searchViewModel = new SearchViewModel(allowParameterValueSearch);
            var searchPages = new SearchPages(pagesViewModel, searchViewModel, searchableParameterDocument);

            searchView.DataContext = searchViewModel;

            searchView.Show();

            _openSearchViews.Add(searchView);
        }

        public void BuildGenericSettingsEditorBasedSearchView(GenericSettingsTree genericSettingsTree, ISearchableParameterDocument searchableParameterDocument)
        {
            var searchView = new SearchView();
            searchView.Closed += SearchViewClosed;
            var searchViewModel = new SearchViewModel(true);
            new SearchGenericSettings(genericSettingsTree, searchViewModel, searchableParameterDocument);

            searchView.DataContext = searchViewModel;

            searchView.Show();

            _openSearchViews.Add(searchView);
        }

        private void SearchViewOwnerClosed(object sender, System.EventArgs e)
        {
            // Always closes element 0 and relies on SearchViewClosed, raised by Close, to remove
            // it, so the count falls by one on each pass.
            while (_openSearchViews.Count > 0)
            {
                if (_openSearchViews[0] != null)
                {
                    _openSearchViews[0].Close();
                }
            }
        }

        private void SearchViewClosed(object sender, System.EventArgs e)
        {
            var searchView = (SearchView)sender;
            _openSearchViews.Remove(searchView);
        }
    }
}
