using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Encryption;
using System.ComponentModel;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.DataAccess.Serialization;

// A Node is a recursive collection of objects; each of which can
// be referenced by other Node objects (links)

namespace Obtanix.ToolKit.ToolGraph
{
    /// <summary>
    /// Defines a class that represents using a tree structure to save or visualize a system node hierarchy.
    /// </summary>
    [Serializable]
    public class Node : ISerializable, IDisposable, IServiceProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Child and parent links are kept mirrored: a link appears in this list and in the other
        /// node's _parents. The paired Add/Remove methods call each other, and their Contains
        /// checks end the back-and-forth.
        /// </summary>
        private Collection<Node> _children;
        private Collection<Node> _parents;
        private bool _previewingPropertyChange = false;
        private IChangeOperation _currentPreviewPropertyChange;

        public event Action<Node> ChildAdded;
        public event Action<Node> ChildRemoved;
        public event Action<bool> SharingChanged;
        public event Action ChildrenOrderChanged;
        public event Action<Node[], NodeChangeType> SubGraphChanged;

        public Node()
        {
            _children = new Collection<Node>();
            _parents = new Collection<Node>();
        }

        /// <summary>
        /// Each removal shrinks the collection being looped over, so index 0 is taken until it is
        /// empty. Parents are unlinked first, then children.
        /// </summary>
        public virtual void Dispose()
        {
            while (_parents.Count > 0)
            {
                _parents[0].RemoveChild(this);
            }

            while (_children.Count > 0)
            {
                RemoveChild(_children[0]);
            }
        }

        #region Serialization/Deserialization

