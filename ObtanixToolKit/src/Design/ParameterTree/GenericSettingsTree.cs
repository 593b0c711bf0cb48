/*
 * Builds a settings tree under one root node that starts expanded. Each element of a parameter's
 * name, except the last, becomes a GenericSettingsTreeNode, found by name or created. The
 * parameter itself is not given a node of its own: it is attached as a descriptor to the node for
 * its second-to-last element. Every node created, including the root, is subscribed to the
 * selection callback passed to the constructor. Nodes exposes the root's children rather than the
 * root itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class GenericSettingsTree : ObservableCollection<TreeNode>
    {
        #region Private Member Variables
        private readonly GenericSettingsTreeNode _rootNode;
        private readonly Action<TreeNode> _selectionChangedAction;
        #endregion

        #region Constructors
        public GenericSettingsTree(string rootName, Action<TreeNode> selectionChangedAction)
        {
            _selectionChangedAction = selectionChangedAction;
            // The root is the only entry in this collection, and later nodes go into its Nodes.
            _rootNode = AddNode(rootName, null, this);
            _rootNode.IsExpanded = true;
        }
        #endregion

        #region Public Methods
        public ObservableCollection<TreeNode> Nodes { get { return _rootNode.Nodes; } }

        public void AddParameter(IParameter parameter)
        {
            string[] nameElements = parameter.Name.AsArray;
            GenericSettingsTreeNode currentNode = _rootNode;
            GenericSettingsTreeNode parentNode = _rootNode;
            var parentCollection = _rootNode.Nodes;
            // Example: for the elements Audio, Mixer, Gain, the loop finds or creates Audio under
            // the root, then Mixer under Audio, and at Gain attaches the parameter to Mixer. A
            // one-element name attaches the parameter to the root.
            for (int i = 0; i < nameElements.Length; i++)
            {
                //this is the last node, so it is the parameter.
                if (i == nameElements.Length - 1)
                {
                    currentNode.AddParameterDescriptor(parameter);
                    return;
                }

                currentNode = FindNode(nameElements[i], parentCollection);
                //if current node name is new, then a new node must be created
                if (currentNode == null)
                {
                    currentNode = AddNode(nameElements[i], parentNode, parentCollection);
                }

                parentNode = currentNode;
                parentCollection = currentNode.Nodes;
            }
        }
        #endregion

        #region Private Methods
        private GenericSettingsTreeNode FindNode(string nodeName, IList<TreeNode> nodes)
        {

            // The foreach casts every child to GenericSettingsTreeNode. This holds because AddNode
            // is the only thing that fills these collections. Name comparison is case-sensitive.
            foreach (GenericSettingsTreeNode node in nodes)
            {
                if (node.Name.Equals(nodeName))
                    return node;
            }

            return null;
        }

        private GenericSettingsTreeNode AddNode(string name, GenericSettingsTreeNode parent, ObservableCollection<TreeNode> parentCollection)
        {
            var node = new GenericSettingsTreeNode(name, parent);
            // Done before the node is added so that no selection event can be missed once the node
            // is visible.
            node.SelectionChanged += _selectionChangedAction;
            parentCollection.Add(node);
            return node;
        }
        #endregion
    }
}
