/*
 * Base class for every node in the tool tree. It holds the parent link, an observable list of
 * children, the selection and expansion state, and command hooks for create, delete, share,
 * import, move and insert that subclasses enable by overriding a flag and its method. The display
 * name comes from a delegate, so it is read fresh on every access. Property changes are raised on
 * both PropertyChanged and LocalOrDescendantPropertyChanged, and each parent subscribes to the
 * latter on children as they enter ChildNodes, so a change anywhere bubbles up through every
 * ancestor. Removing a child deselects, unhooks and disposes it, and disposing a node disposes its
 * children recursively.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.WpfUtility.MultiSelectTreeView;
#endregion

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class ToolTreeNode : INotifyPropertyChanged, IDisposable, ITreeNode
    {
        #region Constructor
        /// <summary>
        /// The parent is fixed for the node's lifetime. The collection handler is hooked before any
        /// child can be added, so every child is linked for bubbling.
        /// </summary>
        public ToolTreeNode(Func<string> displayNameProvider, string imageSource, ToolTreeNode parent)
        {
            _displayNameProvider = displayNameProvider;
            _imageSource = imageSource;
            _parent = parent;
            _childNodes = new ObservableCollection<ToolTreeNode>();
            _childNodes.CollectionChanged += ChildTreeNodesChanged;
        }

        #endregion
        #region Fields
        private readonly Func<string> _displayNameProvider;
        private readonly string _imageSource;
        private readonly ToolTreeNode _parent;
        private ObservableCollection<ToolTreeNode> _childNodes;
        private bool _isSelected;
        private bool _isExpanded;
        #endregion
        #region Public interface
        #region Methods
        #region Dispose

        /// <summary>
        /// Unhooks from the collection first, then unhooks and disposes each child, which repeats
        /// down the subtree. The children stay in the collection.
        /// </summary>
        public virtual void Dispose()
        {
            _childNodes.CollectionChanged -= ChildTreeNodesChanged;

            foreach (var childNode in _childNodes)
            {
                childNode.LocalOrDescendantPropertyChanged -= DescendantPropertyChanged;
                childNode.Dispose();
            }
        }
        #endregion Dispose

        #region Validating

        /// <summary>
        /// Raised after IsSelected changes and after OnSelectionChanged has run.
        /// </summary>
        public event Action<ToolTreeNode> SelectionChanged;

        #endregion  Validating
        #endregion Methods
        #region Properties
        #region PropertyChnaged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Carries this node's own changes plus those forwarded from any descendant. Forwarded
        /// events keep the sender from the original raise.
        /// </summary>
        public event PropertyChangedEventHandler LocalOrDescendantPropertyChanged;

        #endregion
        public virtual string Name
        {
            get { return _displayNameProvider(); }
        }

        public int ChildCount
        {
            get { return ChildNodes.Count; }
        }

        public virtual ImageSource ImageSource
        {
            get { return new BitmapImage(new Uri(_imageSource, UriKind.Relative)); }
        }

        public virtual string ToolTip
        {
            get { return null; }
        }

        public bool MatchesCriteria
        {
            get { return true; }
        }

        public virtual string CreateNewCommandToolTip
        {
            get { return "Add new sub item"; }
        }

        public virtual string CreateNewCommandImage
        {
            get { return "/ToolKit;component/Images/AddPage.png"; }
        }

        public virtual bool IsCreateNewSupported { get { return true; } }

        public virtual void CreateNewSubItem() { }

        public virtual bool IsSharingSupported { get { return false; } }

        public virtual void Share() { }

        /// <summary>
        /// Defaults to the parent's answer, so a child is deletable when its branch root allows it.
        /// Nodes without a parent must override it, since Parent is dereferenced.
        /// </summary>
        public virtual bool IsDeleteSupported { get { return Parent.IsDeleteSupported; } }

        public virtual void Delete(ToolTreeNode node) { }

        public virtual bool IsCreateSharedCopySupported { get { return false; } }

        public virtual void CreateSharedCopy() { }

        public virtual bool IsImportViewsSupported { get { return false; } }

        public virtual void ImportViews() { }

        public virtual bool IsMoveUpSupported { get { return true; } }

        public virtual void MoveUp(ToolTreeNode node) { }

        public virtual bool IsMoveDownSupported { get { return true; } }

        public virtual void MoveDown(ToolTreeNode node) { }

        public virtual bool IsInsertBeforeSupported { get { return false; } }

        public virtual void InsertBefore(ToolTreeNode node) { }

        public virtual bool IsInsertAfterSupported { get { return false; } }

        public virtual void InsertAfter(ToolTreeNode node) { }

        public virtual bool IsShared { get { return false; } }

        public ToolTreeNode Parent { get { return _parent; } }

        public ObservableCollection<ToolTreeNode> ChildNodes { get { return _childNodes; } }

        /// <summary>
        /// Passes the operation up the parent chain until an ancestor overrides this method. At the
        /// root, without an override, it goes nowhere.
        /// </summary>
        public virtual void AddChangeOperation(IChangeOperation changeOperation)
        {
            Parent?.AddChangeOperation(changeOperation);
        }

        /// <summary>
        /// Builds a new list on each read, holding only direct children that are selected, in child
        /// order.
        /// </summary>
        public List<ToolTreeNode> SelectedChildren
        {
            get
            {
                var result = new List<ToolTreeNode>();
                foreach (var childNode in ChildNodes)
                {
                    if (childNode.IsSelected)
                    {
                        result.Add(childNode);
                    }
                }
                return result;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Setting the same value does nothing. Otherwise the subclass hook runs first,
                // then SelectionChanged, then the property notification.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnSelectionChanged();

                SelectionChanged?.Invoke(this);
                SignalPropertyChanged(() => IsSelected);
            }
        }
        
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                // Expanding also expands the parent, which recurses up to the root, so an expanded
                // node is never hidden under a collapsed ancestor. Collapsing leaves ancestors
                // alone.
                if (Parent != null && _isExpanded)
                {
                    Parent.IsExpanded = true;
                }

                SignalPropertyChanged(() => IsExpanded);
                SignalPropertyChanged(() => ImageSource);
            }
        }
        #endregion Properties

        #region Methodes
        /// <summary>
        /// Collapses this node first, then each subtree, depth first.
        /// </summary>
        public void CollapseAll()
        {
            IsExpanded = false;

            foreach (var childNode in _childNodes)
            {
                childNode.CollapseAll();
            }
        }

        public void ExpandAll()
        {
            IsExpanded = true;

            foreach (var childNode in _childNodes)
            {
                childNode.ExpandAll();
            }
        }

        /// <summary>
        /// Expands every ancestor from the parent upward before selecting, so the selected node is
        /// visible.
        /// </summary>
        public void InitializeAsSelected()
        {
            for (var node = Parent; node != null; node = node.Parent)
            {
                node.IsExpanded = true;
            }

            IsSelected = true;
        }

        #endregion Methodes

        /// <summary>
        /// Re-signals Name through the whole subtree so every delegate-based name is re-read.
        /// </summary>
        public void LocalizationOrCultureChanged()
        {
            SignalPropertyChanged(() => Name);

            foreach (var childNode in _childNodes)
            {
                childNode.LocalizationOrCultureChanged();
            }
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Raises both events. LocalOrDescendantPropertyChanged reaches the parent's
        /// DescendantPropertyChanged, which raises it again, so the change climbs every level.
        /// </summary>
        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged?.Notify(property);
            LocalOrDescendantPropertyChanged?.Notify(property);
        }

        protected abstract void OnSelectionChanged();

        /// <summary>
        /// Forwards only on LocalOrDescendantPropertyChanged, not on PropertyChanged, so an
        /// ancestor's own bindings aren't told about descendant changes.
        /// </summary>
        protected virtual void DescendantPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LocalOrDescendantPropertyChanged?.Invoke(sender, e);
        }

        #endregion
        #region Event handlers
        /// <summary>
        /// Handles only Add and Remove. Replace, Move and Reset leave the subscriptions unchanged.
        /// </summary>
        private void ChildTreeNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ToolTreeNode childNode in e.NewItems)
                {
                    childNode.LocalOrDescendantPropertyChanged += DescendantPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ToolTreeNode childNode in e.OldItems)
                {
                    // Deselected before being unhooked and disposed, so SelectionChanged listeners
                    // see it leave the selection.
                    childNode.IsSelected = false;
                    childNode.LocalOrDescendantPropertyChanged -= DescendantPropertyChanged;
                    childNode.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// By default just passes the notification to every child, depth first.
        /// </summary>
        public virtual void UserSelectionInDesignerChanged()
        {
            foreach (var childTreeNode in ChildNodes)
            {
                childTreeNode.UserSelectionInDesignerChanged();
            }
        }
    }
}