        /// <summary>
        /// Only the children are read back here. Parent links are rebuilt in
        /// DeserializationFinished, once the whole document has been read.
        /// </summary>
        public Node(SerializationInfo info, StreamingContext context)
            : this()
        {
            if (info.Exists("_children"))
            {
                _children = info.Get<Collection<Node>>("_children");
            }

            //Hook the deserialization finished calls to some deserialization process
            //So that we can properly add parents to all child Nodes 
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;
            // Without a DocumentSerializationContext nothing is hooked, so Parents stays empty
            // until DeserializationFinished is called directly.
            if (docContext != null)
            {
                docContext.DeserializationFinished += DeserializationFinished;
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // An empty child list is not written; on reading, a missing key leaves the new empty
            // collection from this().
            if (_children.Count > 0)
            {
                info.AddValue("_children", _children);
            }
        }

        /// <summary>
        /// Called after deserialization finishes on xml
        /// </summary>
        public void DeserializationFinished()
        {
            // AddParent calls AddChild on this node, which returns at once because the child is
            // already present. So no Added notification is raised here.
            foreach (Node child in _children)
            {
                child.AddParent(this);
            }
        }

        private void DeserializationFinished(DocumentSerializationContext context)
        {
            DeserializationFinished();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Allow child nodes to be accessed by users of these types. 
        /// </summary>
        [Browsable(false)]
        public Collection<Node> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Allows parent node to be accessed by users of this type
        /// </summary>
        [Browsable(false)]
        public Collection<Node> Parents
        {
            get { return _parents; }
        }

        /// <summary>
        /// Links to the service provider, which has methods that return interfaces
        /// This is used primarily as a linking bridge to the code that persists 
        /// to xml and application Data.
        /// It allows access to data.
        /// </summary>
        [Browsable(false)]
        public virtual IServiceProvider ServiceProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Is true when the value of a node is being edited
        /// </summary>
        [Browsable(false)]
        public bool PreviewingPropertyChange
        {
            get
            {
                return _previewingPropertyChange;
            }
        }

        #endregion

        /// <summary>
        /// Checks if any immediate parent of this node is of the supplied parent type class.
        /// </summary>
        /// <param name="parentType"></param>
        /// <returns>True if an immediate parent of this node is of the specified type.</returns>
        public bool IsParentedBy(Type parentType)
        {
            foreach (Node node in this.Parents)
            {
                if (node.GetType().Equals(parentType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This walks every upward path, so a shared ancestor chain is searched once per path.
        /// </summary>
        public bool IsParentedAtAnyLevelBy(Node parentNode)
        {
            foreach (Node node in this.Parents)
            {
                if (node == parentNode || node.IsParentedAtAnyLevelBy(parentNode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if this node [itself] has any descendants that are children nodes of the specified type.
        /// </summary>
        /// <param name="childType"></param>
        /// <returns></returns>
        public bool IsChildAtAnyLevelOfType(Type childType)
        {
            //See if the children of this node are of a particular type
            foreach (Node node in this.Children)
            {
                if (node.GetType().Equals(childType))
                {
                    return true;
                }

                if (node.IsChildAtAnyLevelOfType(childType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if this node is descended from the supplied parent type class.
        /// 
        /// This could be a parent, a parent of that parent, or a parent of that parent of that parent.
        /// </summary>
        /// <param name="parentType"></param>
        /// <returns></returns>
        public bool IsParentAtAnyLevelOfType(Type parentType)
        {
            foreach (Node node in this.Parents)
            {
                if (node.GetType().Equals(parentType))
                {
                    return true;
                }

                if (node.IsParentAtAnyLevelOfType(parentType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does an action on every node in the graph.  The criteria is that the nodes are of the given type T. 
        /// The action is given an instance of T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="nodeAction"></param>
        public void ForEachNodeInGraph<T>(Action<T> nodeAction) where T : class
        {
            // Children are visited before the node itself. A shared node is visited once for each
            // parent it has under this node.
            foreach (Node child in _children)
            {
                child.ForEachNodeInGraph(nodeAction);
            }

            if (typeof(T).IsInstanceOfType(this))
            {
                nodeAction(this as T);
            }
        }

        /// <summary>
        /// Finds the index of a given node
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public int IndexOf(Node child)
        {
            return _children.IndexOf(child);
        }

        #region Structural Methods

        /// <summary>
        /// Add a child-Node to the Children property
        /// </summary>
        /// <param name="child"></param>
        public virtual void AddChild(Node child)
        {
            // Adding an existing child does nothing and raises no events.
            if (_children.Contains(child))
            {
                return;
            }

            _children.Add(child);
            // AddParent calls back into AddChild, which returns early because the child is already
            // in _children.
            child.AddParent(this);

            // The notification goes out only after both sides of the link exist, so handlers see a
            // consistent tree.
            this.BeginNotifySubGraphChanged(child, NodeChangeType.Added);

            if (ChildAdded != null)
            {
                ChildAdded(child);
            }
        }

        /// <summary>
        /// Called by other nodes when a parent link is established on one of our "Children".
        /// </summary>
        internal void AddParent(Node parent)
        {
            if (_parents.Contains(parent))
            {
                return;
            }

            _parents.Add(parent);
            // When AddParent is the entry point, this adds the link on the parent's side and
            // raises the parent's Added notification. The call back into AddParent then returns
            // early.
            parent.AddChild(this);

            this.NotifyParentsChanged();

            // This fires only on the step from one parent to two, passing true. A third parent
            // does not raise it again.
            if (_parents.Count == 2)
            {
                if (SharingChanged != null)
                {
                    SharingChanged(this.IsShared);
                }
            }
        }

        /// <summary>
        /// Determines whether a child node can be inserted at a specified index within the children collection
        /// </summary>
        /// <param name="child"></param>
        /// <param name="index"></param>
        public virtual bool CanInsertChild(Node child, int index)
        {
            // InsertChild does not consult this check; callers must do so.
            return true;
        }

        /// <summary>
        /// Inserts a child node to a specified index from within the children collection
        /// </summary>
        /// <param name="child"></param>
        /// <param name="index"></param>
        public Node InsertChild(Node child, int index)
        {
            // An existing child is returned where it is and is not moved to index.
            if (_children.Contains(child))
                return child;

            // index must lie between 0 and Count; otherwise the collection throws before any link
            // is made.
            _children.Insert(index, child);

            child.AddParent(this);

            this.BeginNotifySubGraphChanged(child, NodeChangeType.Added);

            if (ChildAdded != null)
            {
                ChildAdded(child);
            }

            if (ChildrenOrderChanged != null)
            {
                ChildrenOrderChanged();
            }

            return child;
        }

        /// <summary>
        /// Ensures a child node is in the proper place within this node
        /// </summary>
        /// <param name="child"></param>
        /// <param name="destinationIndex"></param>
        public void MoveChild(Node child, int destinationIndex)
        {
            // child must already be in the collection. The child is inserted first and the old
            // copy removed afterwards. [A,B,C] moving A to 2: insert at 3 gives [A,B,C,A], remove
            // at 0 gives [B,C,A]. Moving C to 0: insert at 0 gives [C,A,B,C], remove at 3 gives
            // [C,A,B].
            int sourceIndex = _children.IndexOf(child);

            //Must add an extra spot if we are moving it down
            int sourceInsertionIndex = (destinationIndex > sourceIndex) ? destinationIndex + 1 : destinationIndex;

            //Grab an extra index if source we are moving it down
            int sourceRemoveIndex = (destinationIndex > sourceIndex) ? sourceIndex : sourceIndex + 1;

            _children.Insert(sourceInsertionIndex, child);
            _children.RemoveAt(sourceRemoveIndex);

            // A reorder is reported as PropertyChanged because no parent links change.
            this.BeginNotifySubGraphChanged(child, NodeChangeType.PropertyChanged);

            if (ChildrenOrderChanged != null)
            {
                ChildrenOrderChanged();
            }
        }

        /// <summary>
        /// Determines if a child node can be moved up
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public virtual bool CanMoveChildUp(Node child)
        {
            return (_children.Contains(child)) && (_children.IndexOf(child) != 0);
        }

        /// <summary>
        /// Moves a child node up within this node's children collection
        /// </summary>
        /// <param name="child"></param>
        public virtual void MoveChildUp(Node child)
        {
            // Do nothing if this link isn't one of our children
            if (!_children.Contains(child))
            {
                return;
            }

            MoveChild(child, _children.IndexOf(child) - 1);
        }

        /// <summary>
        /// Gets if child can be moved down
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public virtual bool CanMoveChildDown(Node child)
        {
            return (_children.Contains(child)) && (!(_children.IndexOf(child) == _children.Count - 1));
        }

        public virtual void MoveChildDown(Node child)
        {
            // Do nothing if this link isn't one of our children
            if (!_children.Contains(child))
            {
                return;
            }

            MoveChild(child, _children.IndexOf(child) + 1);
        }

        /// <summary>
        /// Determines if a child or children node(s) can be removed
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public virtual bool CanRemoveChild(Node child)
        {
            return _children.Contains(child);
        }

        public virtual bool CanRemoveChildren(Node[] children)
        {
            return true;
        }

        /// <summary>
        /// Removes a child node once a remove call is made
        /// </summary>
        /// <param name="child"></param>
        public virtual void RemoveChild(Node child)
        {
            // Removing a node that is not a child does nothing.
            if (!_children.Contains(child))
            {
                return;
            }

            _children.Remove(child);
            // RemoveParent calls back into RemoveChild, which returns early because the child is
            // already gone.
            child.RemoveParent(this);

            this.BeginNotifySubGraphChanged(child, NodeChangeType.Removed);

            // ChildrenOrderChanged is raised before ChildRemoved.
            if (ChildrenOrderChanged != null)
            {
                ChildrenOrderChanged();
            }

            if (ChildRemoved != null)
            {
                ChildRemoved(child);
            }
        }

        /// <summary>
        /// remove a child node at a given index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveChildAt(int index)
        {
            // An index outside the collection throws before anything is unlinked.
            RemoveChild(_children[index]);
        }

        /// <summary>
        /// Replace a node with another node, 
        /// the replacement node will be added at the position of the 
        /// source node
        /// </summary>
        /// <param name="child"></param>
        /// <param name="replacement"></param>
        public void ReplaceChild(Node child, Node replacement)
        {
            // The replacement is inserted before the old child is removed, so it takes the old
            // position. [A,B,C] replacing B with X: [A,X,B,C], then [A,X,C]. A replacement that is
            // already a child stays where it is.
            var replaceIndex = this._children.IndexOf(child);

            this.InsertChild(replacement, replaceIndex);
            this.RemoveChild(child);
        }

        /// <summary>
        /// Removes all parents of this node
        /// </summary>
        public void RemoveAllParents()
        {
            while (_parents.Count > 0)
            {
                // Each RemoveParent shrinks _parents, hence index 0 until it is empty.
                RemoveParent(_parents[0]);
            }
        }

        /// <summary>
        /// Called when a parent unlinks a child from this parent.
        /// The child provides feedback to the parent by calling this.
        /// </summary>
        /// <param name="parent"></param>
        protected virtual void RemoveParent(Node parent)
        {
            if (!_parents.Contains(parent))
            {
                return;
            }

            _parents.Remove(parent);
            // When RemoveParent is the entry point, this removes the link on the parent's side and
            // raises its Removed notification.
            parent.RemoveChild(this);

            this.NotifyParentsChanged();

            // This fires only on the step from two parents to one, passing false.
            if (_parents.Count == 1)
            {
                if (SharingChanged != null)
                {
                    SharingChanged(this.IsShared);
                }
            }
        }

        /// <summary>
        /// Determines if the children of this node are equal to the children of a provided node
        /// </summary>
        /// <param name="otherNode"></param>
        /// <returns></returns>
        public bool ChildrenEqual(Node otherNode)
        {
            // The comparison depends on order; elements are compared with Equals.
            return this.Children.SequenceEqual(otherNode.Children);
        }

        /// <summary>
        /// Determines if this node is a parent, at any level, of a provided node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool IsParentOf(Node node)
        {
            if (this.Children.Contains(node))
                return true;

            foreach (var child in this.Children)
            {
                if (child.IsParentOf(node))
                    return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Starts the process of making edits or undo/redo-able actions a set number of item,
        /// vs many times such as when an animation runs with every change
        /// </summary>
        public void StartPreviewPropertyChanged()
        {
            // While previewing, edits are merged into one change operation. Neither undo history
            // nor the subtree is notified until EndPreviewPropertyChanged.
            _previewingPropertyChange = true;
        }

        /// <summary>
        /// Finalizes the process of making edits or undo/redo-able actions a set number of item,
        /// vs many times such as when an animation runs with every change
        /// </summary>
        public void EndPreviewPropertyChanged()
        {
            _previewingPropertyChange = false;

            if (_currentPreviewPropertyChange != null)
            {
                // The merged operation is recorded once and one notification is sent. If no edit
                // happened during the preview, nothing is recorded.
                this.AddChangeOperation(_currentPreviewPropertyChange);

                BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);

                _currentPreviewPropertyChange = null;
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// General function that is called to notify clients that we have changed the value of a property
        /// and also call for all changed values to be re-evaluated.
        /// </summary>
        protected void SignalPropertyChanged<T>(IEditOperation<T> changeOperation)
        {
            // Bindings are told on every edit, even while previewing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(changeOperation.PropertyName));
            }

            if (!_previewingPropertyChange)
            {
                this.AddChangeOperation(changeOperation);

                BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
            }
            else if (_currentPreviewPropertyChange == null)
            {
                // The first edit of a preview keeps its operation, with whatever it captured at
                // the start. Later edits only replace its NewValue, so every edit in one preview
                // must use the same T or the cast throws.
                _currentPreviewPropertyChange = changeOperation;
            }
            else
            {
                ((IEditOperation<T>)_currentPreviewPropertyChange).NewValue = changeOperation.NewValue;
            }
        }

        /// <summary>
        /// Adds an operation that may be undo-able in a list of changes
        /// </summary>
        /// <param name="changeOperation">The action object that will be added to the list of the last undo 
        /// event based on the current depth of nodes that have this node as its child</param>
        public virtual void AddChangeOperation(IChangeOperation changeOperation)
        {
            // The operation is forwarded to every parent, so an edit to a shared node travels up
            // once for each path.
            if (_parents != null)
            {
                foreach (Node parent in _parents)
                {
                    if (parent != null)
                    {
                        parent.AddChangeOperation(changeOperation);
                    }
                }
            }
        }

        /// <summary>
        /// This method sends out notification to our parent nodes that one of our child nodes
        /// has changed.  It starts a new hierarchy holding the changed node and passes it on.
        /// </summary>
        /// <param name="changedNode">the node that changed</param>
        /// <param name="changeType">the kind of change</param>
        protected void BeginNotifySubGraphChanged(Node changedNode, NodeChangeType changeType)
        {
            // The hierarchy starts with the changed node. For a node's own edit, changedNode is
            // this, so it appears twice at the start.
            Stack<Node> graphHierarchy = new Stack<Node>();

            graphHierarchy.Push(changedNode);

            this.NotifySubGraphChanged(graphHierarchy, changeType);
        }

        /// <summary>
        /// This method sends out notification to our parent nodes that one of our child nodes
        /// has changed.  This method is 'recursive' and will continue to call all of our
        /// parent nodes until eventually the top-most parent is reached.
        /// </summary>
        /// <remarks>
        /// This method builds a temporary hierarchy showing ownership of the
        /// "change" that is forcing us to notify our parent nodes.  This hierarchy is
        /// built so that we can tell a parent node: 'this is who changed',
        /// 'that node owns the one that changed', and so on until the top-most
        /// parent is encountered. This is done to better serve visualization scenarios.
        /// In other cases, the hierarchic information can be ignored.
        /// </remarks>
        /// <param name="nodeHierarchy">temporary node hierarchy indicating ownership through child chain</param>
        /// <param name="changeType">the kind of change</param>
        protected virtual void NotifySubGraphChanged(Stack<Node> nodeHierarchy, NodeChangeType changeType)
        {
            // Each level pushes itself, so the array holds this node first and the changed node
            // last. C changed under B under A gives [B,C] at B and [A,B,C] at A.
            nodeHierarchy.Push(this);

            if (SubGraphChanged != null)
            {
                SubGraphChanged(nodeHierarchy.ToArray(), changeType);
            }

            if (_parents != null)
            {
                foreach (Node parent in _parents)
                {
                    if (parent != null)
                    {
                        // Each parent gets its own copy so that sibling branches do not see each
                        // other's pushes. Reversing before building the new stack keeps the same
                        // top-first order.
                        parent.NotifySubGraphChanged(new Stack<Node>(nodeHierarchy.ToArray().Reverse()), changeType);
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the node's children, at every level, that their parent(s) have changed
        /// </summary>
        public virtual void NotifyParentsChanged()
        {
            // The base only cascades to descendants; overrides are where a node reacts.
            if (_children != null)
            {
                foreach (Node child in _children)
                {
                    if (child != null)
                    {
                        child.NotifyParentsChanged();
                    }
                }
            }
        }

        #region IServiceProvider Members

        public virtual object GetService(Type serviceType)
        {
            if (ServiceProvider != null)
            {
                object returnService = ServiceProvider.GetService(serviceType);

                if (returnService != null)
                {
                    return returnService;
                }
            }

            //Go up the node graph chain searching for another service that can return
            //the requested service type
            if (_parents.Count > 0)
            {
                // The lookup climbs through the first parent only, so for a shared node the result
                // depends on which link was made first.
                return _parents[0].GetService(serviceType);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Can this generic node be moved?
        /// </summary>
        [Browsable(false)]
        public virtual bool ChildrenCanBeMoved
        {
            get
            {
                return false;
            }
        }

        [Browsable(false)]
        /// <summary>
        /// Returns true if the node is a child of more than one parent
        /// </summary>
        public bool IsShared
        {
            get
            {
                // Only direct parents are counted; IsSharedAtAnyLevel also looks further up.
                return _parents.Count > 1;
            }
        }

        [Browsable(false)]
        public bool IsSharedAtAnyLevel
        {
            get
            {
                //Basic cases
                if (_parents.Count == 0)
                    return false;

                // A root node is never shared.
                if (this.IsShared)
                    return true;

                //If this node isn't shared then check the one rule of not sharing.  All parents can only have up to one link to a parent
                //or less a partial tree is considered shared.
                return _parents[0].IsSharedAtAnyLevel;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Support for visualization of any hierarchy

        /// <summary>
        /// Pass in a formatter that will take care of writing custom lines of text about each node
        /// </summary>
        /// <param name="formatter"></param>
        public virtual void Specify(IGraphRenderer formatter)
        {
            // The base falls back to the renderer's unsupported-control output; node types with
            // their own rendering override this method.
            formatter.RenderUnsupportedControl(this);
        }

        #endregion
    }
}
