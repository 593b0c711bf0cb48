namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel.Design;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Obtanix.Utility;
    using Obtanix.ToolKit.Tool.Controls;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.DataAccess.Serialization;

    [Serializable]
    public class PageCollection : IPageCollection, IDisposable, IServiceProvider, IEnumerable<Page>, IEnumerable, ISerializable
    {
        // only used for deserialization
        private ArrayList _deserializedPages;

        private Node _containerNode;

        /// <summary>
        /// Existing child pages get the name handler now. Children added later get it through
        /// ChildAdded, which is how pages added by AddPage and InsertPageAt report renames.
        /// </summary>
        public PageCollection(Node containerNode)
        {
            _containerNode = containerNode;
            RegisterPageNameChangedEventHandler();
            _containerNode.ChildAdded += ChildAdded;
        }
        public PageCollection(Node containerNode, Page initialPage)
            : this(containerNode)
        {
            this.AddPage(initialPage);
        }
        /// <summary>
        /// Shares the same container node rather than copying pages, so both collections see and
        /// change the same pages.
        /// </summary>
        public PageCollection(PageCollection pageCollection) : this(pageCollection.ContainerNode) { }

        public PageCollection(SerializationInfo info, StreamingContext context)
        {
            // Documents older than version 29 stored their pages in a "_pages" list. Newer ones
            // keep pages as children of the container node, so nothing is read here and
            // GetObjectData writes nothing.
            if ((context.Context as DocumentSerializationContext).Version < 29)
            {
                _deserializedPages = info.Get<ArrayList>("_pages");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) { }

        /// <summary>
        /// Moves pages from an older document under the container node, in their stored order.
        /// Clearing the list afterwards makes a second call add nothing.
        /// </summary>
        public void FixupOnDeserializationFinished(Node containerNode)
        {
            _containerNode = containerNode;
            if (_deserializedPages != null)
            {
                foreach (Page page in _deserializedPages)
                {
                    _containerNode.AddChild(page);
                    page.FixupOnDeserializationFinished();
                }
                _deserializedPages = null;
            }
            _containerNode.ChildAdded -= ChildAdded;
            _containerNode.ChildAdded += ChildAdded;
        }

        /// <summary>
        /// Only pages already under the container node are hooked here. Pages added later are
        /// hooked through ChildAdded.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            RegisterPageNameChangedEventHandler();
        }

        #region IDisposable Members
        /// <summary>
        /// Unhooks every page and the container node, and drops all listeners, so no events are
        /// raised after disposal.
        /// </summary>
        public void Dispose()
        {
            foreach (Page page in this)
            {
                page.NameChanged -= Page_NameChanged;
            }
            ClearDelegates();
        }
        private void ClearDelegates()
        {
            PageAdded = null;
            PageDeleted = null;
            PageNameChanged = null;
            PageMoved = null;
            _containerNode.ChildAdded -= ChildAdded;
        }
        #endregion

        #region IPageCollection Members
        /// <summary>
        /// Number of pages.
        /// </summary>
        public int PageCount
        {
            // Counted by walking the children on every call. Only Page children are counted.
            get
            {
                using (NodeEnumerator<Page> enumerator = GetEnumerator())
                {
                    int pageCount = 0;
                    while (enumerator.MoveNext()) pageCount++;
                    return pageCount;
                }
            }
        }

        /// <summary>
        /// Deletes all pages.
        /// </summary>
        public void Clear()
        {
            // Deleting a page changes the children the enumerator walks. Reset starts again from
            // the first page each time, and the loop ends when MoveNext finds no page left.
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DeletePage(enumerator.Current);
                    enumerator.Reset();
                }
            }
        }

        public event Action<IPageCollection, Page> PageAdded;
        public event Action<IPageCollection, Page> PageDeleted;
        public event Action<IPageCollection, Page> PageNameChanged;
        public event Action<IPageCollection, Page> PageMoved;

        public Node ContainerNode { get { return _containerNode; } }

        private void RegisterPageNameChangedEventHandler()
        {
            foreach (Page page in this)
            {
                page.NameChanged += Page_NameChanged;
            }
        }

        /// <summary>
        /// Index of the page inside the collection (zero based).
        /// </summary>
        /// <param name="page">Page instance</param>
        /// <returns>Index of the page inside the collection (zero based).</returns>
        public int GetIndexOf(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                int pageIndex = 0;
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current == page)
                    {
                        return pageIndex;
                    }
                    else
                    {
                        pageIndex++;
                    }
                }
                // The page is not in this collection.
                return -1;
            }
        }

        /// <summary>
        /// Inserts a new page before the passed page.
        /// </summary>
        /// <param name="page">Page used to insert new page</param>
        public void InsertNewPageBefore(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                enumerator.SetCurrent(page);
                InsertNewPageAt(enumerator.CurrentIndex);
            }
        }

        /// <summary>
        /// Inserts a new page after the passed page.
        /// </summary>
        /// <param name="page">Page used to insert new page</param>
        public void InsertNewPageAfter(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                enumerator.SetCurrent(page);
                // Places the new page directly behind the given one. For a page at index 2, the
                // new page goes to index 3.
                InsertNewPageAt(enumerator.CurrentIndex + 1);
            }
        }

        /// <summary>
        /// Return true, if all pages are empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                using (NodeEnumerator<Page> enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // A collection with no pages also counts as empty.
                        if (!enumerator.Current.IsEmpty)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Insert new page at passed index.
        /// </summary>
        /// <param name="index">Index for insert (zero based)</param>
        /// <returns>New page</returns>
        public Page InsertNewPageAt(int index)
        {
            Page newPage = CreateNewPage();
            InsertPageAt(index, newPage);
            return newPage;
        }
        /// <summary>
        /// Insert page at passed index.
        /// </summary>
        /// <param name="index">Index for insert (zero based)</param>
        /// <param name="page">Page to insert</param>
        public void InsertPageAt(int index, Page page)
        {
            _containerNode.InsertChild(page, index);
            if (PageAdded != null)
            {
                PageAdded(this, page);
            }
        }
        public Page AddPage()
        {
            Page newPage = CreateNewPage();
            this.AddPage(newPage);
            return newPage;
        }
        public void AddPage(Page page)
        {
            _containerNode.AddChild(page);
            if (PageAdded != null)
            {
                PageAdded(this, page);
            }
        }

        /// <summary>
        /// Delete the passed page.
        /// </summary>
        /// <param name="page">Page to delete</param>
        public void DeletePage(Page page)
        {
            // A null page is ignored and raises no event.
            if (page == null) return;
            // Unhooked before removal so that a later rename of the removed page is not reported
            // by this collection.
            page.NameChanged -= Page_NameChanged;
            _containerNode.RemoveChild(page);
            if (PageDeleted != null)
            {
                PageDeleted(this, page);
            }
        }

        /// <summary>
        /// Replace page with new page.
        /// </summary>
        /// <param name="page">Page to replace</param>
        /// <param name="newPage">New page</param>
        public void ReplacePage(Page page, Page newPage)
        {
            // The new page takes the old page's index, which moves the old page one place back.
            // PageAdded fires while both pages are present, and PageDeleted follows for the old
            // page.
            _containerNode.InsertChild(newPage, _containerNode.Children.IndexOf(page));
            if (PageAdded != null)
            {
                PageAdded(this, newPage);
            }
            DeletePage(page);
        }
        /// <summary>
        /// Moves a page to a new location
        /// </summary>
        /// <param name="page">Page to move</param>
        /// <param name="destinationIndex">Current index of the page will be swapped with this index</param>
        public void MovePage(Page page, int destinationIndex)
        {
            _containerNode.MoveChild(page, destinationIndex);

            if (PageMoved != null)
            {
                PageMoved(this, page);
            }
        }
        /// <summary>
        /// Returns true, if the passed page is inside the collection.
        /// </summary>
        /// <param name="page">Page to check</param>
        /// <returns>True, if the passed page is inside the collection</returns>
        public bool Contains(Page page)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current == page)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true, if the a pages with the passed Guid is inside the collection.
        /// </summary>
        /// <param name="pageGuid">pageGuid to check</param>
        /// <returns>True, if a page with the passed guid is inside the collection</returns>
        public bool IsPageAvailable(Guid pageGuid)
        {
            // Looks the page up by Guid, so it is a linear search each time.
            return GetPage(pageGuid) == null ? false : true;
        }

        /// <summary>
        /// Returns true, if all the pages with the passed pageGuids are inside the collection.
        /// </summary>
        /// <param name="pageGuid">pageGuids to check</param>
        /// <returns>True, if all the pages with the passed guids are inside the collection</returns>
        public bool AllPagesAvailable(Guid[] pageGuids)
        {
            // An empty array returns true.
            foreach (Guid pageGuid in pageGuids)
            {
                if (GetPage(pageGuid) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the lowest "PageN" name, with N starting at 1, that no page uses as its default
        /// text. With "Page1" and "Page3" present, the result is "Page2". With "Page1" and "Page2",
        /// it is "Page3".
        /// </summary>
        private Page CreateNewPage()
        {
            int pageNameExtension = 1;
            string pageName;
            do
            {
                pageName = @"Page" + pageNameExtension;
                pageNameExtension++;
            } while (IsUsed(pageName));
            return new Page(pageName);
        }
        private bool IsUsed(string pageName)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Only the default text of the name is compared, so a page renamed in another
                    // language does not block the name.
                    if (pageName.Equals(enumerator.Current.Name.DefaultText))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private IServiceProvider _serviceProvider;
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; }
        }
        private void Page_NameChanged(Page page)
        {
            if (PageNameChanged != null)
            {
                PageNameChanged(this, page);
            }
        }
        #endregion

        #region IServiceProvider Members
        public object GetService(Type serviceType)
        {
            // Without a provider, every service lookup returns null.
            if (_serviceProvider == null)
            {
                return null;
            }
            return _serviceProvider.GetService(serviceType);
        }
        #endregion

        public NodeEnumerator<Page> GetEnumerator()
        {
            // A fresh enumerator over the container node's Page children each time. Callers
            // dispose it through using.
            return new NodeEnumerator<Page>(_containerNode, null);
        }

        public IEnumerable<Guid> Guids
        {
            get
            {
                using (NodeEnumerator<Page> enumerator = GetEnumerator())
                {
                    // Returns a snapshot list, so later changes to the pages do not alter it.
                    List<Guid> guids = new List<Guid>();
                    while (enumerator.MoveNext())
                    {
                        guids.Add(enumerator.Current.Guid);
                    }
                    return guids;
                }
            }
        }

        public Page GetPage(Guid guid)
        {
            using (NodeEnumerator<Page> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (guid.Equals(enumerator.Current.Guid))
                    {
                        return enumerator.Current;
                    }
                }
                return null;
            }
        }

        public override string ToString()
        {
            return string.Empty;
        }

        #region IEnumerable<Page> Members

        IEnumerator<Page> IEnumerable<Page>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Non-page children of the container node are ignored.
        /// </summary>
        private void ChildAdded(Node node)
        {
            if (node is Page)
            {
                ((Page)node).NameChanged += Page_NameChanged;
            }
        }
    }
}
