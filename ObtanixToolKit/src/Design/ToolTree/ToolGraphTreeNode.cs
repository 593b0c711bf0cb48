/*
 * Mirrors one tool graph node as a tree node and keeps the two in step in both directions. The
 * constructor subscribes to the graph node's child, sharing, order and property events, and the
 * handlers add, remove, reorder or refresh tree nodes to match; Dispose must remove those
 * subscriptions again. Tree edits such as delete and move only change the graph, and the tree
 * follows through those handlers. Selection travels as a stack of graph nodes: NavigateTo and
 * ClearSelection build it bottom-up through the parent chain, while SynchronizeSelection and
 * Deselect consume it top-down through the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class ToolGraphTreeNode : ToolTreeNode, IDesignerSelection
    {
        /// <summary>
        /// Holds the display name provider and image source a tree node is built from; the
        /// parameterless form gives an empty image source and a provider that returns an empty
        /// string.
        /// </summary>
        public class VisualAttributes
        {
            internal string ImageSource = string.Empty;
            internal Func<string> DisplayNameProvider = () => string.Empty;

            public VisualAttributes()
            {
            }

            public VisualAttributes(Func<string> displayNameProvider, string imageSource)
            {
                DisplayNameProvider = displayNameProvider;
                ImageSource = imageSource;
            }
        }

        private readonly ToolTreeFactory _toolTreeFactory;
        private readonly Node _graphNode;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Set only while SynchronizeSelection applies a selection that came from the designer, so
        /// OnSelectionChanged does not send that selection straight back.
        /// </summary>
        private bool _synchronizingSelectionWithDesigner;

        public ToolGraphTreeNode(ToolTreeFactory toolTreeFactory, VisualAttributes visualAttributes, Node graphNode, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : this(toolTreeFactory, visualAttributes.DisplayNameProvider, graphNode, visualAttributes.ImageSource, parent, selectionService, userInteraction)
        {
        }

        public ToolGraphTreeNode(ToolTreeFactory toolTreeFactory, Func<string> displayNameProvider, Node graphNode, string imageSource, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(displayNameProvider, imageSource, parent)
        {
            _toolTreeFactory = toolTreeFactory;
            _graphNode = graphNode;
            _userInteraction = userInteraction;
            _toolKitSelectionService = selectionService;

            // Each subscription made here is removed again in Dispose.
            _graphNode.ChildAdded += GraphNodeChildAdded;
            _graphNode.ChildRemoved += GraphNodeChildRemoved;
            _graphNode.SharingChanged += GraphNodeSharingChanged;
            _graphNode.ChildrenOrderChanged += GraphNodeChildrenOrderChanged;
            _graphNode.PropertyChanged += GraphNodeChanged;
        }

        /// <summary>
        /// Unsubscribes the same five handlers the constructor added, so the graph node stops
        /// calling into a disposed tree node and no longer holds a reference to it.
        /// </summary>
        public override void Dispose()
        {
            _graphNode.ChildAdded -= GraphNodeChildAdded;
            _graphNode.ChildRemoved -= GraphNodeChildRemoved;
            _graphNode.SharingChanged -= GraphNodeSharingChanged;
            _graphNode.ChildrenOrderChanged -= GraphNodeChildrenOrderChanged;
            _graphNode.PropertyChanged -= GraphNodeChanged;

            base.Dispose();
        }

        public Node GraphNode { get { return _graphNode; } }

        public override bool IsShared { get { return _graphNode.IsSharedAtAnyLevel; } }

        protected IUserInteraction UserInteraction { get { return _userInteraction; } }

        protected ToolKitSelectionService ToolKitSelectionService { get { return _toolKitSelectionService; } }

        /// <summary>
        /// When this node is itself selected, deleting it is the parent's decision, so the parent
        /// answers. Otherwise the graph decides whether all selected graph tree node children can
        /// be removed together; selected children of other kinds are left out of the check.
        /// </summary>
        public override bool IsDeleteSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsDeleteSupported;
                }

                var selectedNodes = ChildNodes.Where(node => node.IsSelected && node is ToolGraphTreeNode).ToList();

                return _graphNode.CanRemoveChildren(selectedNodes.ConvertAll(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode).ToArray());
            }
        }

        public override bool IsCreateNewSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Non-graph nodes are ignored. For an offline settings editor button the open editor is
        /// closed first, which needs its graph node to be an OfflineEditorButtonDescriptor. Only
        /// the graph is changed here; GraphNodeChildRemoved drops the tree node when the graph
        /// raises ChildRemoved. This node is then selected in place of the removed child.
        /// </summary>
        public override void Delete(ToolTreeNode node)
        {
            var childNode = node as ToolGraphTreeNode;
            if (childNode == null)
            {
                return;
            }

            var button = node as OfflineSettingsEditorButtonTreeNode;
            if (button != null)
            {
                _toolKitSelectionService.CloseOfflineSettingsEditor((OfflineEditorButtonDescriptor)childNode.GraphNode);
            }

            _graphNode.RemoveChild(childNode.GraphNode);
            IsSelected = true;
        }

        /// <summary>
        /// Same split as IsDeleteSupported: a selected node asks its parent, otherwise every
        /// selected child must be movable up in the graph; with no selected children the result is
        /// true.
        /// </summary>
        public override bool IsMoveUpSupported
        {
            get
            {
                if(IsSelected)
                {
                    return Parent.IsMoveUpSupported;
                }
                var selectedNodes = ChildNodes.Where(node => node.IsSelected).ToList();
                return selectedNodes.FirstOrDefault(node => !_graphNode.CanMoveChildUp(((ToolGraphTreeNode) node).GraphNode)) == null;
            }
        }

        /// <summary>
        /// Changes the order in the graph only; GraphNodeChildrenOrderChanged reorders the tree
        /// when the graph reports it.
        /// </summary>
        public override void MoveUp(ToolTreeNode node)
        {
            var graphNode = ((ToolGraphTreeNode)node).GraphNode;
            _graphNode.MoveChildUp(graphNode);
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                if(IsSelected)
                {
                    return Parent.IsMoveDownSupported;
                }
                var selectedNodes = ChildNodes.Where(node => node.IsSelected).ToList();
                return selectedNodes.FirstOrDefault(node => !_graphNode.CanMoveChildDown(((ToolGraphTreeNode)node).GraphNode)) == null;
            }
        }

        public override void MoveDown(ToolTreeNode node)
        {
            var graphNode = ((ToolGraphTreeNode)node).GraphNode;
            _graphNode.MoveChildDown(graphNode);
        }

        /// <summary>
        /// Pushes this graph node and passes the stack up the parent chain, so the outermost graph
        /// node ends on top. For C under B under A, the service receives C, B, A with A on top.
        /// </summary>
        public void NavigateTo(Stack<Node> navigationStack)
        {
            navigationStack.Push(_graphNode);

            if (Parent == null || !(Parent is IDesignerSelection))
            {
                _toolKitSelectionService.NavigateToAndSelect(navigationStack);
            }
            else
            {
                var designerSelection = (IDesignerSelection)Parent;
                designerSelection.NavigateTo(navigationStack);
            }
        }

        public void ClearSelection(Stack<Node> navigationStack)
        {
            navigationStack.Push(_graphNode);

            if (Parent == null || !(Parent is IDesignerSelection))
            {
                _toolKitSelectionService.ClearSelection(navigationStack);
            }
            else
            {
                var designerSelection = (IDesignerSelection)Parent;
                designerSelection.ClearSelection(navigationStack);
            }
        }

        /// <summary>
        /// Consumes a NavigateTo path from the top. A mismatch returns false without touching the
        /// stack; a match pops this node and either selects and expands it when the path ends here,
        /// or offers the rest to the children. For A, B, C with A on top: A pops, child B pops,
        /// child C pops and is selected. Pops stay done even when no child matches.
        /// </summary>
        public bool SynchronizeSelection(Stack<Node> selectionStack)
        {
            if (selectionStack.Count == 0 || selectionStack.Peek() != _graphNode)
            {
                return false;
            }

            selectionStack.Pop();
            
            if (selectionStack.Count == 0)
            {
                _synchronizingSelectionWithDesigner = true;

                IsSelected = true;
                IsExpanded = true;
                
                _synchronizingSelectionWithDesigner = false;

                return true;
            }
            
            // FirstOrDefault stops at the first child that returns true; each child must implement
            // IDesignerSelection for the cast.
            return ChildNodes.FirstOrDefault(childNode => ((IDesignerSelection)childNode).SynchronizeSelection(selectionStack)) != null;
        }

        /// <summary>
        /// Walks the path like SynchronizeSelection, but clears IsSelected at its end and leaves
        /// expansion alone.
        /// </summary>
        public bool Deselect(Stack<Node> selectionStack)
        {
            if (selectionStack.Count == 0 || selectionStack.Peek() != _graphNode)
            {
                return false;
            }

            selectionStack.Pop();

            if (selectionStack.Count == 0)
            {
                IsSelected = false;
                return true;
            }

            return ChildNodes.FirstOrDefault(childNode => ((IDesignerSelection)childNode).Deselect(selectionStack)) != null;
        }

        /// <summary>
        /// Ignored while a designer selection is being applied; otherwise selecting sends this
        /// node's path to the service for navigation, and deselecting sends it to be cleared.
        /// </summary>
        protected override void OnSelectionChanged()
        {
            if (_synchronizingSelectionWithDesigner)
            {
                return;
            }

            if (IsSelected)
            {
                NavigateTo(new Stack<Node>());
            }
            else
            {
                ClearSelection(new Stack<Node>());
            }
        }

        /// <summary>
        /// A child mapped directly to the removed graph node is dropped; otherwise each child
        /// collection node is asked to remove it, and FirstOrDefault serves only to stop at the
        /// first one that reports success.
        /// </summary>
        private void GraphNodeChildRemoved(Node childNode) 
        {
            var exactMatch = ChildNodes.FirstOrDefault(childTreeNode => childTreeNode is ToolGraphTreeNode && ((ToolGraphTreeNode)childTreeNode).GraphNode == childNode);
            if (exactMatch != null)
            {
                ChildNodes.Remove(exactMatch);
            }
            else
            {
                ChildNodes.FirstOrDefault(childTreeNode => childTreeNode is ToolGraphNodeChildCollectionTreeNode && ((ToolGraphNodeChildCollectionTreeNode)childTreeNode).RemoveGraphNodeChild(childNode));
            }
        }

        /// <summary>
        /// The factory builds the tree node for the new graph child under this node; the designer
        /// selection is then re-applied so the new nodes can reflect it.
        /// </summary>
        protected virtual void GraphNodeChildAdded(Node childNode)
        {
            _toolTreeFactory.AddChildNode(this, childNode);
            ToolKitSelectionService.SynchronizeToolTreeWithDesignerSelections();
        }

        /// <summary>
        /// The flag is not read, because IsShared is recomputed from the graph.
        /// </summary>
        private void GraphNodeSharingChanged(bool obj)
        {
            SignalPropertyChanged(() => IsShared);
        }

        /// <summary>
        /// Moves each tree node matching a graph child, in graph order, to the next slot from index
        /// 0, so tree nodes with no graph counterpart end up last. Graph X, Y with tree Y, extra,
        /// X: X moves to 0 giving X, Y, extra, and Y is already at 1.
        /// </summary>
        protected virtual void GraphNodeChildrenOrderChanged()
        {
            var orderedChildren = _graphNode.Children;

            int targetIndex = 0;

            foreach( var graphNode in orderedChildren )
            {
                var treeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(toolGraphTreeNode => toolGraphTreeNode is ToolGraphTreeNode && ((ToolGraphTreeNode)toolGraphTreeNode).GraphNode == graphNode);

                if( treeNode != null )
                {
                    ChildNodes.Move(ChildNodes.IndexOf(treeNode), targetIndex);
                    targetIndex++;
                }
            }
        }

        /// <summary>
        /// Every property change on the graph node, whatever its name, is announced as a Name
        /// change so the shown name is read again.
        /// </summary>
        private void GraphNodeChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(() => Name);
        }
    }
}
