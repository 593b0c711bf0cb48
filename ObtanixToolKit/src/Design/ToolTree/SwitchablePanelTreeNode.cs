/*
 * Tree node for one panel of a switchable panel view. The active panel gets its own icon. The node
 * listens to the view descriptor's PropertyChanged so the icon updates when ActivePanel changes.
 * Panels cannot be moved up or down from this node.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class SwitchablePanelTreeNode : ToolGraphTreeNode
    {
        private readonly SwitchablePanelViewDescriptor _switchablePanelViewDescriptor;
        private readonly Tool.SwitchablePanel.SwitchablePanel _switchablePanel;

        public SwitchablePanelTreeNode(ToolTreeFactory toolTreeFactory,
            SwitchablePanelViewDescriptor switchablePanelViewDescriptor, Tool.SwitchablePanel.SwitchablePanel switchablePanel,
            ToolGraphTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument,
            IUserInteraction userInteraction) :
                base(toolTreeFactory, () => switchablePanel.DisplayName, switchablePanel,
                     "/ToolKit;component/Images/Panel.png", parent, selectionService, userInteraction)
        {
            _switchablePanelViewDescriptor = switchablePanelViewDescriptor;
            _switchablePanelViewDescriptor.PropertyChanged += SwitchablePanelViewDescriptorPropertyChanged;
            _switchablePanel = switchablePanel;
        }

        /// <summary>
        /// The check compares references: only the same panel instance as ActivePanel gets
        /// ActivePanel.png, and each read builds a new bitmap.
        /// </summary>
        public override ImageSource ImageSource => _switchablePanelViewDescriptor.ActivePanel != _switchablePanel ?
            new BitmapImage(new System.Uri("/ToolKit;component/Images/Panel.png", System.UriKind.Relative)) :
            new BitmapImage(new System.Uri("/ToolKit;component/Images/ActivePanel.png", System.UriKind.Relative));

        public Tool.SwitchablePanel.SwitchablePanel SwitchablePanel => _switchablePanel;

        #region Move Children

        public override bool IsMoveUpSupported => false;

        public override bool IsMoveDownSupported => false;

        #endregion Move Children

        #region Events

        private void SwitchablePanelViewDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an ActivePanel change refreshes the icon; other property changes are ignored.
            if (e.PropertyName.Equals("ActivePanel"))
            {
                SignalPropertyChanged(() => ImageSource);
            }
        }

        #endregion Events
    }
}
