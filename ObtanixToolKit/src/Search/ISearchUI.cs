using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Connects search logic to the search window through callbacks.
    /// </summary>
    public interface ISearchUI
    {
        /// <summary>
        /// Action to be performed when navigation occurs.
        /// Navigation occurs when Preview action is performed.
        /// </summary>
        /// <param name="nav"></param>
        void Navigate(Action<object> nav);

        /// <summary>
        /// Action occurs when Search button is clicked.
        /// </summary>
        /// <param name="search">Searchs tool specific data with regex search pattern.</param>
        void StartSearch(Action<string> search);

        /// <summary>
        /// Populates the results UI.
        /// </summary>
        /// <param name="results">Dictionary that contains all results, sorted by navigation adaptor.</param>
        void SetSearchResults(IDictionary<INavigationAdaptor, List<SearchResultItem>> results);
        
        /// <summary>
        /// Used to clear the pages in the UI, typically with a new tool.
        /// </summary>
        /// <param name="setPagesViewModel">Action to clear the pages.</param>
        void PagesViewModelService(Action<PagesViewModel> setPagesViewModel);
    }
}
