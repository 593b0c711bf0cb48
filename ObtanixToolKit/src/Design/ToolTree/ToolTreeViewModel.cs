/*
 * Backs the tool tree view: it holds four root nodes from the factory, keeps a list of selected
 * nodes from IsSelected change events, and exposes command availability and command methods that
 * act on that list. Designer selection changes are forwarded to the roots and to the view nodes,
 * and culture or localization add-in changes to the roots. After each selection change it raises
 * PropertyChanged for every selection-dependent property so bound commands re-query. Dispose
 * removes the service and localization subscriptions and disposes the roots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class ToolTreeViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ObservableCollection<ToolTreeNode> _treeNodes = new ObservableCollection<ToolTreeNode>();
        private readonly ToolKitSelectionService _selectionService;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Selected nodes in the order their IsSelected changes arrived; only
        /// RootOrDescendantNodePropertyChanged updates it.
        /// </summary>
        private readonly List<ToolTreeNode> _selectedNodes = new List<ToolTreeNode>();

        /// <summary>
        /// Relays every property change raised by any root or its descendants.
        /// </summary>
        public event PropertyChangedEventHandler TreeNodePropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ToolTreeViewModel(ToolTreeFactory toolTreeFactory, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
        {
            _selectionService = selectionService;
            _userInteraction = userInteraction;

            // The order of these adds is the order of the roots in TreeNodes.
            _treeNodes.Add(toolTreeFactory.CreateToolPropertiesTreeNode());
            _treeNodes.Add(toolTreeFactory.CreateDevicesTreeNode());
            _treeNodes.Add(toolTreeFactory.CreateOnlineViewsTreeNode());
            _treeNodes.Add(toolTreeFactory.CreateSettingsEditorsTreeNode());

            foreach (var rootNode in _treeNodes)
            {
                rootNode.LocalOrDescendantPropertyChanged += RootOrDescendantNodePropertyChanged;
            }

            // The tree is synchronized with the designer's selections once at construction, after
            // the handler is in place.
            _selectionService.UserSelectionInDesignerChanged += UserSelectionInDesignerChanged;
            _selectionService.SynchronizeToolTreeWithDesignerSelections();

            // LocalizationProvider's events are static, so these subscriptions keep this view
            // model reachable until Dispose removes them.
            LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
        }

        public void Dispose()
        {
            _selectionService.UserSelectionInDesignerChanged -= UserSelectionInDesignerChanged;

            LocalizationProvider.CurrentCultureChanged -= CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged -= LocalizationAddInChanged;

            foreach (var rootTreeNode in _treeNodes)
            {
                rootTreeNode.Dispose();
            }
        }

        public ObservableCollection<ToolTreeNode> TreeNodes
        {
            get { return _treeNodes; }
        }

        /// <summary>
        /// Returns a new array on each read, so callers can iterate it while the selection changes.
        /// </summary>
        public ToolTreeNode[] SelectedItems
        {
            get { return _selectedNodes.ToArray(); }
        }

        public string CreateNewCommandToolTip
        {
            // A single selection shows that node's own tooltip; none or several fall back to
            // generic text.
            get { return SelectedItems.Length == 1 ? SelectedItems[0].CreateNewCommandToolTip : "Add new sub item"; }
        }

        public string CreateNewCommandImage
        {
            get { return SelectedItems.Length == 1 ? SelectedItems[0].CreateNewCommandImage : "/ToolKit;component/Images/AddPage.png"; }
        }

        public bool IsCreateNewSupported
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsCreateNewSupported; }
        }

        public void CreateNewSubItem()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].CreateNewSubItem();
            }
        }

        /// <summary>
        /// False if any selected node is a root (no parent) or refuses deletion; with nothing
        /// selected the loop does not run and the result is true.
        /// </summary>
        public bool IsDeleteSupported
        {
            get
            {
                foreach (var treeNode in SelectedItems)
                {
                    if (treeNode.Parent == null)
                    {
                        return false;
                    }

                    if (!treeNode.IsDeleteSupported)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Each node is deleted through its parent. The loop runs on a copy because each Delete can
        /// change the selection, for example by selecting the parent. It stops at the first node
        /// whose parent is null.
        /// </summary>
        public void DeleteSelectedItems()
        {
            if (IsDeleteSupported && ConfirmDelete())
            {
                var nodesCopy = new ToolTreeNode[SelectedItems.Length];
                SelectedItems.CopyTo(nodesCopy, 0);

                foreach (var treeNode in nodesCopy)
                {
                    if (treeNode.Parent == null)
                    {
                        return;
                    }

                    treeNode.Parent.Delete(treeNode);
                }
            }
        }

        /// <summary>
        /// Asks once, as soon as a selected node has children, and returns the user's answer; if no
        /// selected node has children it returns true without asking.
        /// </summary>
        private bool ConfirmDelete()
        {
            foreach (var node in SelectedItems)
            {
                if (node.ChildNodes.Count > 0)
                {
                    return _userInteraction.WarnUserYesNo(null, "The selected node(s) and all of its components will be permanently deleted. Are you sure you want to do this?");
                }
            }

            return true;
        }

        public bool IsImportViewsSupported
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsImportViewsSupported;}
        }

        public void ImportViews()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].ImportViews();
            }
        }

        public bool IsSharingSupported
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsSharingSupported; }
        }

        public void Share()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].Share();
            }
        }

        public bool IsCreateSharedCopySupported 
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsCreateSharedCopySupported; }
        }

        public void CreateSharedCopy()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].CreateSharedCopy();
            }
        }

        public bool IsInsertBeforeSupported 
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsInsertBeforeSupported; }
        }

        /// <summary>
        /// The parent performs the insertion, with the selected node as the anchor.
        /// </summary>
        public virtual void InsertBefore()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].Parent.InsertBefore(SelectedItems[0]);
            }
        }

        public bool IsInsertAfterSupported 
        {
            get { return SelectedItems.Length == 1 && SelectedItems[0].IsInsertAfterSupported; }
        }

        public virtual void InsertAfter()
        {
            if (SelectedItems.Length == 1)
            {
                SelectedItems[0].Parent.InsertAfter(SelectedItems[0]);
            }
        }

        /// <summary>
        /// True only if every selected node allows moving up; also true with nothing selected.
        /// </summary>
        public bool IsMoveUpSupported
        {
            get { return SelectedItems.FirstOrDefault(node => !node.IsMoveUpSupported) == null; }
        }

        /// <summary>
        /// Moves run per parent in the parent's own top-to-bottom order. If each call shifts a
        /// child by one slot, children selected at 2 and 3 go 2 to 1, then 3 to 2, staying adjacent
        /// and in order. The move flags are announced again since positions changed.
        /// </summary>
        public void MoveUp()
        {
            var selectionsByParentOrdered = GetCurrentSelectionsGroupedByParentAndOrdered();

            foreach (var parentAndChildList in selectionsByParentOrdered)
            {
                var parent = parentAndChildList.Key;

                foreach (var child in parentAndChildList.Value)
                {
                    parent.MoveUp(child);
                }
            }

            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveUpSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveDownSupported);
        }

        public bool IsMoveDownSupported
        {
            get { return SelectedItems.FirstOrDefault(node => !node.IsMoveDownSupported) == null; }
        }

        public void MoveDown()
        {
            var selectionsByParentOrdered = GetCurrentSelectionsGroupedByParentAndOrdered();

            foreach (var parentAndChildList in selectionsByParentOrdered)
            {
                var parent = parentAndChildList.Key;
                // Reversed so the lowest selected child moves first: children at 2 and 3 go 3 to
                // 4, then 2 to 3. Moving 2 first would put it in 3's slot before 3 itself moves.
                parentAndChildList.Value.Reverse();
                
                foreach (var child in parentAndChildList.Value)
                {
                    parent.MoveDown(child);
                }
            }

            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveUpSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveDownSupported);
        }

        /// <summary>
        /// Collapses every root, while ExpandAll expands only the selected nodes.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var node in _treeNodes)
            {
                node.CollapseAll();
            }
        }

        public void ExpandAll()
        {
            foreach (var node in SelectedItems)
            {
                node.ExpandAll();
            }
        }

        /// <summary>
        /// The first pass collects the distinct parents of the selected nodes. The second fills
        /// each parent's list from its ChildNodes that have IsSelected set, so each list follows
        /// tree order rather than selection order, which MoveUp and MoveDown rely on.
        /// </summary>
        private Dictionary<ToolTreeNode, List<ToolTreeNode>> GetCurrentSelectionsGroupedByParentAndOrdered()
        {
            var selectionsGroupedByParent = new Dictionary<ToolTreeNode, List<ToolTreeNode>>();

            foreach (var treeNode in SelectedItems)
            {
                if (!selectionsGroupedByParent.ContainsKey(treeNode.Parent))
                {
                    selectionsGroupedByParent.Add(treeNode.Parent, new List<ToolTreeNode>());
                }
            }

            foreach (var parentAndChildrenList in selectionsGroupedByParent)
            {
                foreach (var child in parentAndChildrenList.Key.ChildNodes)
                {
                    if (child.IsSelected)
                    {
                        parentAndChildrenList.Value.Add(child);
                    }
                }
            }

            return selectionsGroupedByParent;
        }

        /// <summary>
        /// Every event is relayed first. For IsSelected, the sender's current value decides whether
        /// it is added to or removed from the selection list, and then every selection-dependent
        /// property is announced.
        /// </summary>
        private void RootOrDescendantNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (TreeNodePropertyChanged != null) TreeNodePropertyChanged(sender, e);

            if (e.PropertyName.Equals("IsSelected"))
            {
                var rootNode = (ToolTreeNode) sender;
                if (rootNode.IsSelected)
                {
                    _selectedNodes.Add(rootNode);
                }
                else
                {
                    _selectedNodes.Remove(rootNode);
                }

                NotifySelectionChanged();
            }
        }

        /// <summary>
        /// Collects only direct children of the roots that are ViewTreeNode instances, into a new
        /// list on each read.
        /// </summary>
        private IEnumerable<ViewTreeNode> ViewTreeNodes
        {
            get
            {
                var viewNodes = new List<ViewTreeNode>();

                foreach (var rootTreeNode in _treeNodes)
                {
                    viewNodes.AddRange(rootTreeNode.ChildNodes.Where(rootChildNode => rootChildNode is ViewTreeNode).Cast<ViewTreeNode>());
                }

                return viewNodes;
            }
        }

        /// <summary>
        /// The roots are told first. Then each added path is offered to every view node, followed
        /// by each removed path for deselection; the same stack object goes to each view node in
        /// turn, so pops made by one are seen by the next.
        /// </summary>
        private void UserSelectionInDesignerChanged(ICollection<Stack<Node>> added, ICollection<Stack<Node>> removed)
        {
            foreach (var rootNode in _treeNodes)
            {
                rootNode.UserSelectionInDesignerChanged();
            }

            var viewNodes = ViewTreeNodes;

            foreach (var nodeStack in added)
            {
                foreach (var viewNode in viewNodes)
                {
                    viewNode.SynchronizeSelection(nodeStack);
                }
            }

            foreach (var nodeStack in removed)
            {
                foreach (var viewNode in viewNodes)
                {
                    viewNode.Deselect(nodeStack);
                }
            }
        }

        /// <summary>
        /// The culture argument is not read; each root refreshes itself.
        /// </summary>
        private void CurrentCultureChanged(CultureInfo obj)
        {
            foreach (var rootNode in _treeNodes)
            {
                rootNode.LocalizationOrCultureChanged();
            }
        }

        /// <summary>
        /// Same refresh as a culture change; the flag is not read.
        /// </summary>
        private void LocalizationAddInChanged(bool changed)
        {
            foreach (var rootNode in _treeNodes)
            {
                rootNode.LocalizationOrCultureChanged();
            }
        }

        /// <summary>
        /// Raised for every property whose value depends on the selection, so bound command states
        /// and text are read again.
        /// </summary>
        private void NotifySelectionChanged()
        {
            if (PropertyChanged != null) PropertyChanged.Notify(() => SelectedItems);
            if (PropertyChanged != null) PropertyChanged.Notify(() => CreateNewCommandToolTip);
            if (PropertyChanged != null) PropertyChanged.Notify(() => CreateNewCommandImage);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsCreateNewSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsDeleteSupported);

            if (PropertyChanged != null) PropertyChanged.Notify(() => IsCreateSharedCopySupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsSharingSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsImportViewsSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsInsertBeforeSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsInsertAfterSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsDeleteSupported);

            if (PropertyChanged != null) PropertyChanged.Notify(() => IsDeleteSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveUpSupported);
            if (PropertyChanged != null) PropertyChanged.Notify(() => IsMoveDownSupported);
        }
    }
}
