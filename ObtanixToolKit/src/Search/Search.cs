/*
 * Searches pages and generic settings trees for text, and hands the matches to a search UI grouped
 * by the object they belong to. SearchPages and SearchGenericSettings each register their own
 * callbacks with an ISearchUI in their constructors. The UI later calls the registered StartSearch
 * with the typed text, which is regex-escaped so it matches literally and case-insensitively.
 * Matches are collected as lists of SearchResultItem keyed by an INavigationAdaptor, either a
 * PageAdaptor or a TreeNodeAdaptor, which supplies the object to navigate to and a display name.
 * When a result is picked, the adaptor's NavigationObject comes back through the navigate
 * callback, which selects the page or the tree node.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// PageAdaptor used for all search objects that belongs to a page.
    /// </summary>
    public sealed class PageAdaptor : INavigationAdaptor
    {
        private Page _page;

        public PageAdaptor(Page page)
        {
            _page = page;
        }

        #region INavigationAdaptor Members
        public object NavigationObject
        {
            get { return _page; }
        }

        public string ObjectName
        {
            // The display name is whatever the page's ToString returns.
            get { return _page.ToString(); }
        }
        #endregion
    }

    /// <summary>
    /// TreeNodeAdaptor used for all search objects that belongs to a tree node.
    /// </summary>
    public sealed class TreeNodeAdaptor : INavigationAdaptor
    {
        private TreeNode _treeNode;

        public TreeNodeAdaptor(TreeNode treeNode)
        {
            _treeNode = treeNode;
        }

        #region INavigationAdaptor Members
        public object NavigationObject
        {
            get { return _treeNode; }
        }

        public string ObjectName
        {
            get
            {
                // Collects names from this node up to the root, so the list runs from the node
                // first to the root last.
                List<string> nameList = new List<string>();
                nameList.Add(_treeNode.Name);
                TreeNode parent = _treeNode.Parent;
                while (parent != null)
                {
                    nameList.Add(parent.Name);
                    parent = parent.Parent;
                }
                // A node with no parent is shown by its own name alone.
                if (nameList.Count == 1)
                    return _treeNode.Name;
                else
                {
                    System.Text.StringBuilder temp = new System.Text.StringBuilder();
                    // Starting at Count - 2 skips the last entry, which is the root's name, and
                    // walks back to the node itself, adding a dot after each name. For example,
                    // root R, parent P and node N give the list [N, P, R] and the text "P.N.".
                    for (int i = nameList.Count - 2; i >= 0; i--)
                        temp.Append(nameList[i] + ".");
                    string result = temp.ToString();
                    // Drops the dot added after the last name, so "P.N." becomes "P.N".
                    return result.Substring(0, result.Length - 1);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Class responsible for search pages
    /// </summary>
    public sealed class SearchPages
    {
        #region Fields
        private readonly ISearchUI _searchUI;
        private readonly ISearchableParameterDocument _parameterDocument;
        /// <summary>
        /// Not readonly because SetPagesService can replace it after construction.
        /// </summary>
        private PagesViewModel _pagesViewModel;
        #endregion

        #region Constructors
        public SearchPages(PagesViewModel pagesViewModel, ISearchUI searchUI, ISearchableParameterDocument parameterDocument)
        {
            _pagesViewModel = pagesViewModel;
            _searchUI = searchUI;
            // A null document is replaced so that page searches always receive a document object.
            _parameterDocument = parameterDocument ?? new NullParameterDocument();

            // Registers the three handlers with the UI, which calls them back when the user
            // navigates, when a search starts, or when the pages view model is replaced.
            _searchUI.Navigate(NavigateToPage);
            _searchUI.StartSearch(StartSearch);
            _searchUI.PagesViewModelService(SetPagesService);
        }
        #endregion

        #region Event Handlers
        private void NavigateToPage(object targetNavigation)
        {
            // Only Page targets are handled; any other object, and null, is ignored.
            var page = targetNavigation as Page;
            if (page != null)
            {
                _pagesViewModel.CurrentPage = page;
            }
        }

        /// <summary>
        /// Called through the UI when the pages view model is swapped, so later searches and
        /// navigation use the new one.
        /// </summary>
        private void SetPagesService(PagesViewModel pagesViewModel)
        {
            _pagesViewModel = pagesViewModel;
        }

        private void StartSearch(string pattern)
        {
            // A fresh dictionary for each search, so nothing from a previous search is kept.
            Dictionary<INavigationAdaptor, List<SearchResultItem>> resultList = new Dictionary<INavigationAdaptor, List<SearchResultItem>>();
            // Escaping makes regex metacharacters in the user's text match literally: for example,
            // "a.b" matches only "a.b" and not "axb".
            pattern = Regex.Escape(pattern);

            // With no pages view model, the UI still receives an empty result set, which replaces
            // any earlier results.
            if (_pagesViewModel != null)
            {
                using (var enu = _pagesViewModel.GetPageEnumerator())
                {
                    while (enu.MoveNext())
                    {
                        Page page = enu.Current;
                        if (page != null)
                        {
                            List<SearchResultItem> result = page.SearchText(pattern, RegexOptions.IgnoreCase, _parameterDocument);
                            // Pages with no hits get no entry, so every key handed to the UI has
                            // at least one item.
                            if (result.Count > 0)
                                resultList.Add(new PageAdaptor(page), result);
                        }
                    }
                }
            }

            _searchUI.SetSearchResults(resultList);
        }
        #endregion
    }

    /// <summary>
    /// Class responsible for search generic tree views (Parameter, Message etc)  
    /// </summary>
    public sealed class SearchGenericSettings
    {
        #region Fields
        private readonly ISearchUI _searchUI;
        private readonly GenericSettingsTree _genericSettingsTree;
        private readonly ISearchableParameterDocument _parameterDocument;
        /// <summary>
        /// One dictionary is reused across searches: it is cleared at the start of each one, and
        /// this same instance is handed to the UI.
        /// </summary>
        private Dictionary<INavigationAdaptor, List<SearchResultItem>> _resultList = new Dictionary<INavigationAdaptor, List<SearchResultItem>>();
        #endregion

        #region Constructors

        public SearchGenericSettings(GenericSettingsTree tree, ISearchUI searchUI, ISearchableParameterDocument parameterDocument)
        {
            _genericSettingsTree = tree;
            _searchUI = searchUI;
            _parameterDocument = parameterDocument;

            _searchUI.Navigate(NavigateToNode);
            _searchUI.StartSearch(StartSearch);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Navigation here means selecting the tree node; objects that are not settings nodes are
        /// ignored.
        /// </summary>
        private void NavigateToNode(object targetNavigation)
        {
            GenericSettingsTreeNode settingsNode = targetNavigation as GenericSettingsTreeNode;
                        
            if (settingsNode != null)
                settingsNode.IsSelected = true;
        }

        private void StartSearch(string searchExpression)
        {
            searchExpression = Regex.Escape(searchExpression);
            // Clearing before the scan matters because CheckText uses Add, which would throw for a
            // node that still had an entry from the previous search.
            _resultList.Clear();
            ScanTree(searchExpression);
            _searchUI.SetSearchResults(_resultList);
        }
        #endregion

        #region private helper methods
        /// <summary>
        /// Walks the tree depth first: each top-level node is checked, then its children are
        /// checked through the recursive overload below.
        /// </summary>
        private void ScanTree(string searchExpression)
        {
            foreach (GenericSettingsTreeNode node in _genericSettingsTree.Nodes)
            {
                CheckText(searchExpression, node, node.ParameterDescriptors);
                if (node.Nodes.Count > 0)
                    ScanTree(searchExpression, node);
            }
        }

        private void ScanTree(string searchExpression, GenericSettingsTreeNode parentNode)
        {
            foreach (GenericSettingsTreeNode node in parentNode.Nodes)
            {
                CheckText(searchExpression, node, node.ParameterDescriptors);
                if (node.Nodes.Count > 0)
                    ScanTree(searchExpression, node);
            }
        }

        /// <summary>
        /// Builds one result list per node from two sources: parameter display names that match the
        /// expression, and values that the parameter document reports for each parameter.
        /// </summary>
        private void CheckText(string searchExpression, GenericSettingsTreeNode node, IList<IParameterDescriptor> paramDesciptorList)
        {
            // Nodes without parameter descriptors add no entry.
            if ((paramDesciptorList.Count == 0) || (node == null))
                return;

            List<SearchResultItem> results = new List<SearchResultItem>();
            foreach (IParameterDescriptor paramDesc in paramDesciptorList)
            {
                SearchResultItem result = CheckText(searchExpression, paramDesc.Name.DisplayName);
                if (result != null)
                    results.Add(result);

                // Value hits come from the parameter document, and each string it returns becomes
                // an item.
                foreach (string value in _parameterDocument.SearchValue(searchExpression, RegexOptions.IgnoreCase, paramDesc.Name))
                {
                    results.Add(new SearchResultItem(false, value));
                }
            }
            // Only nodes that have hits are added, each keyed by a new adaptor for that node.
            if (results.Count > 0)
                _resultList.Add(new TreeNodeAdaptor(node), results);
        }

        /// <summary>
        /// Returns null when the text does not match, so the caller can skip it.
        /// </summary>
        private SearchResultItem CheckText(string searchExpression, string text)
        {
            SearchResultItem retval = null;

            if (Regex.IsMatch(text, searchExpression, RegexOptions.IgnoreCase))
            {
                retval = new SearchResultItem(false, text);
            }

            return retval;
        }
        #endregion
    }

    /// <summary>
    /// Search result item. Can be used by PageAdaptor and TreeNodeAdaptor.
    /// </summary>
    public sealed class SearchResultItem
    {
        /// <summary>
        /// The only mutable state; SearchViewModel turns a true value into the note "May not be
        /// visible.".
        /// </summary>
        bool _mayNotBeVisible;
        string _fullText;

        public SearchResultItem(bool mayNotBeVisible, string fullText)
        {
            _mayNotBeVisible = mayNotBeVisible;
            _fullText = fullText;
        }

        public bool MayNotBeVisible
        {
            get { return _mayNotBeVisible; }
            set { _mayNotBeVisible = value; }
        }

        public string FullText
        {
            get { return _fullText; }
        }
    }
}
