/*
 * Presents a filtered view of a PageCollection that leaves out pages the visibility controllers
 * have hidden. Enumeration, GetPage, GetIndexOf and IsPageAvailable see only visible pages, while
 * inserting, deleting and moving pass straight to the full collection. Each controller reports
 * changes through the PageVisibilityChanged callback installed in the constructor, which records
 * the new state and raises PageAdded or PageDeleted.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class VisiblePageCollection : IPageCollection, IEnumerable<Page>
    {
        public event Action<IPageCollection, Page> PageAdded;
        public event Action<IPageCollection, Page> PageDeleted;
        public event Action<IPageCollection, Page> PageMoved;
        public event Action<IPageCollection, Page> PageNameChanged;

        private readonly IEnumerable<IPageVisibilityController> _pageVisibilityControllers;

        /// <summary>
        /// Visibility is recorded only for pages present at construction. A page added later has no
        /// entry and counts as visible until a controller says otherwise.
        /// </summary>
        private readonly Dictionary<Page, Boolean> _pageVisibilityDictionary = new Dictionary<Page, Boolean>();

        /// <summary>
        /// Every page present now starts as visible. Each controller's callback is then replaced by
        /// this collection's handler, so a controller reports only to the last collection built
        /// over it.
        /// </summary>
        public VisiblePageCollection(PageCollection pageCollection, IEnumerable<IPageVisibilityController> pageVisibilityControllers)
        {
            FullPageCollection = pageCollection;
            _pageVisibilityControllers = pageVisibilityControllers;
            foreach (Page page in pageCollection)
                _pageVisibilityDictionary.Add(page, true);

            foreach (IPageVisibilityController pageVisibilityController in pageVisibilityControllers)
                pageVisibilityController.PageVisibilityChanged = PageVisibilityChanged;
        }

        /// <summary>
        /// Disposes every controller and drops all subscribers of the four events.
        /// </summary>
        public void Dispose()
        {
            foreach (IPageVisibilityController controller in _pageVisibilityControllers)
                controller.Dispose();
            ClearDelegates();
        }

        private void ClearDelegates()
        {
            PageAdded = null;
            PageDeleted = null;
            PageNameChanged = null;
            PageMoved = null;
        }

        public PageCollection FullPageCollection { get; private set; }

        public Int32 PageCount
        {
            get { return FullPageCollection.PageCount; }
        }

        private Boolean IsVisible(Page page)
        {
            Boolean visible;
            // A missing entry counts as visible; only a stored false hides a page.
            return !_pageVisibilityDictionary.TryGetValue(page, out visible) || visible;
        }

        public NodeEnumerator<Page> GetEnumerator()
        {
            // The enumerator walks the full collection's container node and is given IsVisible as
            // the test for which pages to yield.
            return new NodeEnumerator<Page>(FullPageCollection.ContainerNode,
                page => IsVisible(page));
        }

        public void InsertNewPageBefore(Page page)
        {
            FullPageCollection.InsertNewPageBefore(page);
        }

        public void InsertNewPageAfter(Page page)
        {
            FullPageCollection.InsertNewPageAfter(page);
        }

        public void DeletePage(Page page)
        {
            FullPageCollection.DeletePage(page);
        }

        public Page GetPage(Guid pageGuid)
        {
            Page page = FullPageCollection.GetPage(pageGuid);
            // A hidden page is reported as absent, so IsPageAvailable is false for it too.
            return page != null && IsVisible(page) ? page : null;
        }

        public void MovePage(Page page, Int32 destinationIndex)
        {
            FullPageCollection.MovePage(page, destinationIndex);
        }

        /// <summary>
        /// Counts only visible pages: with pages A, hidden B and C, page C is at index 1. Returns
        /// -1 for a hidden or unknown page.
        /// </summary>
        public Int32 GetIndexOf(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                Int32 i = 0;
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current == page)
                        return i;
                    i++;
                }
            }
            return -1;
        }

        public Boolean IsPageAvailable(Guid pageGuid)
        {
            return GetPage(pageGuid) != null;
        }

        System.Collections.Generic.IEnumerator<Page> System.Collections.Generic.IEnumerable<Page>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void PageVisibilityChanged(Guid pageGuid, Boolean isVisible)
        {
            Page page = FullPageCollection.GetPage(pageGuid);
            Boolean pageWasVisible = Contains(page);
            // An unknown guid, or a report that matches the current state, changes nothing and
            // raises no event.
            if (page == null || (pageWasVisible && isVisible) || (!pageWasVisible && !isVisible))
                return;

            // The indexer adds an entry for a page created after construction, so from then on
            // that page is tracked like the others.
            _pageVisibilityDictionary[page] = isVisible;

            if (isVisible)
                PageAdded?.Invoke(this, page);
            else
                PageDeleted?.Invoke(this, page);
        }
        
        /// <summary>
        /// Linear scan over the visible pages only.
        /// </summary>
        private bool Contains(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current == page)
                        return true;
                }
                return false;
            }
        }
    }
}
