/*
 * Reports the tool home page's visibility to whoever assigns the callback, based only on the
 * document's HideHomePage flag and never on parameter values.
 */
using System;

namespace Obtanix.ToolKit.Tool
{
    public class ToolHomePageVisibilityController : IPageVisibilityController, IDisposable
    {
        private Action<Guid, bool> _pageVisibilityChanged;
        private ToolDocument _toolDocument;

        public ToolHomePageVisibilityController(ToolDocument toolDocument)
        {
            _toolDocument = toolDocument;
        }

        public Action<Guid, bool> PageVisibilityChanged
        {
            get { return _pageVisibilityChanged; }
            set
            {
                // The callback runs immediately on assignment. For example, with HideHomePage true
                // it receives the home page Guid and false.
                _pageVisibilityChanged = value;
                // Home Page is not hidden by parameter values
                _pageVisibilityChanged(_toolDocument.ToolHomePage.Guid, !_toolDocument.HideHomePage);
            }
        }

        public void Dispose()
        {
            // Drops the references to the document and the callback; no later report is made.
            _toolDocument = null;
            _pageVisibilityChanged = null;
        }
    }
}
