using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// This class represents a tree of the controls and their shared controls that a user can pick to share with a new page they
    /// are creating by Add -> Page.
    /// </summary>
    public class SharingTreeNode : INotifyPropertyChanged
    {
        private bool _isChecked;
        public event PropertyChangedEventHandler PropertyChanged;

        public SharingTreeNode(string name, Node graphNode, Node sharedNode)
        {
            Name = name;
            GraphNode = graphNode;
            SharedNode = sharedNode;
            ChildNodes = new ObservableCollection<SharingTreeNode>();
            // The check state starts out showing whether the shared node is already a direct child
            // of this graph node.
            IsChecked = GraphNode.Children.Contains(SharedNode);
        }

        #region public methods

        /// <summary>
        /// Compares the graph with the tree and synchronizes them if anything was changed in
        /// the tree.
        /// </summary>
        /// <param name="pageSharingFrom">The page that records the change operations, may be null.</param>
        public void UpdateGraph(Page pageSharingFrom)
        {
            // The graph changes only when the check state and the graph disagree, so calling this
            // again with no edits does nothing.
            if (_isChecked != GraphNode.Children.Contains(SharedNode))   //the tree node and the graph node differ, changes are needed
            {

                if (_isChecked)                           //if this node is checked and the graph doesn't have it yet, add it to the graph
                {
                    if(pageSharingFrom != null)
                    {
                        // The operation is recorded before the child is added, with insert index
                        // 0.
                        pageSharingFrom.AddChangeOperation(new AddOperation(GraphNode, SharedNode, 0));
                    }
                    GraphNode.AddChild(SharedNode);
                }
                else                                            //if this node is unchecked, but the graph still has it, replace it with a copy
                {
                    // Unchecking does not just remove the shared node. It puts a copy in its
                    // place, so the page keeps its own separate control. Containers get a shallow
                    // copy and other nodes a deep copy. A node that is not a container must be an
                    // IControlDescriptor, or the cast throws.
                    Node replacementNode = SharedNode is IContainerControlDescriptor ? ((IContainerControlDescriptor)SharedNode).ShallowCopy() : ((IControlDescriptor)SharedNode).DeepCopy() as Node;
                    if (pageSharingFrom != null)
                    {
                        // Both indexes are read before ReplaceChild, so the remove and the add are
                        // both recorded at the shared node's current position.
                        pageSharingFrom.AddChangeOperation(new RemoveOperation(GraphNode, SharedNode, GraphNode.IndexOf(SharedNode)));
                    }
                    if(pageSharingFrom != null)
                    {
                        pageSharingFrom.AddChangeOperation(new AddOperation(GraphNode, replacementNode as Node, GraphNode.IndexOf(SharedNode)));
                    }
                    GraphNode.ReplaceChild(SharedNode, replacementNode);
                }
            }
            // Children are synced whether or not this node changed, so the whole subtree is
            // brought into step.
            foreach (SharingTreeNode child in ChildNodes)
            {
                child.UpdateGraph(pageSharingFrom);
            }
        }

        #endregion

        #region Properties
        public Node GraphNode { get; private set; }
        public string Name { get; private set; }
        public ObservableCollection<SharingTreeNode> ChildNodes { get; private set; }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                SignalPropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Determines if any of this node's decendants is checked, if one is checked then true is returned. If all of them are unchecked
        /// then false is returned.
        /// </summary>
        public bool InitializeExpanded
        {
            get
            {
                foreach (SharingTreeNode treeNode in ChildNodes)
                {
                    // A child counts if it is checked itself or if any of its descendants is
                    // checked.
                    if (treeNode.IsChecked || (treeNode.ChildNodes.Count > 0 && treeNode.InitializeExpanded))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determines whether it is allowable to share with this node. Returns true in the base class if the node is not the same as the graph node.
        /// Derived class can overwrite this for different behavior if desired.
        /// </summary>
        public virtual bool AllowShare
        {
            get
            {
                // This is a reference comparison, so a node can never be shared with itself.
                return GraphNode != SharedNode;
            }
        }

        protected Node SharedNode { get; private set; }
        #endregion

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
            {
                Tool.NotificationExtensions.Notify(PropertyChanged, property);
            }
        }
    }

    internal class ContainerSharingTreeNode : SharingTreeNode
    {
        private IContainerControlDescriptor _container;
        public ContainerSharingTreeNode(IContainerControlDescriptor container, Node sharedNode) :
            base(container.DisplayName, container as Node, sharedNode)
        {
            _container = container;
        }

        public override bool AllowShare
        {
            get
            {
                // A container allows sharing only if it can parent the shared node.
                return _container.CanParent(SharedNode);
            }
        }
    }

    internal class OfflineEditorButtonSharingTreeNode : SharingTreeNode
    {
        public OfflineEditorButtonSharingTreeNode(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, Node sharedNode) :
            base(offlineEditorButtonDescriptor.ButtonText.ToString(), offlineEditorButtonDescriptor, sharedNode)
        {
        }

        public override bool AllowShare
        {
            get
            {
                // Offline editor buttons never take shared nodes.
                return false;
            }
        }
    }
}
