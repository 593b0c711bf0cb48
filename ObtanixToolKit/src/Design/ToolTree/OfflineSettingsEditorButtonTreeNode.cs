/*
 * Tree node for an offline editor button. It uses the button's text as its name, shows a fixed
 * icon, and warns in its tooltip when the button's specification was not found.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class OfflineSettingsEditorButtonTreeNode : SettingsEditorTreeNode
    {
        private readonly OfflineEditorButtonDescriptor _offlineEditorButtonDescriptor;

        public OfflineSettingsEditorButtonTreeNode(ToolTreeFactory toolTreeFactory,
            OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, ToolKitSelectionService selectionService,
            ToolTreeNode parent, ToolDocument toolDocument, IUserInteraction userInteraction) :
                base(toolTreeFactory, offlineEditorButtonDescriptor, selectionService, toolDocument, parent,
                     userInteraction)
        {
            _offlineEditorButtonDescriptor = offlineEditorButtonDescriptor;
        }

        #region Property Changed

        public override string Name
        {
            get
            {
                var buttonText = _offlineEditorButtonDescriptor.ButtonText.ToString().Trim();
                // Text that is only whitespace is empty after Trim, so the placeholder "[Offline
                // Editor Button]" is shown instead.
                return string.IsNullOrEmpty(buttonText.Trim()) ? "[Offline Editor Button]" : buttonText;
            }
        }

        #endregion Property Changed

        /// <summary>
        /// A new BitmapImage is built from the relative resource path on each read.
        /// </summary>
        public override ImageSource ImageSource => new BitmapImage(new System.Uri("/ToolKit;component/Images/OfflineEditorButton.png", System.UriKind.Relative));

        public override string ToolTip
        {
            get
            {
                // Only the first device application is checked, so the list must have at least one
                // entry. A null tooltip means none is shown once the SidDocument was resolved.
                return _offlineEditorButtonDescriptor.DeviceApplications[0].SidDocument != null ? null : "Specification not found";
            }
        }
    }
}
