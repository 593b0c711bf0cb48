using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Solves issues where a string is not a unique value in a back history list.
    /// </summary>
    class PageHistoryItem : IHistoryItem
    {
        #region Private Members

        /// <summary>
        /// Represents the html page that the history item is pointing too.
        /// </summary>
        private readonly Page _page;

        /// <summary>
        /// Represents a unique identifier to distinguish different history items.
        /// </summary>
        private readonly Guid _histroyGuid = Guid.NewGuid();

        #endregion

        #region Public Events

        /// <summary>
        /// Triggers if the name of the page changes so that the page side display updates.
        /// </summary>
        public event Action<IHistoryItem> NameChanged;
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Creates a HistoryItem object.
        /// </summary>
        /// <param name="page">Represents the html page that the history item is pointing too.</param>
        internal PageHistoryItem(Page page)
        {
            _page = page;
            // The item subscribes to the page for its whole lifetime and never unsubscribes, so
            // the page keeps the item reachable.
            _page.NameChanged += new Action<Page>(_page_NameChanged);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Relays the name change to Hyperlink control.
        /// </summary>
        void _page_NameChanged(Page page)
        {
            // Only a name change for the page this item points to is relayed, matched by the
            // page's Guid.
            if (NameChanged != null && _page.Guid == page.Guid)
            {
                NameChanged(this);
            }
        }




        #endregion

        #region Internal Properties


        /// <summary>
        /// Represents the html page that the history item is pointing too.
        /// </summary>
        internal Page Page
        {
            get
            {
                return _page;
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Represents a unique identifier to distinguish different history items.
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _histroyGuid;
            }
        }
        #endregion

        #region Methods


        public override bool Equals(object obj)
        {
            if (obj != null && obj is IHistoryItem)
            {
                // Equality is decided by the history Guid alone, and any IHistoryItem with the
                // same Guid compares equal.
                return ((IHistoryItem)obj).Guid.Equals(_histroyGuid);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash code is based on the instance, not on the Guid compared in Equals, so two
            // distinct objects that are equal can hash differently in hashed collections.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return _page.Name.ToString();
        }
        #endregion

    }
}
