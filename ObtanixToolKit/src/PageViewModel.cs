/*
 * Keeps the page currently shown as a view model and manages the polling group that the page's
 * controls read parameter data through. The constructor seeds the container node with the pages
 * view model's current page and subscribes GoToPage to that view model's page changes, so
 * switching pages there clears the polling group and loads the new page here. The polling group is
 * created lazily through the abstract CreatePollingGroup when a parameter document becomes
 * available. It is cleared or disposed when a document goes away, depending on whether the
 * registry still holds documents. Initialize supplies the registry, and Dispose releases the group
 * and the registry and unsubscribes.
 */
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public abstract class PageViewModel : ContainerViewModel, IPageViewModel
    {
        /// <summary>
        /// Raised by LoadPage after ContainerNode has been set, so handlers reading CurrentPage
        /// already see the new page; PageView uses it to retag itself.
        /// </summary>
        public event System.Action<Page> CurrentPageChanged;

        /// <summary>
        /// Null until ParameterDocumentAvailable creates it and null again after every disposal,
        /// which is why each use checks it first.
        /// </summary>
        private IParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Set only through Initialize and disposed by Dispose, so this view model owns the
        /// registry it is given.
        /// </summary>
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;

        protected abstract IParameterPollingGroup CreatePollingGroup();

        public virtual System.IServiceProvider ServiceProvider { get; protected set; }

        public PageViewModel(PagesViewModel pagesViewModel, System.IServiceProvider serviceProvider) : base(pagesViewModel.CurrentPage, serviceProvider)
        {
            PagesViewModel = pagesViewModel;
            PagesViewModel.CurrentPageChanged += GoToPage;
            ServiceProvider = serviceProvider;
            // A delegate rather than the group itself, so each caller gets the group current at
            // call time, including one created or replaced later.
            PollingGroupProvider = GetPollingGroup;
        }

        protected void Initialize(ParameterDocumentUserRegistry parameterDocumentUserRegistry)
        {
            _parameterDocumentUserRegistry = parameterDocumentUserRegistry;
        }

        public override void Dispose()
        {
            // Clear runs before the group is disposed, so its controls are emptied first.
            base.Dispose();
            Clear();
            if(_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }

            if(_parameterDocumentUserRegistry != null)
            {
                _parameterDocumentUserRegistry.Dispose();
                _parameterDocumentUserRegistry = null;
            }

            // Unsubscribing stops the pages view model from keeping this instance reachable and
            // from calling GoToPage on it after disposal.
            if (PagesViewModel != null)
            {
                PagesViewModel.CurrentPageChanged -= GoToPage;
            }
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        public Page CurrentPage
        {
            get { return ContainerNode as Page; }
        }

        public PagesViewModel PagesViewModel { get; private set; }

        /// <summary>
        /// Removes all of the page controls.
        /// </summary>
        public virtual void Clear()
        {
            if (_pollingGroup != null)
            {
                _pollingGroup.Clear();
            }
        }

        /// <summary>
        /// Changes the page being displayed
        /// </summary>
        /// <param name="page">Page to change to.</param>
        public void GoToPage(Page page)
        {
            // Returns early for null and for the page already shown, so selecting the same page
            // again does not clear the polling group.
            if (page == null || ContainerNode == page)
            {
                return;
            }

            Clear();
            LoadPage(page);
        }

        public void Save()
        {
        }

        public void LoadPage(Page page)
        {
            // CurrentPage reads this node back as a Page, so a node that is not a Page makes
            // CurrentPage null.
            ContainerNode = page;

            if (CurrentPageChanged != null)
            {
                CurrentPageChanged(CurrentPage);
            }
        }

        public void ReloadPage()
        {
            // Calls Clear and LoadPage directly, because GoToPage would return early when given
            // the page that is already ContainerNode.
            if (ContainerNode == null)
            {
                return;
            }

            Page currentPage = CurrentPage;
            Clear();
            LoadPage(currentPage);
        }

        public void ParameterDocumentUnavailable(IParameterDocument paramDocument)
        {
            if (_pollingGroup != null)
            {
                //if there are still registered documents, clear  it
                //so controls aren't using the data
                if (ParameterDocumentUserRegistry != null && ParameterDocumentUserRegistry.ContainsParameterDocuments)
                {
                    _pollingGroup.Clear();
                }
                else
                {
                    // With no documents left the group is dropped entirely, and the next
                    // ParameterDocumentAvailable builds a fresh one through CreatePollingGroup.
                    _pollingGroup.Dispose();
                    _pollingGroup = null;
                }
            }
        }

        public void ParameterDocumentAvailable(IParameterDocument paramDocument)
        {
            // A group is created only once, so availability notices for further documents reuse
            // the existing group.
            if (_pollingGroup == null)
            {
                _pollingGroup = CreatePollingGroup();
            }
        }

        public override ParameterDocumentUserRegistry ParameterDocumentUserRegistry
        {
            get { return _parameterDocumentUserRegistry; }
        }

        public override ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        protected void DeletePollingGroup()
        {
            if(_pollingGroup != null)
            {
                _pollingGroup.Dispose();
                _pollingGroup = null;
            }
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            if(_pollingGroup == null)
            {
                // Returning the shared NullParameterPollingGroup instead of null lets
                // PollingGroupProvider callers use the result without a null check.
                return NullParameterPollingGroup.Singleton;
            }

            return _pollingGroup;
        }

        private IParameterDocumentUserRegistryUser GetRegistryUser(FrameworkElement element)
        {
            // Gives back the element's DataContext when it implements
            // IParameterDocumentUserRegistryUser, and null for any other or missing DataContext.
            if (!(element.DataContext is IParameterDocumentUserRegistryUser))
            {
                return null;
            }

            return (IParameterDocumentUserRegistryUser)element.DataContext;
        }
    }
}
