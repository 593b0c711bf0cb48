using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolGraph
{
    /// <summary>
    /// Defines a class that represents using a tree structure to save or visualize a system node hierarchy.
    /// </summary>
    [Serializable]
    public class Graph : IDisposable
    {
        /// <summary>
        /// Every change in the tree bubbles up to this root node, so one subscription here sees all
        /// edits.
        /// </summary>
        Node _rootNode = null;
        bool _hasChanges = false;
        bool _ignoreChangeNotification = false;

        public Graph()
        {
            _rootNode = new Node();
            _rootNode.SubGraphChanged += GraphChanged;
        }

        /// <summary>
        /// Node serializes only its children and not its event subscribers, so the handler has to
        /// be attached again after deserialization.
        /// </summary>
        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            //After a deserialization, we start a new history of changes.  We don't want any changes
            //from the deserialize to be seen as undo able.
            _hasChanges = false;

            _rootNode.SubGraphChanged += GraphChanged;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // This only detaches the graph's handler; the nodes themselves are not disposed.
            _rootNode.SubGraphChanged -= GraphChanged;
        }

        #endregion

        public IServiceProvider ServiceProvider
        {
            get
            {
                return _rootNode.ServiceProvider;
            }
            set
            {
                _rootNode.ServiceProvider = value;
            }
        }

        public void Add(Node node)
        {
            _rootNode.AddChild(node);
        }

        public void Remove(Node node)
        {
            _rootNode.RemoveChild(node);
        }

        public Node RootNode
        {
            get
            {
                return _rootNode;
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
        }

        /// <summary>
        /// Nothing else resets the flag; only this method and deserialization clear it.
        /// </summary>
        public void ClearHasChanges()
        {
            _hasChanges = false;
        }

        /// <summary>
        /// While this is true, changes still travel up the tree but leave HasChanges as it is.
        /// </summary>
        public bool IgnoreChangeNotification
        {
            get
            {
                return _ignoreChangeNotification;
            }
            set
            {
                _ignoreChangeNotification = value;
            }
        }

        /// <summary>
        /// Called whenever the sub graph of the root node changes; marks the graph as changed
        /// unless change notifications are being ignored.
        /// </summary>
        /// <param name="nodeHierarchy">The hierarchy of nodes leading to the change</param>
        /// <param name="changeType">The kind of change</param>
        private void GraphChanged(Node[] nodeHierarchy, NodeChangeType changeType)
        {
            if (!_ignoreChangeNotification)
            {
                _hasChanges = true;
            }
        }
    }
}
