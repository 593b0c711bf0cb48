/*
 * Root node of the views branch, kept in step with the tool document's online views through the
 * document's add and remove events. Its commands only call into the document to add, remove or
 * import views through a dialog. The event handlers, not the commands, then add or remove the
 * child nodes. Subclasses supply the concrete child node through CreateOnlineViewTreeNode and must
 * call InitializeTree once to list views that already exist. Dispose drops the document
 * subscriptions.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

#endregion
namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class OnlineViewsTreeNode : ToolTreeNode
    {
        #region Private attributes
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _owner;
        #endregion Private attributes
        #region Constructor
        /// <summary>
        /// Subscribes to the document right away. Views that already exist are not added here but
        /// by InitializeTree.
        /// </summary>
        public OnlineViewsTreeNode(ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider, Window owner)
            : base(() => "Views", "/ToolKit;component/Images/Windows.png", null)
        {
            _toolDocument = toolDocument;
            _selectionService = selectionService;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _owner = owner;

            // Events
            _toolDocument.OnlineViewAdded += OnlineViewAdded;
            _toolDocument.OnlineViewRemoved += OnlineViewRemoved;
        }
        #endregion Constructor
        #region Public interface
        #region Methods

        /// <summary>
        /// Base disposal releases the children first. Removing the handlers then stops later view
        /// changes from reaching this node.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Events
            _toolDocument.OnlineViewAdded -= OnlineViewAdded;
            _toolDocument.OnlineViewRemoved -= OnlineViewRemoved;
        }

        #region Create New

        public override string CreateNewCommandToolTip
        {
            get { return "Add new view"; }
        }

        public override string CreateNewCommandImage
        {
            get { return "/ToolKit;component/Images/AddWindow.png"; }
        }

        /// <summary>
        /// Only adds a view to the document. The new child appears through OnlineViewAdded.
        /// </summary>
        public override void CreateNewSubItem()
        {
            _toolDocument.AddOnlineView();
        }

        #endregion

        #region Delete

        public override bool IsDeleteSupported
        {
            get
            {
                // Every selected child is cast to OnlineViewTreeNode, and the document decides
                // from those views whether removal is allowed.
                return _toolDocument.CanRemoveOnlineViews(SelectedChildren.ConvertAll(treeNode => ((OnlineViewTreeNode)treeNode).OnlineView).ToArray());
            }
        }

        public override void Delete(ToolTreeNode node)
        {
            var onlineViewTreeNode = node as OnlineViewTreeNode;
            if (onlineViewTreeNode == null)
            {
                return;
            }

            // There is no confirmation here, unlike device deletion. The tree node goes away
            // later, through OnlineViewRemoved.
            _toolDocument.RemoveOnlineView(onlineViewTreeNode.OnlineView);
        }

        #endregion

        #region Import Views

        public override bool IsImportViewsSupported
        {
            get { return true; }
        }

        public override void ImportViews()
        {
            // Opens a modal import dialog. Any views added to the document while it is open reach
            // the tree through OnlineViewAdded.
            new ImportViewsViewModel(new ImportViewsView(), _owner, _toolDocument, _serviceProvider, _userInteraction).ShowDialog();
        }

        #endregion Import Views

        #region Move Up/Down/Before/After
        public override bool IsMoveUpSupported
        {
            get { return false; }
        }

        public override bool IsMoveDownSupported
        {
            get { return false; }
        }
        #endregion Move Up/Down/Before/After
        
        #endregion Methods

        #region Properties

        protected ToolKitSelectionService SelectionService
        {
            get
            {
                return _selectionService;
            }
        }

        protected IUserInteraction UserInteraction
        {
            get
            {
                return _userInteraction;
            }
        }

        #endregion Properties

        #endregion Public interface
        #region Protected methods
        #region InitializeTree
        /// <summary>
        /// Adds one child per existing view, in the document's order. A second call would add
        /// duplicates, so it is called once.
        /// </summary>
        protected void InitializeTree()
        {
            foreach (var onlineView in _toolDocument.OnlineViews)
            {
                ChildNodes.Add(CreateOnlineViewTreeNode(onlineView, SelectionService, _toolDocument));
            }
        }
        #endregion InitializeTree

        protected abstract OnlineViewTreeNode CreateOnlineViewTreeNode(OnlineView view, ToolKitSelectionService selectionService, ToolDocument toolDocument);
        #endregion Protected methods
        #region Event Handlers
        /// <summary>
        /// Finds the first child whose graph node is the removed view, compared by reference.
        /// Removing it from ChildNodes makes the base handler deselect, unhook and dispose it, and
        /// then this root takes the selection.
        /// </summary>
        private void OnlineViewRemoved(OnlineView view)
        {
            ToolTreeNode nodeToRemove = null;
            foreach (var node in ChildNodes)
            {
                if (node is ToolGraphTreeNode && ((ToolGraphTreeNode)node).GraphNode == view)
                {
                    nodeToRemove = node;
                    break;
                }
            }
            ChildNodes.Remove(nodeToRemove);
            nodeToRemove.Dispose();
            IsSelected = true;
        }

        /// <summary>
        /// The new child is appended at the end, and expanding the root makes it visible.
        /// </summary>
        private void OnlineViewAdded(OnlineView view)
        {
            ChildNodes.Add(CreateOnlineViewTreeNode(view, SelectionService, _toolDocument));
            IsExpanded = true;
        }
        #endregion
    }
}
