/*
 * Tree node for a Page. It takes its name from the page and uses the page icon. It sends undo/redo
 * change operations to the page, and it opens a sharing dialog when the page allows sharing.
 */
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class PageTreeNode : ToolGraphTreeNode
    {
        private readonly Page _page;
        private readonly ToolDocument _toolDocument;

        public PageTreeNode(ToolTreeFactory toolTreeFactory, Page page, ToolTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction) :
            base(toolTreeFactory, new VisualAttributes(() => page.Name.ToString(), "/ToolKit;component/Images/Page.png"), page, parent, selectionService, userInteraction)
        {
            _page = page;
            _toolDocument = toolDocument;
        }

        public Page Page => _page;

        public override void AddChangeOperation(IChangeOperation changeOperation)
        {
            // Change operations are recorded on the page rather than passed up the tree.
            Page.AddChangeOperation(changeOperation);
        }

        #region Create

        public override bool IsCreateNewSupported => false;

        #endregion Create

        #region Insert

        public override bool IsInsertBeforeSupported => _page.CanInsertBefore;
        /// <summary>
        /// Inserting after a page is always allowed; inserting before it depends on the page's
        /// CanInsertBefore.
        /// </summary>
        public override bool IsInsertAfterSupported => true;

        #endregion Insert

        #region Share

        public override bool IsSharingSupported => _page.CanShare;

        public override void Share()
        {
            base.Share();
            // base.Share runs first, then a dialog opens for choosing how the page is shared
            // within the document.
            var viewModel = new SharingSelectionViewModel(new SharingSelectionView(), _toolDocument, _page, UserInteraction);
            viewModel.ShowDialog();
        }

        #endregion Share
    }
}
