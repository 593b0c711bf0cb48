/*
 * Turns a view's graph into a smaller tree for WPF binding. The tree keeps only the branches that
 * lead to offline editor buttons. Setting CurrentView rebuilds the tree: pages become the root
 * items of this collection, and under them go switchable-panel groups, their panels, generic
 * containers and the button leaves. Whole subtrees are built recursively before being attached.
 * Afterwards, the view's SubGraphChanged event keeps the tree current. A button that is added gets
 * its path found or created one level at a time. A removal deletes the matching node and then
 * prunes every ancestor it leaves empty. Each node reads its name through a delegate and re-raises
 * Name whenever its graph node reports any property change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    using SwitchablePanel = Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanel;
    /// <summary>
    /// The class provides the logic to take the graph tree structure and turn it into one that can be used by the wpf controls more easily (in particular,
    /// if you check the size of the container panel adapter you'll find it's really really huge and has all these people in it that it doesn't have to be huge 
    /// and have these people in it for the UI to work which means performence could be helped by doing this extraction). This isn't the exact same thing as the
    /// SettingsEditorImplementationTree because although this part can be used as the node of the SEI panel if the SEI panel was re-implemented using it this new tree
    /// has nothing to do with share nodes since SEI doesn't support those
    /// </summary>
    public class OfflineSettingsEditorTree : ObservableCollection<OfflineSettingsEditorTreeNode>, IDisposable
    {
        /// <summary>
        /// Icon paths given to nodes as ImageSource, chosen by the kind of graph node mirrored;
        /// generic container nodes get null instead of an icon.
        /// </summary>
        public const string PageImageSource = "/ToolKit;component/Images/Page.png";
        public const string SwitchablePanelsImageSource = "/ToolKit;component/Images/Panels.png";
        public const string SwitchablePanelImageSource = "/ToolKit;component/Images/Panel.png";
        public const string OnlineViewImageSource = "/ToolKit;component/Images/ToolKit 16x16.png";
        public const string SettingsViewImageSource = "/ToolKit;component/Images/ToolKitDoc.png";

        #region Member Variables
        /// <summary>
        /// View whose pages are mirrored; the SubGraphChanged subscription is always made on this
        /// instance and removed from it before it is replaced or dropped.
        /// </summary>
        private BaseView _currentView;
        #endregion

        /// <summary>
        /// Assigning through the property builds the tree at once, so the view must not be null,
        /// because the setter reads its Pages.
        /// </summary>
        public OfflineSettingsEditorTree(BaseView currentView)
        {
            CurrentView = currentView;
        }

        /// <summary>
        /// Detaches from the view's change event and drops the view, so later graph changes no
        /// longer reach this tree.
        /// </summary>
        public void Dispose()
        {
            if(_currentView != null)
            {
                _currentView.SubGraphChanged -= ViewDescendantChanged;
                _currentView = null;
            }
        }

        public BaseView CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                // On a switch, the old nodes are cleared and the handler is removed first, so
                // events from the previous view cannot edit the new tree.
                if(_currentView != null)
                {
                    Clear();
                    _currentView.SubGraphChanged -= ViewDescendantChanged;
                }
                _currentView = value;
                // A page gets a root node only if at least one button lies somewhere beneath it;
                // its children are attached before the page node is added to the collection.
                foreach(Page page in _currentView.Pages)
                {
                    // The lambda reads page.Name on each request, so a renamed page shows its new
                    // name after the node's PropertyChanged fires.
                    OfflineSettingsEditorTreeNode newPageNode = new OfflineSettingsEditorTreeNode(() => page.Name.ToString(), page, PageImageSource);
                    var offlineEditorButtonNodes = GetOfflineEditorButtonNodes(page);
                    if(offlineEditorButtonNodes.Count > 0)
                    {
                        foreach(OfflineSettingsEditorTreeNode child in offlineEditorButtonNodes)
                        {
                            AddNode(child, newPageNode);
                        }
                        AddNode(newPageNode, null);
                    }
                }
                // Subscribed only after the initial build, so the handler always edits a fully
                // built tree.
                _currentView.SubGraphChanged += ViewDescendantChanged;
            }
        }

        /// <summary>
        /// Returns one populated node for each direct child of parentNode that leads to a button;
        /// attaching the returned nodes is left to the caller. For example, a switchable-panel
        /// descriptor with panels A (holding a button) and B (holding none) yields a single group
        /// node whose only child is A's node. Child types not tested below are skipped, and nothing
        /// beneath them is searched.
        /// </summary>
        private List<OfflineSettingsEditorTreeNode> GetOfflineEditorButtonNodes(Node parentNode)
        {
            List<OfflineSettingsEditorTreeNode> offlineEditorButtonNodeChildren = new List<OfflineSettingsEditorTreeNode>();
            foreach(Node graphNode in parentNode.Children)
            {
                // The tests are an else-if chain, so a node matching this test takes the group
                // branch even if it would also match a later test.
                if(graphNode is SwitchablePanelViewDescriptor)
                {
                    SwitchablePanelViewDescriptor switchablePanelViewDesc = graphNode as SwitchablePanelViewDescriptor;
                    List<OfflineSettingsEditorTreeNode> switchablePanelNodes = new List<OfflineSettingsEditorTreeNode>();
                    // Each panel is searched recursively, and a panel node is kept only when that
                    // search returns something.
                    foreach(var switchablePanel in switchablePanelViewDesc.Panels)
                    {
                        OfflineSettingsEditorTreeNode newSPNode = new OfflineSettingsEditorTreeNode(() => switchablePanel.DisplayName, switchablePanel, SwitchablePanelImageSource);
                        var offlineEditorButtonNodes = GetOfflineEditorButtonNodes(switchablePanel);
                        if(offlineEditorButtonNodes.Count > 0)
                        {
                            switchablePanelNodes.Add(newSPNode);
                            foreach(OfflineSettingsEditorTreeNode child in offlineEditorButtonNodes)
                            {
                                AddNode(child, newSPNode);
                            }
                        }
                    }
                    // A group node is created only when at least one of its panels was kept, so
                    // empty groups never appear.
                    if(switchablePanelNodes.Count > 0)
                    {
                        OfflineSettingsEditorTreeNode newSPsNode = new OfflineSettingsEditorTreeNode(() => switchablePanelViewDesc.DisplayName, switchablePanelViewDesc, SwitchablePanelsImageSource);
                        foreach(OfflineSettingsEditorTreeNode child in switchablePanelNodes)
                        {
                            AddNode(child, newSPsNode);
                        }
                        offlineEditorButtonNodeChildren.Add(newSPsNode);
                    }
                }
                else if(graphNode is IContainerControlDescriptor)
                {
                    // The container is searched first; a node for it is made only when the search
                    // finds a button below it.
                    List<OfflineSettingsEditorTreeNode> offlineEditorButtonNodes = GetOfflineEditorButtonNodes(graphNode);
                    if(offlineEditorButtonNodes.Count > 0)
                    {
                        IContainerControlDescriptor containerDescriptor = (IContainerControlDescriptor)graphNode;
                        OfflineSettingsEditorTreeNode newGenericNode = new OfflineSettingsEditorTreeNode(() => containerDescriptor.DisplayName, graphNode, null);
                        foreach(OfflineSettingsEditorTreeNode child in offlineEditorButtonNodes)
                        {
                            AddNode(child, newGenericNode);
                        }
                        offlineEditorButtonNodeChildren.Add(newGenericNode);
                    }
                }
                else if(graphNode is OfflineEditorButtonDescriptor)
                {
                    // A button is always a leaf: it is added without looking at its children.
                    OfflineEditorButtonDescriptor offlineEditorButtonDescriptor = graphNode as OfflineEditorButtonDescriptor;
                    offlineEditorButtonNodeChildren.Add(new OfflineEditorButtonTreeNode(offlineEditorButtonDescriptor));
                }
            }
            return offlineEditorButtonNodeChildren;
        }

        /// <summary>
        /// A null parent means a root item, which is added to this collection itself; otherwise the
        /// node goes into the parent's ChildNodes.
        /// </summary>
        private void AddNode(OfflineSettingsEditorTreeNode newNode, OfflineSettingsEditorTreeNode parent)
        {
            if(parent == null)
            {
                Add(newNode);
            }
            else
            {
                parent.ChildNodes.Add(newNode);
            }
        }

        /// <summary>
        /// nodeHierarchy is the path down to the changed node, and its last element is the node
        /// that was added or removed. AddChild and RemoveChild begin matching at element 1, so
        /// element 0 is never mirrored.
        /// </summary>
        private void ViewDescendantChanged(Node[] nodeHierarchy, NodeChangeType changeType)
        {
            switch(changeType)
            {
                case NodeChangeType.Added:

                    // Only the arrival of a button is mirrored; any other added node is ignored
                    // here.
                    if(!(nodeHierarchy[nodeHierarchy.Length - 1] is OfflineEditorButtonDescriptor))
                    {
                        return;
                    }
                    AddChild(nodeHierarchy);
                    break;
                case NodeChangeType.Removed:

                    // Every removal is passed on; RemoveChild returns quietly when the path is not
                    // in the tree.
                    RemoveChild(nodeHierarchy);
                    break;
            }
        }

        /// <summary>
        /// Walks the path from element 1, reusing or creating one node per step. For [view, page,
        /// group, panel, button], this finds or creates the page at the root, then the group under
        /// it, then the panel, and finally the button.
        /// </summary>
        private void AddChild(Node[] nodeHierarchy)
        {
            OfflineSettingsEditorTreeNode parentTreeNode = null;
            for(int treeNodeHierarchyIndex = 1; treeNodeHierarchyIndex < nodeHierarchy.Length; treeNodeHierarchyIndex++)
            {
                parentTreeNode = FindOrAdd(parentTreeNode, nodeHierarchy[treeNodeHierarchyIndex]);
            }
        }

        private OfflineSettingsEditorTreeNode FindOrAdd(OfflineSettingsEditorTreeNode parentNode, Node graphNode)
        {
            // At the root level the search runs over this collection, and deeper down it runs over
            // the parent's ChildNodes; nodes are matched by graph-node reference.
            OfflineSettingsEditorTreeNode returnNode = (parentNode == null) ? 
                this.FirstOrDefault(treeNode => treeNode.GraphNode == graphNode) :
                parentNode.ChildNodes.FirstOrDefault(treeNode => treeNode.GraphNode == graphNode);

            // The node types created here, and their icons, are the same as in the initial build,
            // so nodes added incrementally look like the ones built at the start.
            if(returnNode == null)
            {
                if(graphNode is Page)
                {
                    Page page = (Page)graphNode;
                    returnNode = new OfflineSettingsEditorTreeNode(() => page.Name.ToString(), page, PageImageSource);
                }
                else if(graphNode is SwitchablePanelViewDescriptor)
                {
                    SwitchablePanelViewDescriptor switchablePanelViewDesc = (SwitchablePanelViewDescriptor)graphNode;
                    returnNode = new OfflineSettingsEditorTreeNode(() => switchablePanelViewDesc.DisplayName, switchablePanelViewDesc, SwitchablePanelsImageSource);
                }
                else if(graphNode is SwitchablePanel)
                {
                    SwitchablePanel switchablePanel = (SwitchablePanel)graphNode;
                    returnNode = new OfflineSettingsEditorTreeNode(() => switchablePanel.DisplayName, switchablePanel, SwitchablePanelImageSource);
                }
                else if(graphNode is IContainerControlDescriptor)
                {
                    IContainerControlDescriptor containerDescriptor = (IContainerControlDescriptor)graphNode;
                    returnNode = new OfflineSettingsEditorTreeNode(() => containerDescriptor.DisplayName, graphNode, null);
                }
                else if(graphNode is OfflineEditorButtonDescriptor)
                {
                    returnNode = new OfflineEditorButtonTreeNode(graphNode as OfflineEditorButtonDescriptor);
                }
                // A newly made node is attached before it is returned, so the next step of
                // AddChild can search beneath it.
                AddNode(returnNode, parentNode);
            }
            return returnNode;
        }

        /// <summary>
        /// Matches the path level by level, pushing each tree node onto a stack. It then pops the
        /// target and removes it from its parent, moving upward while each parent is left with no
        /// children. For page P &gt; group G &gt; panel S &gt; button B, where B is the only
        /// button, S, G and P are emptied in turn and P leaves the root. If S held a second button,
        /// the walk would stop right after B is removed.
        /// </summary>
        private void RemoveChild(Node[] nodeHierarchy)
        {
            Stack<OfflineSettingsEditorTreeNode> childHierarchy = new Stack<OfflineSettingsEditorTreeNode>();
            OfflineSettingsEditorTreeNode treeNode = this.FirstOrDefault(tn => tn.GraphNode == nodeHierarchy[1]);

            // if the root doesn't exist (some error condition) then we're done
            if(treeNode == null)
            {
                return;
            }

            childHierarchy.Push(treeNode);
            // Each level is searched only among the children of the node found one level up,
            // starting from the root match.
            for(int i = 2; i < nodeHierarchy.Length; i++)
            {
                treeNode = treeNode.ChildNodes.FirstOrDefault(tn => tn.GraphNode == nodeHierarchy[i]);
                
                // if the sub-node doesn't exist (some error condition) then we're done
                if(treeNode == null)
                {
                    return;
                }
                childHierarchy.Push(treeNode);
            }

            OfflineSettingsEditorTreeNode removedNode = childHierarchy.Pop();
            while (childHierarchy.Count > 0)
            {
                treeNode = childHierarchy.Pop();
                treeNode.ChildNodes.Remove(removedNode);
                // A parent that still has other children stays, and pruning ends there.
                if (treeNode.ChildNodes.Count > 0)
                {
                    return;
                }
                removedNode = treeNode;
            }
            // Reached only when every ancestor was emptied, or when the path held just a root
            // node, in which case the loop never runs.
            Remove(removedNode);
        }
    }

    #region Tree Node Classes
    /// <summary>
    /// This class represents one node in the offline settings editor tree, the node is just the name of the thing it represents, when wpf is render nodes of this
    /// kind it takes out the property that specifies the name of the node and puts it in the box.
    /// </summary>
    public class OfflineSettingsEditorTreeNode : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Name source evaluated on every read of Name, so the label is never cached.
        /// </summary>
        private Func<string> _getName;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribes to the graph node's changes, so graphNode must not be null; Dispose removes
        /// this subscription.
        /// </summary>
        public OfflineSettingsEditorTreeNode(Func<string> getName, Node graphNode, string imageSource)
        {
            _getName = getName;
            GraphNode = graphNode;
            GraphNode.PropertyChanged += GraphNodeChanged;
            ImageSource = imageSource;
            ChildNodes = new ObservableCollection<OfflineSettingsEditorTreeNode>();
        }

        public void Dispose()
        {
            GraphNode.PropertyChanged -= GraphNodeChanged;
        }

        #region Propertys

        public string ImageSource { get; private set; }
        public string Name
        {
            get
            {
                return _getName();
            }
        }
        public Node GraphNode { get; private set; }
        public ObservableCollection<OfflineSettingsEditorTreeNode> ChildNodes { get; private set; }
        #endregion

        /// <summary>
        /// Any property change on the graph node, whichever property it is, is reported as a change
        /// to Name.
        /// </summary>
        private void GraphNodeChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(() => Name);
        }

        #region NotifyPropertyChange
        /// <summary>
        /// All view models need to implement the Notify property changed to get desired event behavior.
        /// </summary>
        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion
    }

    /// <summary>
    /// Leaf node for a button, labelled with the button's text and always given the fixed button
    /// icon.
    /// </summary>
    public class OfflineEditorButtonTreeNode : OfflineSettingsEditorTreeNode
    {
        public const string OfflineEditorButtonImageSource = "/ToolKit;component/Images/OfflineEditorButton.png";
        public OfflineEditorButtonTreeNode(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor) : 
            base(() => offlineEditorButtonDescriptor.ButtonText.ToString(), offlineEditorButtonDescriptor, OfflineEditorButtonImageSource)
        {
            // Kept as the typed descriptor, which avoids casting GraphNode back to the button
            // type.
            OfflineEditorButtonDescriptor = offlineEditorButtonDescriptor;
        }

        public OfflineEditorButtonDescriptor OfflineEditorButtonDescriptor { get; private set; }
    }
    #endregion
}
