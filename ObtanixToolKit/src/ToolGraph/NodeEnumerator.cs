/*
 * Walks the direct children of one parent node that are of type T and pass an optional filter, in
 * child order, moving forward or backward. The matching children are gathered into a list when the
 * enumerator is built and are gathered again on every SubGraphChanged event from the parent. The
 * position is held as the current object, and its index is looked up in that list on each step.
 * Dispose detaches the enumerator from the parent's event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obtanix.ToolKit.ToolGraph
{
    public class NodeEnumerator<T> : IEnumerator<T>
    {
        /// <summary>
        /// Matching children in the parent's child order; Refresh replaces the whole list.
        /// </summary>
        private IList<object> _typedObjects;

        private Node _parent = null;
        /// <summary>
        /// Holding the object rather than an index keeps the position when a refresh shifts items;
        /// if the item is gone, CurrentIndex becomes -1.
        /// </summary>
        private object _current = null;

        private Func<T, bool> _matchesCriteria;

        public NodeEnumerator(Node parent, Func<T, bool> matchesCriteria = null)
        {
            _parent = parent;

            _matchesCriteria = matchesCriteria;
            _typedObjects = GetTypedObjects();

            _parent.SubGraphChanged += SubGraphChanged;
        }

        public void Dispose()
        {
            if (_parent != null)
            {
                _parent.SubGraphChanged -= SubGraphChanged;
                _parent = null;
            }
        }

        public T Current
        {
            get
            {
                return (_current != null) ? (T)_current : default(T);
            }
        }

        public int CurrentIndex
        {
            get
            {
                return _typedObjects.IndexOf(_current);
            }
        }

        public void SetCurrent(T current)
        {
            _current = current;
        }

        /// <summary>
        /// With [A,B,C] and current B, the index is 1 and 2 &lt; 3, so the current item becomes C;
        /// at C the test 3 &lt; 3 fails and the current item stays C.
        /// </summary>
        public bool MoveNext()
        {
            if (CurrentIndex + 1 < _typedObjects.Count)
            {
                _current = _typedObjects[CurrentIndex + 1];
                return true;
            }

            return false;
        }

        public bool MovePrevious()
        {
            if (CurrentIndex - 1 >= 0)
            {
                _current = _typedObjects[CurrentIndex - 1];
                return true;
            }

            return false;
        }

        public T PeekNext()
        {
            if (CurrentIndex + 1 < _typedObjects.Count)
                return (T)_typedObjects[CurrentIndex + 1];

            return default(T);
        }

        public T PeekPrevious()
        {
            if (CurrentIndex - 1 >= 0)
                return (T)_typedObjects[CurrentIndex - 1];

            return default(T);
        }

        /// <summary>
        /// A null current item gives CurrentIndex -1, so the next MoveNext selects the first item.
        /// </summary>
        public void Reset()
        {
            _current = null;
        }

        public void Refresh()
        {
            _typedObjects = GetTypedObjects();
        }

        // Given a parent node get the successors that are of the specified type.  These successors must
        // be immediate children.  (Can't have a Manual Mode with a child of a child.) The order of these
        // child halts will be the order they appear on the control screen.
        private IList<object> GetTypedObjects()
        {
            List<object> typedObjects = new List<object>();

            // Iterate through the parent node's direct children
            if (_parent != null)
            {
                foreach (Node childHalt in _parent.Children)
                {
                    if (childHalt is T)
                    {
                        // An unconstrained T cannot be cast from Node directly, so the cast goes
                        // through object.
                        if (_matchesCriteria == null || _matchesCriteria((T)(object)childHalt))
                        {
                            typedObjects.Add(childHalt);
                        }
                    }
                }
            }

            return typedObjects;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return this.Current; }
        }

        /// <summary>
        /// The parent raises this for changes anywhere below it, not only among its direct
        /// children, and each one rebuilds the whole list.
        /// </summary>
        void SubGraphChanged(Node[] nodeHierarchy, NodeChangeType changeType)
        {
            this.Refresh();
        }
    }
}
