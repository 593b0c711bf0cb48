using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility.MultiSelectTreeView;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Base for tree nodes bound to a tree view. Each node holds a name, a parent, a child
    /// collection and expanded, selected and filter-match flags, and raises PropertyChanged when
    /// any of them changes. A node subscribes to each child's LocalOrDescendantPropertyChanged as
    /// the child is added, so a change anywhere is re-raised by every ancestor up to the top, still
    /// carrying the original sender. SelectedNodes walks Parent upward until it reaches a node
    /// whose GetSelectedNodes is set. FilterUsingCriteria matches a sequence of search terms
    /// against successive levels of names, and marks matching paths and their ancestors visible and
    /// expanded.
    /// </summary>
    public abstract class TreeNode : INotifyPropertyChanged, WpfUtility.MultiSelectTreeView.ITreeNode
    {
        #region Private Member Variables
        private bool _isExpanded;
        private bool _matchesCriteria = true;
        private bool _isSelected;
        /// <summary>
        /// Must be set on the topmost node before SelectedNodes is read anywhere below it, because
        /// lookup stops only at a node that has it.
        /// </summary>
        public Func<ICollection<TreeNode>> GetSelectedNodes;
        #endregion

        #region Constructors
        public TreeNode(string name, TreeNode parent)
        {
            Name = name;
            Nodes = new ObservableCollection<TreeNode>();
            // Subscribed before any child exists, so every child added later gets wired to
            // DescendantPropertyChanged.
            Nodes.CollectionChanged += ChildTreeNodesChanged;
            Parent = parent;
        }
        #endregion

        #region Public Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangedEventHandler LocalOrDescendantPropertyChanged;

        public event Action<TreeNode> SelectionChanged;

        public string Name { get; private set; }

        public abstract string ImageSource { get; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                SignalPropertyChanged(() => IsExpanded);
                // ImageSource is signalled as well because folder icons depend on IsExpanded.
                SignalPropertyChanged(() => ImageSource);
            }
        }

        public void CollapseAll()
        {
            IsExpanded = false;

            foreach (TreeNode childNode in Nodes)
            {
                childNode.CollapseAll();
            }
        }

        public void ExpandAll()
        {
            IsExpanded = true;

            foreach (TreeNode childNode in Nodes)
            {
                childNode.ExpandAll();
            }
        } 

        public int ChildCount { get { return Nodes.Count; } }

        public bool MatchesCriteria
        {
            get { return _matchesCriteria; }
            private set
            {
                _matchesCriteria = value; SignalPropertyChanged(() => MatchesCriteria);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Unchanged values raise nothing, which keeps listeners such as the selected-nodes
                // list from seeing repeats.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (SelectionChanged != null)
                        SelectionChanged(this);

                    SignalPropertyChanged(() => IsSelected);
                }
            }
        }

        public TreeNode Parent { get; private set; }

        public ObservableCollection<TreeNode> Nodes { get; private set; }

        /// <summary>
        /// Expands every ancestor so the node becomes visible, then selects it. The node itself is
        /// not expanded.
        /// </summary>
        public void InitializeAsSelected()
        {
            TreeNode node = Parent;
            while (node != null)
            {
                node.IsExpanded = true;
                node = node.Parent;
            }
            IsSelected = true;
        }

        /// <summary>
        /// Resets this node and its whole subtree to matching and collapsed.
        /// </summary>
        public void RemoveFiltering()
        {
            MatchesCriteria = true;
            IsExpanded = false;
            foreach (TreeNode node in Nodes)
            {
                node.RemoveFiltering();
            }
        } 
        #endregion

        #region Protected Methods
        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            // Raises both the ordinary notification and the bubbling event that ancestors listen
            // to.
            PropertyChanged.Notify(property);
            LocalOrDescendantPropertyChanged.Notify(property);
        } 
        #endregion

        #region Private Methods
        private void ChildTreeNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions change subscriptions.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TreeNode node in e.NewItems)
                {
                    node.LocalOrDescendantPropertyChanged += DescendantPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (TreeNode node in e.OldItems)
                {
                    node.LocalOrDescendantPropertyChanged -= DescendantPropertyChanged;
                }
            }
        }
        #endregion

        /// <summary>
        /// Example: for the terms net and ip, a node Network matches net at index 0, which is not
        /// the last term, so its children are tested against ip. A child IpAddress matches the last
        /// term, and it and its subtree become visible. A node Audio does not match net, so its
        /// children are tested against net instead.
        /// </summary>
        public virtual bool FilterUsingCriteria(string[] searchCriteria, int index)
        {
            // Each pair of dots becomes one dot before matching, so a.. b becomes a. b.
            var regEx = new Regex(@"\.\.");
            string processedCriteria = regEx.Replace(searchCriteria[index], ".");
            // A culture-aware, case-insensitive substring test against Name.
            if (System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(Name, processedCriteria, System.Globalization.CompareOptions.IgnoreCase) >= 0)
            {
                if (index == searchCriteria.Length - 1)
                {
                    MatchesCriteria = true;
                    IsExpanded = true;
                    SetChildrenVisibility(true);
                    return true;
                }
                // The index is incremented in place, so when the name matched, the fallback below
                // tests the children against the next term again rather than the current one.
                if (FilterChildren(searchCriteria, ++index))
                {
                    MatchesCriteria = true;
                    IsExpanded = true;
                    return true;
                }
            }
            // Reached when the name did not match, or when it matched but no child matched the
            // next term.
            if (FilterChildren(searchCriteria, index))
            {
                MatchesCriteria = true;
                IsExpanded = true;
                return true;
            }

            // Nothing here or below matched, so the node is hidden and collapsed. Its children
            // have already been marked by their own calls.
            MatchesCriteria = false;
            IsExpanded = false;
            return false;
        }

        public ICollection<TreeNode> SelectedNodes
        {
            get
            {
                if (GetSelectedNodes != null)
                {
                    return GetSelectedNodes();
                }

                // Recurses up the Parent chain until a node that has GetSelectedNodes returns the
                // shared list.
                return Parent.SelectedNodes;
            }
        }

        private bool FilterChildren(string[] searchCriteria, int index)
        {
            var filterChildren = false;
            foreach (TreeNode node in Nodes)
            {
                // Every child is tested, with no early exit, so each child's MatchesCriteria is
                // updated.
                if (node.FilterUsingCriteria(searchCriteria, index))
                {
                    MatchesCriteria = filterChildren = true;
                }
            }
            return filterChildren;
        }

        private void SetChildrenVisibility(bool isVisible)
        {

            // Used after the last term matches, so every descendant of the matching node is shown
            // whatever its name.
            foreach (TreeNode node in Nodes)
            {
                node.MatchesCriteria = isVisible;
                node.SetChildrenVisibility(isVisible);
            }
        }

        /// <summary>
        /// Overrides must call this base method, or changes stop bubbling past that node.
        /// </summary>
        protected virtual void DescendantPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (LocalOrDescendantPropertyChanged != null)
                LocalOrDescendantPropertyChanged(sender, e);
        }
    }
}
