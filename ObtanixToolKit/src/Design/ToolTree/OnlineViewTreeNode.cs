/*
 * Tree node for one online view, adding an error state on top of the shared view node behaviour.
 * Both the icon and the tooltip check whether any of the view's device applications lacks a SID
 * document, and switch to the error icon and a warning text when one does. The constructor also
 * registers a type descriptor provider for the view's device application collection, which changes
 * how that collection is described to TypeDescriptor consumers such as property grids. A shared
 * copy is made by passing the view back to the tool document.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

#endregion
namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class OnlineViewTreeNode : ViewTreeNode
    {
        #region Private attributes
        private readonly ToolDocument _toolDocument;
        private readonly OnlineView _view;
        #endregion Private attributes
        #region Constructor

        public OnlineViewTreeNode(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, OnlineView view, ToolKitSelectionService selectionService, IServiceProvider serviceProvider, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, view, selectionService, parent, userInteraction)
        {
            _toolDocument = toolDocument;
            _view = view;
            // TypeDescriptor.AddProvider ties the provider to this collection instance only, so
            // other collections keep their default description.
            TypeDescriptor.AddProvider(new DeviceApplicationsTypeDescriptorProvider(view, serviceProvider), _view.DeviceApplications);
        }
        #endregion Constructor
        #region Overloads
        #region ImageSource
        /// <summary>
        /// A new BitmapImage is built on each read, so the icon follows the current state whenever
        /// bindings re-read it. With no device applications, Any is false and the normal icon is
        /// used.
        /// </summary>
        public override ImageSource ImageSource
        {
            get
            {
                if (_view.DeviceApplications.Any(deviceApplication => deviceApplication.SidDocument == null))
                {
                    return new BitmapImage(new Uri("/ToolKit;component/Images/WindowError.png", UriKind.Relative));
                }

                return new BitmapImage(new Uri("/ToolKit;component/Images/Window.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public override string ToolTip
        {
            get
            {
                // Uses the same test as ImageSource, so the icon and the text agree. Null means no
                // tooltip.
                if (_view.DeviceApplications.Any(deviceApplication => deviceApplication.SidDocument == null))
                {
                    return "One or more tool device associations were not found";
                }

                return null;
            }
        }
        #endregion
        #endregion
        #region Properties

        public OnlineView OnlineView
        {
            get { return _view; }
        }
        
        #endregion

        #region Create Shared Copy
        /// <summary>
        /// Calls the AddOnlineView overload that takes the existing view, unlike the parameterless
        /// overload the parent uses for new views.
        /// </summary>
        public override void CreateSharedCopy()
        {
            _toolDocument.AddOnlineView(_view);
        }
        #endregion Create Shared Copy
    }
}
