/*
 * Builds a tree from the elements of a ParameterName. Every element except the last becomes a
 * folder node, and an existing folder of the same name is reused. The last element becomes a leaf
 * made by the factory passed to that call. With a root name, all names hang under a single root
 * node; without one, the first elements become top-level entries of this collection. Top-level
 * nodes are wired so that any change below them is re-raised as TreeNodePropertyChanged and
 * selection changes keep a shared list, which nodes reach through GetSelectedNodes. Filtering and
 * collapsing walk from the top-level nodes, but ExpandAll starts only from the selected nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class DelimitedNameTree : ObservableCollection<TreeNode>
    {
        public interface IParameterTreeNodeFactory
        {
            TreeNode Build(string name, TreeNode parent);
        }

        private readonly IParameterTreeNodeFactory _branchTreeNodeFactory;
        /// <summary>
        /// Kept in step by RootOrDescendantNodePropertyChanged. TreeNode raises IsSelected only on
        /// a real change, so a node is added once per selection.
        /// </summary>
        private readonly List<TreeNode> _selectedNodes = new List<TreeNode>();
        /// <summary>
        /// Null when no root name was given, and then AddNode places first-level folders directly
        /// into this collection.
        /// </summary>
        private TreeNode _rootNode;

        public DelimitedNameTree(IParameterTreeNodeFactory branchTreeNodeFactory)
        {
            _branchTreeNodeFactory = branchTreeNodeFactory;
        }

        public DelimitedNameTree(IParameterTreeNodeFactory branchTreeNodeFactory, string rootName)
            : this(branchTreeNodeFactory)
        {
            AddRootNode(rootName);
        }

        public event PropertyChangedEventHandler TreeNodePropertyChanged;

        public void FilterUsingCriteria(string[] searchCriteria)
        {
            foreach (TreeNode rootNode in this)
            {
                rootNode.FilterUsingCriteria(searchCriteria, 0);
            }
        }

        public void RemoveFilter()
        {
            foreach (TreeNode node in this)
            {
                node.RemoveFiltering();
            }
        }

        public virtual void AddNode(ParameterName parameterName, IParameterTreeNodeFactory leafTreeNodeFactory)
        {
            string[] nameElements = parameterName.AsArray;

            // Stays null for a one-element name. BuildLeafNode overwrites it anyway.
            var result = default(TreeNode);
            TreeNode parent = _rootNode;
            // Example: with root R and name elements A, B, C, the loop finds or creates folder A
            // under R, then folder B under A, and the leaf C is then built under B.
            var parentCollection = _rootNode == null ? this : _rootNode.Nodes;

            for (var i = 0; i < nameElements.Count() - 1; ++i)
            {
                // Only FolderTreeNode instances match. A leaf with the same name is never reused
                // as a parent, so a new folder is created beside it.
                result = FindParentNode(nameElements[i], parentCollection);

                if (result == null)
                {
                    result = _branchTreeNodeFactory.Build(nameElements[i], parent);
                    AddNode(parentCollection, result);
                }

                parent = result;
                parentCollection = result.Nodes;
            }

            BuildLeafNode(leafTreeNodeFactory, nameElements, result, parent, parentCollection);
        }

        public void CollapseAll()
        {
            foreach (TreeNode rootNode in this)
            {
                rootNode.CollapseAll();
            }
        }

        public void ExpandAll()
        {
            // Expands each selected node and its whole subtree. Unselected branches are left as
            // they are. The resulting IsExpanded changes do not modify _selectedNodes, so
            // enumerating the list here is not disturbed.
            foreach (TreeNode rootNode in _selectedNodes)
            {
                rootNode.ExpandAll();
            }
        }

        private TreeNode FindParentNode(string nodeName, IEnumerable<TreeNode> nodes)
        {
            // Compares names with ordinal, case-sensitive Equals.
            return nodes.FirstOrDefault(node => node.Name.Equals(nodeName) && node is FolderTreeNode);
        }

        protected virtual TreeNode BuildLeafNode(IParameterTreeNodeFactory leafTreeNodeFactory, string[] nameElements,
            TreeNode node, TreeNode parent, ObservableCollection<TreeNode> parentCollection)
        {
            // The incoming node argument is ignored and replaced. If the factory returns null,
            // nothing is added and null is returned.
            node = leafTreeNodeFactory.Build(nameElements.Last(), parent);
            if (node != null)
                AddNode(parentCollection, node);
            return node;
        }

        private void AddNode(IList<TreeNode> parentCollection, TreeNode node)
        {
            parentCollection.Add(node);
            // Only top-level nodes are subscribed here. Changes in deeper nodes reach this handler
            // because each TreeNode re-raises its children's events. Deeper nodes find the
            // selection list by walking Parent up to a top-level node.
            if (parentCollection == this)
            {
                node.LocalOrDescendantPropertyChanged += RootOrDescendantNodePropertyChanged;
                node.GetSelectedNodes = GetSelectedNodes;
            }
        }

        /// <summary>
        /// The sender is the node that actually changed, which may be deep in the tree, because
        /// each forwarding step keeps the original sender.
        /// </summary>
        private void RootOrDescendantNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (TreeNodePropertyChanged != null)
                TreeNodePropertyChanged(sender, e);

            // Only IsSelected notifications update the list. Every other property is just
            // forwarded.
            if (e.PropertyName.Equals("IsSelected"))
            {
                var treeNode = (TreeNode)sender;
                if (treeNode.IsSelected)
                {
                    _selectedNodes.Add(treeNode);
                }
                else
                {
                    _selectedNodes.Remove(treeNode);
                }
            }
        }

        private void AddRootNode(string rootName)
        {
            _rootNode = _branchTreeNodeFactory.Build(rootName, null);
            _rootNode.GetSelectedNodes = GetSelectedNodes;
            AddNode(this, _rootNode);
        }

        private ICollection<TreeNode> GetSelectedNodes()
        {
            return _selectedNodes;
        }
    }
}
