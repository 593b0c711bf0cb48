/*
 * Builds the tree of places where a designer element can be shared, with one top-level view node
 * per view and that view's pages beneath it. Sharing a graph Node walks each page fully:
 * switchable panels and their panels, container controls that can parent the node, and offline
 * editor buttons with their own pages. Sharing a Page keeps only the branches that lead to offline
 * editor buttons, and a page appears only if it has such a branch. The Node walk attaches each
 * node as soon as it is created. The Page walk builds detached lists from the bottom up and
 * attaches them only once they are known to be non-empty. AddNode puts parentless nodes into this
 * collection and all others into their parent's ChildNodes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    using SwitchablePanel = Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanel;
    public class SharingTree : ObservableCollection<SharingTreeNode>
    {
        #region Constructors
        public SharingTree(IEnumerable<BaseView> views, Node sharedNode)
        {
            foreach (BaseView currentView in views)
            {
                var currentViewSharingTreeNode = new ViewSharingTreeNode(currentView, sharedNode);
                // View nodes are added first, and in this constructor every page is added under
                // its view.
                AddNode(currentViewSharingTreeNode, null);

                foreach (Page currentPage in currentView.Pages)
                {
                    var pageSharingTreeNode = new ContainerSharingTreeNode(currentPage, sharedNode);
                    AddNode(pageSharingTreeNode, currentViewSharingTreeNode);
                    // Walks the page's children recursively through the Node overloads below.
                    AddContainerNodes(pageSharingTreeNode, sharedNode);
                }
            }
        }

        public SharingTree(IEnumerable<BaseView> views, Page sharedPage)
        {
            foreach (BaseView currentView in views)
            {
                var currentViewSharingTreeNode = new ViewSharingTreeNode(currentView, sharedPage);
                // The view node is added even when none of its pages end up beneath it.
                AddNode(currentViewSharingTreeNode, null);

                foreach (Page currentPage in currentView.Pages)
                {
                    var pageSharingTreeNode = new ContainerSharingTreeNode(currentPage, sharedPage);
                    // The page itself is passed as the starting Node, so the search covers
                    // everything nested in it.
                    List<SharingTreeNode> offlineEditorButtonNodes = GetOfflineEditorButtonNodes(currentPage, sharedPage);
                    if (offlineEditorButtonNodes.Count > 0)
                    {
                        foreach (SharingTreeNode offlineEditorButtonNode in offlineEditorButtonNodes)
                        {
                            AddNode(offlineEditorButtonNode, pageSharingTreeNode);
                        }

                        // The page node is attached only after its branches, and pages without any
                        // reachable offline editor button are left out.
                        AddNode(pageSharingTreeNode, currentViewSharingTreeNode);
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        private void AddContainerNodes(SharingTreeNode parentNode, Node sharedNode)
        {
            // A switchable panel view is tested first, so it takes the panel path even if it also
            // implements IContainerControlDescriptor. Children of any other kind are skipped, as
            // is the shared button itself.
            foreach (Node childNode in parentNode.GraphNode.Children)
            {
                if (childNode is SwitchablePanelViewDescriptor)
                {
                    AddSwitchablePanel(parentNode, childNode as SwitchablePanelViewDescriptor, sharedNode);
                }
                else if (childNode is IContainerControlDescriptor)
                {
                    AddContainerControl(parentNode, childNode as IContainerControlDescriptor, sharedNode);
                }
                else if (childNode is OfflineEditorButtonDescriptor && sharedNode != childNode)
                {
                    AddOfflineEditorButton(parentNode, childNode as OfflineEditorButtonDescriptor, sharedNode);
                }
            }
        }

        private void AddSwitchablePanel(SharingTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDesc, Node sharedNode)
        {
            // The panel view node is added before the checks below. The shared panel view, or one
            // that the shared descriptor reports as containing, therefore appears without its
            // panels, and nothing inside it is offered.
            var switchablePanelViewDescriptorShareTreeNode = new ContainerSharingTreeNode(switchablePanelViewDesc, sharedNode);
            AddNode(switchablePanelViewDescriptorShareTreeNode, parentNode);

            if (sharedNode == switchablePanelViewDesc)
            {
                return;
            }

            if (sharedNode is SwitchablePanelViewDescriptor &&
                ((SwitchablePanelViewDescriptor)sharedNode).Contains(switchablePanelViewDesc))
            {
                return;
            }

            // Each panel is then walked through AddContainerNodes again, recursing as deep as
            // panels nest.
            foreach (SwitchablePanel panel in switchablePanelViewDesc.Panels)
            {
                var panelSharingTreeNode = new ContainerSharingTreeNode(panel, sharedNode);
                AddNode(panelSharingTreeNode, switchablePanelViewDescriptorShareTreeNode);
                AddContainerNodes(panelSharingTreeNode, sharedNode);
            }
        }

        private void AddContainerControl(SharingTreeNode parentNode, IContainerControlDescriptor containerDesc, Node sharedNode)
        {
            // A container that cannot parent the shared node is dropped together with everything
            // inside it, so nothing nested in it is offered.
            if (containerDesc.CanParent(sharedNode) == false)
            {
                return;
            }

            var containerSharingTreeNode = new ContainerSharingTreeNode(containerDesc, sharedNode);
            AddNode(containerSharingTreeNode, parentNode);
            AddContainerNodes(containerSharingTreeNode, sharedNode);
        }

        private void AddOfflineEditorButton(SharingTreeNode parentNode, OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, Node sharedNode)
        {
            // The button's own pages are walked the same way as view pages, so content inside
            // editor pages is offered too.
            var offlineEditorButtonSharingTreeNode = new OfflineEditorButtonSharingTreeNode(offlineEditorButtonDescriptor, sharedNode);
            AddNode(offlineEditorButtonSharingTreeNode, parentNode);
            foreach (Page page in offlineEditorButtonDescriptor.Pages)
            {
                var pageSharingTreeNode = new ContainerSharingTreeNode(page, sharedNode);
                AddNode(pageSharingTreeNode, offlineEditorButtonSharingTreeNode);
                AddContainerNodes(pageSharingTreeNode, sharedNode);
            }
        }

        /// <summary>
        /// Recursive function that returns list of sharable items for a shared page for offline editor buttons
        /// </summary>
        /// <param name="parentNode">Parent node</param>
        /// <param name="sharedPage">Page that is being shared</param>
        /// <returns>List of shareable items</returns>
        private List<SharingTreeNode> GetOfflineEditorButtonNodes(Node parentNode, Page sharedPage)
        {
            // Nodes returned here are not yet attached to anything; each caller adds them under
            // its own node. This method and the overloads below call one another to reach every
            // depth.
            var shareTreeNodes = new List<SharingTreeNode>();
            foreach (Node childNode in parentNode.Children)
            {
                if (childNode is SwitchablePanelViewDescriptor)
                {
                    AddSwitchablePanel(parentNode, childNode as SwitchablePanelViewDescriptor, shareTreeNodes, sharedPage);
                }
                else if (childNode is IContainerControlDescriptor)
                {
                    AddContainerControl(parentNode, childNode, shareTreeNodes, sharedPage);
                }
                else if (childNode is OfflineEditorButtonDescriptor && sharedPage.IsParentOf(childNode) == false)
                {
                    AddOfflineEditorButton(parentNode, childNode as OfflineEditorButtonDescriptor, shareTreeNodes, sharedPage);
                }
            }

            return shareTreeNodes;
        }

        private void AddSwitchablePanel(Node parentNode, SwitchablePanelViewDescriptor switchablePanelViewDesc, List<SharingTreeNode> buttonNodes, Page sharedPage)
        {
            // Created up front but attached only if at least one panel leads to a button.
            var switchablePanelViewDescriptorShareTreeNode = new ContainerSharingTreeNode(switchablePanelViewDesc, sharedPage);

            List<SharingTreeNode> panelNodes = new List<SharingTreeNode>();
            foreach (SwitchablePanel panel in switchablePanelViewDesc.Panels)
            {
                List<SharingTreeNode> childNodes = new List<SharingTreeNode>();
                // Each panel is searched recursively, and a panel node is made only when something
                // below it qualifies.
                childNodes.AddRange(GetOfflineEditorButtonNodes(panel, sharedPage));
                if (childNodes.Count > 0)
                {
                    var panelSharingTreeNode = new ContainerSharingTreeNode(panel, sharedPage);
                    panelNodes.Add(panelSharingTreeNode);
                    foreach (SharingTreeNode panelChildNode in childNodes)
                    {
                        AddNode(panelChildNode, panelSharingTreeNode);
                    }
                }
            }

            if (panelNodes.Count > 0)
            {
                // The panel view node joins the caller's list, and its qualifying panels are
                // attached beneath it.
                buttonNodes.Add(switchablePanelViewDescriptorShareTreeNode);
                foreach (SharingTreeNode panelNode in panelNodes)
                {
                    AddNode(panelNode, switchablePanelViewDescriptorShareTreeNode);
                }
            }
        }

        private void AddContainerControl(Node parentNode, Node containerControlDesc, List<SharingTreeNode> buttonNodes, Page sharedPage)
        {
            List<SharingTreeNode> offlineEditorButtonNodes = GetOfflineEditorButtonNodes(containerControlDesc, sharedPage);
            if (offlineEditorButtonNodes.Count > 0)
            {
                // The cast holds because the caller routes only IContainerControlDescriptor
                // children here.
                var containerSharingTreeNode = new ContainerSharingTreeNode((IContainerControlDescriptor)containerControlDesc, sharedPage);
                foreach (SharingTreeNode offlineEditorButtonNode in offlineEditorButtonNodes)
                {
                    AddNode(offlineEditorButtonNode, containerSharingTreeNode);
                }

                buttonNodes.Add(containerSharingTreeNode);
            }
        }

        private void AddOfflineEditorButton(Node parentNode, OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, List<SharingTreeNode> buttonNodes, Page sharedPage)
        {
            // In the Page walk, a button becomes a plain SharingTreeNode labelled with its
            // ButtonText and is a leaf, since its pages are not walked.
            var offlineEditorButtonSharingTreeNode = new SharingTreeNode(offlineEditorButtonDescriptor.ButtonText.ToString(), offlineEditorButtonDescriptor, sharedPage);
            buttonNodes.Add(offlineEditorButtonSharingTreeNode);
        }

        private void AddNode(SharingTreeNode newNode, SharingTreeNode parent)
        {
            if (parent == null)
            {
                Add(newNode);
            }
            else
            {
                parent.ChildNodes.Add(newNode);
            }
        }
        #endregion
    }
}
