/*
 * Drives the page list for online views. It reflects the Designing flag of the application state
 * service, and while a tool document is open it listens to that document's online view events.
 * When Designing changes, it notifies its own Designing property and each page's mode, then
 * re-applies the current page collection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    internal class OnlinePagesViewModel : PagesViewModel
    {
        public OnlinePagesViewModel(IServiceProvider serviceProvider, IUserInteraction userInteraction, uint minimumAllowedPages)
            : base(serviceProvider, userInteraction, minimumAllowedPages)
        {
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
        }

        public override bool Designing
        {
            get { return ApplicationStateService.Designing; }
        }

        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Designing" property is handled; any other application state change is
            // ignored.
            if (e.PropertyName.Equals("Designing"))
            {
                SignalPropertyChanged(() => Designing);
                SignalPageChanged();
                foreach (var page in PageViewModels)
                {
                    page.ModeChanged(Designing);
                }

                // Re-applies the current pages after every page has been switched to the new mode.
                SetPageCollection(Pages);
            }
        }

        protected override void ToolDocumentClosed()
        {
            base.ToolDocumentClosed();

            // The null check guards against a close arriving when no document was set.
            if (ToolDocument != null)
            {
                ToolDocument.CurrentOnlineViewChanged -= CurrentViewChanged;
                ToolDocument.OnlineViewsChanged -= OnlineViewsChanged;
            }
            // CurrentViewChanged is invoked with null once both handlers are detached.
            CurrentViewChanged(null);
        }

        protected override void ToolDocumentOpened(object obj)
        {
            // The base call comes first because the subscriptions below dereference ToolDocument
            // without a null check.
            base.ToolDocumentOpened(obj);

            ToolDocument.CurrentOnlineViewChanged += CurrentViewChanged;
            ToolDocument.OnlineViewsChanged += OnlineViewsChanged;
        }

        protected override PageCollection CreatePageCollection(IPageCollection pages)
        {
            // A visible page collection is unwrapped to its full collection, and anything else
            // must already be a PageCollection or the cast throws.
            return pages is VisiblePageCollection ? ((VisiblePageCollection)pages).FullPageCollection : (PageCollection)pages;
        }

        private IApplicationStateService ApplicationStateService
        {
            // Resolved from the service provider on each access rather than cached.
            get { return (IApplicationStateService) ServiceProvider.GetService(typeof (IApplicationStateService)); }
        }

        private void OnlineViewsChanged()
        {
            // Only the first page view model is told its image changed; First throws if there are
            // no pages.
            PageViewModels.First().SignalPageImageChanged();
        }
    }
}
