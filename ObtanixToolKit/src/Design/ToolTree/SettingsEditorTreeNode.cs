/*
 * Tree node for one settings editor view, built on the shared view node. Its icon and tooltip
 * depend only on whether the view's first device application has a SID document: with one it shows
 * the normal icon and no tooltip, without one it shows the error icon and a "not found" text. A
 * shared copy is made by passing the view to the tool document's AddSettingsView.
 */
#region Using
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

#endregion

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class SettingsEditorTreeNode : ViewTreeNode
    {
        #region Private attributes
        private readonly SettingsView _view;
        private readonly ToolDocument _toolDocument;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsEditorTreeNode"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="selectionService">The selection service.</param>
        /// <param name="toolDocument">The tool document.</param>

        public SettingsEditorTreeNode(ToolTreeFactory toolTreeFactory, SettingsView view, ToolKitSelectionService selectionService, ToolDocument toolDocument, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, view, selectionService, parent, userInteraction)
        {
            _view = view;

            _toolDocument = toolDocument;
        }
        #endregion
        #region Public interface
        #region Properties
        /// <summary>
        /// Gives the parent node the view, which it uses to close the editor and remove the view on
        /// delete.
        /// </summary>
        public SettingsView SettingsEditor
        {
            get { return _view; }
        }
        #endregion
        #region Overloads
        #region ImageSource
        public override ImageSource ImageSource
        {
            get
            {
                // Reads index 0 only, so the view must hold at least one device application, and
                // any further ones don't affect the icon.
                if (_view.DeviceApplications[0].SidDocument != null)
                {
                    return new BitmapImage(new Uri("/ToolKit;component/Images/Window.png", UriKind.Relative));
                }
                
                return new BitmapImage(new Uri("/ToolKit;component/Images/WindowError.png", UriKind.Relative));
            }
        }
        #endregion ImageSource

        #region ToolTip
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public override string ToolTip
        {
            get
            {
                // Uses the same test as ImageSource, so the icon and the tooltip stay consistent.
                // Null shows no tooltip.
                if (_view.DeviceApplications[0].SidDocument != null)
                {
                    return null;
                }
                
                return "Specification not found";
            }
        }
        #endregion
        #region CreateSharedCopy
        /// <summary>
        /// Uses the AddSettingsView overload that takes an existing view, unlike the one taking a
        /// specification that the parent uses for new editors.
        /// </summary>
        public override void CreateSharedCopy()
        {
            _toolDocument.AddSettingsView(_view);
        }
        #endregion
        #endregion
        #endregion
    }
}
