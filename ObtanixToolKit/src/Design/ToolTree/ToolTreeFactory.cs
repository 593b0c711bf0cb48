/*
 * Builds the designer's tree of view-model nodes from a tool's graph of descriptor nodes.
 * AddChildNodes walks a graph node's Children and hands each one to AddChildNode, which picks a
 * builder by the child's type, or by the parent's type for chart-like parents. Pages, switchable
 * panels and containers call back into AddChildNodes, so the tree is built depth first. Bar
 * charts, round gauges, trend charts, XY charts and the event status control first get fixed,
 * named collection nodes. Their children are then filed under those collections, which are found
 * again by name. Subclasses build the root sections and the concrete chart, panel and column nodes
 * through the abstract methods, and this class adds each returned node to its parent.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.Design.SwitchablePanel;
using Obtanix.ToolKit.Design.OfflineSettingsEditor;
using Obtanix.ToolKit.Design.ParameterGroup;
using Obtanix.ToolKit.Design.PlottingData;
using Obtanix.ToolKit.Design.Trending;
using Obtanix.ToolKit.Design.XYChart;
using Obtanix.ToolKit.Genset.GensetPerformancePanel;
using Obtanix.ToolKit.Design.ReferenceLine;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ContainerControls;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.OfflineSettingsEditor;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.GensetPerformancePanel;
using Obtanix.ToolKit.Design.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Design.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKit.Design.ToolTree
{
    using SwitchablePanel = Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanel;
    using ReferenceLine = Obtanix.ToolKit.Tool.ReferenceLine;
    /// <summary>Creates corresponding TreeNode structure (view model) for a given Tool (model).</summary>
    public abstract class ToolTreeFactory
    {
        #region Constants

        /// <summary>
        /// These names are used twice: once as the name of a collection node created under a bar
        /// chart or round gauge, and again to find that node with First when a child is filed.
        /// Changing one use without the other makes the lookup throw InvalidOperationException. The
        /// two reference-line constants hold the same text but serve different chart types.
        /// </summary>
        private const string BarChartBarsNodeName = "Bars";
        private const string BarChartThresholdsNodeName = "Thresholds";
        private const string BarChartReferenceLinesNodeName = "Reference Lines";
        private const string RoundGaugeReferenceLinesNodeName = "Reference Lines";

        #endregion

        #region Data Member

        /// <summary>
        /// Passed only to page, switchable panel view and offline editor button nodes; the other
        /// nodes built here don't receive it.
        /// </summary>
        private readonly ToolDocument _toolDocument;

        /// <summary>
        /// Passed to every node this class constructs directly, so all tree nodes share one
        /// selection service.
        /// </summary>
        private readonly ToolKitSelectionService _toolKitSelectionService;

        /// <summary>
        /// Handed to every node built here alongside the selection service.
        /// </summary>
        private readonly IUserInteraction _userInteraction;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// The four Create methods are not called within this class; they let a subclass produce
        /// the root sections of the tree.
        /// </summary>
        public abstract ToolPropertiesTreeNode CreateToolPropertiesTreeNode();

        public abstract DevicesTreeNode CreateDevicesTreeNode();

        public abstract OnlineViewsTreeNode CreateOnlineViewsTreeNode();

        public abstract SettingsEditorsTreeNode CreateSettingsEditorsTreeNode();

        /// <summary>
        /// The Get...SubNode methods only build a node: in every call in this class, the caller
        /// adds the returned node to the parent's ChildNodes itself.
        /// </summary>
        protected abstract SwitchablePanelTreeNode GetSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel);

        /// <summary>
        /// Called with a name and node type pair, such as the Bars constant with
        /// BarChartBarTreeNode. The returned node must report that name as its Name, because
        /// AddBarChartSubNode finds it by Name.
        /// </summary>
        protected abstract BarChartChildCollectionTreeNode GetBarChartChildCollectionSubNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType);

        protected abstract BarChartBarTreeNode GetBarSubNode(ToolTreeNode parentNode, BarChartDescriptor barChartDescriptor, Bar bar);

        protected abstract BarChartThresholdTreeNode GetBarChartThresholdSubNode(ToolTreeNode parentNode, Threshold threshold);

        /// <summary>
        /// Receives a Threshold rather than a reference line type: bar chart reference lines are
        /// Threshold objects that are not in the descriptor's Thresholds collection.
        /// </summary>
        protected abstract BarChartReferenceLineTreeNode GetBarChartReferenceLineSubNode(ToolTreeNode parentNode, Threshold threshold);

        protected abstract RoundGaugeChildCollectionTreeNode GetRoundGaugeChildCollectionSubNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parentNode, string name, Type childNodeType);

        protected abstract RoundGaugeReferenceLineTreeNode GetRoundGaugeReferenceLineSubNode(ToolTreeNode parentNode, ReferenceLine.ReferenceLine referenceLine);

        protected abstract TrendChartChildCollectionTreeNode GetTrendChartChildCollectionSubNode(ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType);

        protected abstract TrendChartPlotTreeNode GetTrendChartPlotSubNode(ToolTreeNode parentNode, Plot plot);

        protected abstract XYChartChildCollectionTreeNode GetXYChartChildCollectionSubNode(XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType);

        protected abstract XYChartDataSeriesTreeNode GetXYChartDataSeriesSubNode(ToolTreeNode parentNode, DataSeries dataSeries);

        /// <summary>
        /// Not called in this class. AddXYChartDataSeriesSubNode needs a child named "Data Points"
        /// under each data series node, and a collection node like this one is the kind that can
        /// hold that name.
        /// </summary>
        protected abstract XYChartDataSeriesChildCollectionTreeNode GetXYChartDataSeriesChildCollectionSubNode(DataSeries dataSeries, ToolTreeNode parentNode, string name, Type childNodeType);

        /// <summary>
        /// Gets the owning DataSeries as well as the point; the series is taken from the data
        /// series tree node's GraphNode.
        /// </summary>
        protected abstract XYChartDataPointTreeNode GetXYChartDataPointSubNode(ToolTreeNode parentNode, DataSeries dataSeries, DataPoint dataPoint);

        protected abstract EventStatusChildCollectionTreeNode GetEventStatusChildCollectionSubNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parentNode, string name, Type childNodeType);

        protected abstract EventStatusColumnTreeNode GetEventStatusColumnSubNode(ToolTreeNode parentNode, EventStatusColumn column);

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the shared services without checking them for null; every node built afterwards
        /// receives these same instances.
        /// </summary>
        public ToolTreeFactory(ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
        {
            _toolDocument = toolDocument;
            _toolKitSelectionService = selectionService;
            _userInteraction = userInteraction;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Lets subclasses give the same document to the nodes they return from the abstract
        /// factory methods.
        /// </summary>
        protected ToolDocument ToolDocument
        {
            get { return _toolDocument; }
        }

        protected IUserInteraction UserInteraction
        {
            get { return _userInteraction; }
        }

        protected ToolKitSelectionService ToolKitSelectionService
        {
            get { return _toolKitSelectionService; }
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>Adds the given sub node to the given parent.</summary>
        public void AddChildNode(ToolGraphTreeNode parentNode, Node childNode)
        {
            // Add BarChart sub-node classes 
            if(parentNode is BarChartTreeNode)
            {
                // Parents that own named collection nodes are checked first and skip the duplicate
                // test below; the child is filed under the matching collection. The descriptor
                // comes from the parent's GraphNode, so a bar chart node whose GraphNode is not a
                // BarChartDescriptor passes null on.
                AddBarChartSubNode((BarChartTreeNode)parentNode, parentNode.GraphNode as BarChartDescriptor, childNode);
            }

            // Add RoundGauge sub-node classes 
            else if(parentNode is RoundGaugeTreeNode)
            {
                AddRoundGaugeSubNode((RoundGaugeTreeNode)parentNode, childNode);
            }

            // Add TrendChart sub-node classes 
            else if(parentNode is TrendChartTreeNode)
            {
                AddTrendChartSubNode((TrendChartTreeNode)parentNode, childNode);
            }

            // Add XYChart sub-node classes 
            else if(parentNode is XYChartTreeNode)
            {
                AddXYChartSubNode((XYChartTreeNode)parentNode, childNode);
            }

            // Add XYChart Data Series sub-node classes 
            else if(parentNode is XYChartDataSeriesTreeNode)
            {
                // A data series node routes every child to its "Data Points" collection, and each
                // child is cast to DataPoint.
                AddXYChartDataSeriesSubNode((XYChartDataSeriesTreeNode)parentNode, childNode);
            }

            else if (parentNode.ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == childNode) == null)
            {
                // Reached only when no existing child of the parent has a GraphNode equal (==) to
                // this child, so adding a graph node that is already present does nothing. The
                // test casts each child it reaches to ToolGraphTreeNode, so the children of such a
                // parent must be of that type.
                if(childNode is Page)
                {
                    AddPage(parentNode, (Page)childNode);
                }
                else if(childNode is SwitchablePanelViewDescriptor)
                {
                    AddSwitchablePanelView(parentNode, childNode as SwitchablePanelViewDescriptor);
                }
                else if(childNode is SwitchablePanel)
                {
                    // A lone SwitchablePanel takes its view descriptor from the parent's
                    // GraphNode, which is null when the parent is not a switchable panel view.
                    AddSwitchablePanelSubNode(parentNode, parentNode.GraphNode as SwitchablePanelViewDescriptor, childNode as SwitchablePanel);
                }
                else if(childNode is IContainerControlDescriptor)
                {
                    // Order matters here: the container, button and chart branches come before the
                    // IControlDescriptor catch-all. A descriptor that also implements
                    // IControlDescriptor therefore still goes to its own builder.
                    AddContainerControl(parentNode, childNode as IContainerControlDescriptor);
                }
                else if(childNode is OfflineEditorButtonDescriptor)
                {
                    AddOfflineEditorButton(parentNode, childNode as OfflineEditorButtonDescriptor);
                }

                // Add BarChartDesc classes
                // The output tree has the "Bars" node; besides the "Bars" node there are Thresholds as children too.
                else if (childNode is BarChartDescriptor)
                {
                    AddBarChart(parentNode, childNode as BarChartDescriptor);
                }

                // Add RoundGaugePanelDesc classes
                else if (childNode is RoundGaugePanelDescriptor)
                {
                    AddRoundGauge(parentNode, childNode as RoundGaugePanelDescriptor);
                }

                // Add TrendChart classes
                else if (childNode is ITrendChartDescriptor)
                {
                    AddTrendChart(parentNode, childNode as ITrendChartDescriptor);
                }

                // Add XYChart classes
                // The output tree has the "Data Series" node.
                else if (childNode is XYChartViewDescriptor)
                {
                    AddXYChart(parentNode, childNode as XYChartViewDescriptor);
                }

                // Add EventStatus classes
                else if (childNode is EventStatusControlDescriptor)
                {
                    AddEventStatus(parentNode, childNode as EventStatusControlDescriptor);
                }

                // Add regular GridView sub-node classes
                else if (childNode is IControlDescriptor)
                {
                    // This catch-all leaf, unlike pages and containers, never calls AddChildNodes,
                    // so any children of such a descriptor get no nodes. A child that matches none
                    // of the branches is skipped without creating a node.
                    parentNode.ChildNodes.Add(new ToolGraphTreeNode(this, GetVisualAttributes(childNode), childNode, parentNode, _toolKitSelectionService, _userInteraction));
                }
            }
        }

        /// <summary>Adds sub nodes to the given parent</summary>
        public void AddChildNodes(ToolGraphTreeNode parentNode)
        {
            // Dispatches graph children in the order of Children, so the tree order follows the
            // model order. For ordinary parents, AddChildNode skips children already present, so
            // calling this again adds only new graph nodes; chart-like parents have no such check.
            foreach(Node subNode in parentNode.GraphNode.Children)
            {
                AddChildNode(parentNode, subNode);
            }
        }

        #endregion

        #region Private Methods

        private void AddPage(ToolGraphTreeNode parentNode, Page page)
        {
            PageTreeNode pageNode = new PageTreeNode(this, page, parentNode, _toolKitSelectionService, _toolDocument, _userInteraction);
            // The page node is attached before recursing, so the duplicate check in AddChildNode
            // runs against the page node's own, still empty, children.
            parentNode.ChildNodes.Add(pageNode);

            // Recursion makes nested controls, containers and charts on the page appear beneath
            // it.
            AddChildNodes(pageNode);
        }

        private void AddSwitchablePanelView(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDesc)
        {
            SwitchablePanelViewTreeNode switchablePanelViewNode = new SwitchablePanelViewTreeNode(this, switchablePanelViewDesc, parentNode, _toolKitSelectionService, _toolDocument, _userInteraction);
            parentNode.ChildNodes.Add(switchablePanelViewNode);

            // Panels are read from Panels rather than Children, and each panel then recurses into
            // its own Children through AddSwitchablePanelSubNode.
            foreach(SwitchablePanel panel in switchablePanelViewDesc.Panels)
            {
                AddSwitchablePanelSubNode(switchablePanelViewNode, switchablePanelViewDesc, panel);
            }
        }

        private void AddSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel)
        {
            SwitchablePanelTreeNode switchablePanelSubNode = GetSwitchablePanelSubNode(parentNode, switchablePanelViewDescriptor, switchablePanel);
            parentNode.ChildNodes.Add(switchablePanelSubNode);

            // Recursion walks the GraphNode.Children of the node the subclass returned, so that
            // node's GraphNode decides which controls appear under the panel.
            AddChildNodes(switchablePanelSubNode);

        }

        private void AddBarChart(ToolGraphTreeNode parentNode, BarChartDescriptor barChartDescriptor)
        {
            BarChartTreeNode barChartNode = new BarChartTreeNode(this, barChartDescriptor, parentNode, _toolKitSelectionService, _userInteraction);
            // The chart node is attached before its collections are built, so each collection node
            // receives a parent that is already in the tree.
            parentNode.ChildNodes.Add(barChartNode);

            // The three collection nodes are added before any child is filed, because
            // AddBarChartSubNode finds them with First, and First throws if no child has the
            // wanted name.
            barChartNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartNode, BarChartBarsNodeName, typeof(BarChartBarTreeNode)));
            barChartNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartNode, BarChartThresholdsNodeName, typeof(BarChartThresholdTreeNode)));
            barChartNode.ChildNodes.Add(GetBarChartChildCollectionSubNode(barChartDescriptor, barChartNode, BarChartReferenceLinesNodeName, typeof(BarChartReferenceLineTreeNode)));

            // For example, children Bar A, Threshold T1 (listed in Thresholds) and Threshold R1
            // (not listed) end up as Bars/A, Thresholds/T1 and Reference Lines/R1.
            foreach(Node subNode in barChartDescriptor.Children)
            {
                AddBarChartSubNode(barChartNode, barChartDescriptor, subNode);
            }
        }

        private void AddBarChartSubNode(BarChartTreeNode barChartNode, BarChartDescriptor barChartDescriptor, Node subNode)
        {

            // Add Bar sub-nodes
            if (subNode is Bar)
            {
                // Get Bars Node
                ToolTreeNode barsNode = barChartNode.ChildNodes.First(child => child.Name.Equals(BarChartBarsNodeName));

                // The bar's node is created with the Bars collection as its parent, not the chart
                // node, so the bar sits one level below the chart.
                BarChartBarTreeNode barSubNode = GetBarSubNode(barsNode, barChartDescriptor, (Bar) subNode);
                barsNode.ChildNodes.Add(barSubNode);

            }

            // Add Threshold sub-nodes
            else
            {
                // Every non-Bar child is treated as a Threshold, and any other type makes this
                // cast throw InvalidCastException. Whether it becomes a threshold or a reference
                // line depends only on Contains against the descriptor's Thresholds collection.
                Threshold threshold = (Threshold) subNode;

                // If the bar chart contains this threshold, Add it under the "Thresholds" node
                if (barChartDescriptor.Thresholds.Contains(threshold))
                {
                    // Get the Thresholds Node
                    ToolTreeNode thresholdsNode = barChartNode.ChildNodes.First(child => child.Name.Equals(BarChartThresholdsNodeName));

                    // Add the threshold to it
                    BarChartThresholdTreeNode barChartThresholdSubNode = GetBarChartThresholdSubNode(thresholdsNode, threshold);
                    thresholdsNode.ChildNodes.Add(barChartThresholdSubNode);
                }

                // Otherwise it's a Reference Line, Add it under the "Reference Lines" node
                else
                {
                    // Get the Reference Lines Node
                    ToolTreeNode referenceLinesNode = barChartNode.ChildNodes.First(child => child.Name.Equals(BarChartReferenceLinesNodeName));

                    // Add the reference line to it
                    BarChartReferenceLineTreeNode barChartReferenceLineSubNode = GetBarChartReferenceLineSubNode(referenceLinesNode, threshold);
                    referenceLinesNode.ChildNodes.Add(barChartReferenceLineSubNode);
                }
            }
        }
        
        private void AddRoundGauge(ToolGraphTreeNode parentNode, RoundGaugePanelDescriptor roundGaugePanelDescriptor)
        {
            RoundGaugeTreeNode roundGaugeNode = new RoundGaugeTreeNode(this, roundGaugePanelDescriptor, parentNode, _toolKitSelectionService, _userInteraction);
            parentNode.ChildNodes.Add(roundGaugeNode);

            // Round gauges have a single collection, and it must exist before the loop below
            // because AddRoundGaugeSubNode finds it by name.
            roundGaugeNode.ChildNodes.Add(GetRoundGaugeChildCollectionSubNode(roundGaugePanelDescriptor, roundGaugeNode, RoundGaugeReferenceLinesNodeName, typeof(RoundGaugeReferenceLineTreeNode)));

            foreach(Node subNode in roundGaugePanelDescriptor.Children)
            {
                AddRoundGaugeSubNode(roundGaugeNode, subNode);
            }
        }

        /// <summary>
        /// Every child of a round gauge is cast to ReferenceLine and placed under the Reference
        /// Lines collection; a child of any other type makes the cast throw.
        /// </summary>
        private void AddRoundGaugeSubNode(RoundGaugeTreeNode roundGaugeNode, Node subNode)
        {

            // Get Reference Lines Node
            ToolTreeNode referenceLinesNode = roundGaugeNode.ChildNodes.First(child => child.Name.Equals(RoundGaugeReferenceLinesNodeName));

            // Add the node to it
            referenceLinesNode.ChildNodes.Add(GetRoundGaugeReferenceLineSubNode(referenceLinesNode, (ReferenceLine.ReferenceLine)subNode));
        }

        private void AddTrendChart(ToolGraphTreeNode parentNode, ITrendChartDescriptor trendChartDescriptor)
        {
            TrendChartTreeNode trendChartNode = new TrendChartTreeNode(this, trendChartDescriptor, parentNode, _toolKitSelectionService, _userInteraction);
            parentNode.ChildNodes.Add(trendChartNode);

            // The "Plots" name is written inline both here and in AddTrendChartSubNode, and the
            // lookup depends on the two strings staying equal.
            trendChartNode.ChildNodes.Add(GetTrendChartChildCollectionSubNode(trendChartDescriptor, trendChartNode, "Plots", typeof(TrendChartPlotTreeNode)));

            // The descriptor is held as an interface, so it is cast to Node to reach Children; the
            // cast requires the implementation to derive from Node.
            foreach (Node subNode in ((Node)trendChartDescriptor).Children)
            {
                AddTrendChartSubNode(trendChartNode, subNode);
            }
        }

        /// <summary>
        /// Runs both during the initial build and from AddChildNode for children added later; every
        /// child is cast to Plot.
        /// </summary>
        private void AddTrendChartSubNode(TrendChartTreeNode trendChartNode, Node subNode)
        {
            // Get Plots Node
            ToolTreeNode plotsNode = trendChartNode.ChildNodes.First(child => child.Name.Equals("Plots"));

            // Add the node to it
            plotsNode.ChildNodes.Add(GetTrendChartPlotSubNode(plotsNode, (Plot)subNode));
        }

        private void AddXYChart(ToolGraphTreeNode parentNode, XYChartViewDescriptor xYChartDescriptor)
        {
            XYChartTreeNode xYChartNode = new XYChartTreeNode(this, xYChartDescriptor, parentNode, _toolKitSelectionService, _userInteraction);
            parentNode.ChildNodes.Add(xYChartNode);

            // As with "Plots", this "Data Series" string must match the one used for the lookup in
            // AddXYChartSubNode.
            xYChartNode.ChildNodes.Add(GetXYChartChildCollectionSubNode(xYChartDescriptor, xYChartNode, "Data Series", typeof(XYChartDataSeriesTreeNode)));

            foreach (Node subNode in xYChartDescriptor.Children)
            {
                AddXYChartSubNode(xYChartNode, subNode);
            }
        }

        /// <summary>
        /// Each child becomes a data series node under "Data Series". Its data points are not added
        /// here; AddChildNode routes them to AddXYChartDataSeriesSubNode when it is given the data
        /// series node as parent.
        /// </summary>
        private void AddXYChartSubNode(XYChartTreeNode xYChartNode, Node subNode)
        {
            // Get node the corresponds to the sub node
            ToolTreeNode dataSeriesNode = xYChartNode.ChildNodes.First(child => child.Name.Equals("Data Series"));

            dataSeriesNode.ChildNodes.Add(GetXYChartDataSeriesSubNode(dataSeriesNode, (DataSeries)subNode));
        }

        /// <summary>
        /// This method is protected rather than private, so subclasses can call it. The "Data
        /// Points" collection is not created in this class and must already be a child of the data
        /// series node. The owning series is read back from that node's GraphNode.
        /// </summary>
        protected void AddXYChartDataSeriesSubNode(XYChartDataSeriesTreeNode dataSeriesNode, Node subNode)
        {
            // Get Data Points Node
            ToolTreeNode dataPointsNode = dataSeriesNode.ChildNodes.First(child => child.Name.Equals("Data Points"));

            // Add the node to it
            dataPointsNode.ChildNodes.Add(GetXYChartDataPointSubNode(dataPointsNode, (DataSeries)dataSeriesNode.GraphNode, (DataPoint)subNode));
        }

        private void AddEventStatus(ToolGraphTreeNode parentNode, EventStatusControlDescriptor eventStatusDescriptor)
        {
            // Built like the other charts: the node goes in first, then its "Columns" collection,
            // then the columns.
            EventStatusTreeNode eventStatusNode = new EventStatusTreeNode(this, eventStatusDescriptor, parentNode, _toolKitSelectionService, _userInteraction);
            parentNode.ChildNodes.Add(eventStatusNode);

            eventStatusNode.ChildNodes.Add(GetEventStatusChildCollectionSubNode(eventStatusDescriptor, eventStatusNode, "Columns", typeof(EventStatusColumnTreeNode)));

            foreach (Node subNode in eventStatusDescriptor.Children)
            {
                AddEventStatusSubNode(eventStatusNode, subNode);
            }
        }

        /// <summary>
        /// Every child is cast to EventStatusColumn and added under "Columns", whose name must
        /// match the one used in AddEventStatus.
        /// </summary>
        private void AddEventStatusSubNode(EventStatusTreeNode eventStatusNode, Node subNode)
        {
            // Get Columns Node
            ToolTreeNode columnsNode = eventStatusNode.ChildNodes.First(child => child.Name.Equals("Columns"));

            // Add the node to it
            columnsNode.ChildNodes.Add(GetEventStatusColumnSubNode(columnsNode, (EventStatusColumn)subNode));
        }

        private void AddContainerControl(ToolGraphTreeNode parentNode, IContainerControlDescriptor containerDesc)
        {
            // Display names are lambdas evaluated whenever the node asks for them, so later edits
            // to DisplayName or Title show without rebuilding the node.
            Func<string> nameProvider = () => containerDesc.DisplayName;
            // Stays null for containers other than the two types handled below.
            string imageSource = null;

            if(containerDesc is BufferedEditingViewDescriptor)
            {
                nameProvider = () => {
                    // A blank or whitespace title falls back to a bracketed placeholder; for
                    // example, a title of two spaces trims to empty and shows "[Buffered Panel]".
                    string title = ((BufferedEditingViewDescriptor)containerDesc).Title.ToString().Trim();
                    return (!string.IsNullOrEmpty(title)) ? title : "[Buffered Panel]";
                };
                imageSource = "/ToolKit;component/Images/BufferedEditingPanel.png";
            }
            else if(containerDesc is ParameterGroupDescriptor)
            {
                nameProvider = () => {
                    string title = ((ParameterGroupDescriptor)containerDesc).Title.ToString().Trim();
                    return (!string.IsNullOrEmpty(title)) ? title : "[Parameter Group]";
                };
                imageSource = "/ToolKit;component/Images/GroupBox.png";
            }

            ToolGraphTreeNode containerNode = new ToolGraphTreeNode(this, nameProvider, containerDesc as Node, imageSource, parentNode, _toolKitSelectionService, _userInteraction);
            parentNode.ChildNodes.Add(containerNode);

            // Containers recurse, so controls nested inside buffered panels and parameter groups
            // appear beneath them.
            AddChildNodes(containerNode);
        }



        private void AddOfflineEditorButton(  ToolGraphTreeNode parentNode
                                            , OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            OfflineSettingsEditorButtonTreeNode offlineSettingsEditor;
                      
            // This is a leaf node: the button's children, if any, are not walked. This constructor
            // takes the selection service before the parent, unlike the other node constructors
            // here.
            offlineSettingsEditor = new OfflineSettingsEditorButtonTreeNode(this, offlineEditorButtonDescriptor, _toolKitSelectionService, parentNode, _toolDocument, _userInteraction);
           parentNode.ChildNodes.Add(offlineSettingsEditor);
        }

        private ToolGraphTreeNode.VisualAttributes GetVisualAttributes(Node descriptor)
        {
            // Picks a display-name provider and an image path for each descriptor type. The first
            // matching branch wins, so a type that matches two tests gets the earlier branch.
            ToolGraphTreeNode.VisualAttributes visualAttributes = new ToolGraphTreeNode.VisualAttributes();

            // Unlike the display names, the parameter name is read once, here, and is used only as
            // the fallback at the end. It stays empty for types whose branch doesn't set it.
            string parameterName = String.Empty;

            // DateTime parameterized types
            if(descriptor is DateTimeViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((DateTimeViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((DateTimeViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/DateTime.png";
            }

            // Enumeration parameterized types
            else if(descriptor is EnumerationRowDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((EnumerationRowDescriptor)descriptor).Identifier.ToString();
                parameterName = ((EnumerationRowDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Enumeration.png";
            }
            else if(descriptor is EnumerationViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((EnumerationViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((EnumerationViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Enumeration.png";
            }

            // Function, LogicManager, Navigation, Numeric PD types
            else if(descriptor is FunctionButtonDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((FunctionButtonDescriptor)descriptor).ButtonText.ToString();
                parameterName = ((FunctionButtonDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Function.png";
            }
            else if(descriptor is LogicManagerControlDescriptor)
            {
                // Only the parameter name and image are set here. The displayed name comes from
                // whatever provider VisualAttributes starts with, or from the parameter name if
                // that provider yields blank text.
                parameterName = ((LogicManagerControlDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/LogicMgr.png";
            }
            else if(descriptor is NavigationButtonDescriptor)
            {
                visualAttributes.DisplayNameProvider = () =>
                {
                    string text = ((NavigationButtonDescriptor)descriptor).ButtonText.ToString().Trim();
                    // An empty or whitespace button text gives the "[Navigation Button]"
                    // placeholder, so the fallback below never applies to this type.
                    return (!string.IsNullOrEmpty(text)) ? text : "[Navigation Button]";
                };
                visualAttributes.ImageSource = "/ToolKit;component/Images/NavigationButton.png";
            }
            else if(descriptor is NumericViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((NumericViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((NumericViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/SpinEdit.png";
            }

            // PD Button types
            else if(descriptor is RunButtonDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => {
                    string text = ((RunButtonDescriptor)descriptor).ButtonText.ToString().Trim();
                    return (!string.IsNullOrEmpty(text)) ? text : "[Run Button]";
                };
                visualAttributes.ImageSource = "/ToolKit;component/Images/RunButton.png";
            }

            // String parameterized types
            else if(descriptor is TextRowDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((TextRowDescriptor)descriptor).Identifier.ToString();
                parameterName = ((TextRowDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/SpinEdit.png";
            }

            // Other PD types
            else if(descriptor is ToggleButtonDescriptor)
            {
                parameterName = ((ToggleButtonDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/ToggleButton.png";
            }
            else if(descriptor is SwitchableImageDescriptor)
            {
                parameterName = ((SwitchableImageDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Images.png";
            }

            // Other types
            else if(descriptor is Array1DDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((Array1DDescriptor)descriptor).Identifier.ToString();
                parameterName = ((Array1DDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Array1D.png";
            }
            else if(descriptor is CheckBoxViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((CheckBoxViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((CheckBoxViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/CheckBox.png";
            }
            else if(descriptor is LedViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((LedViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((LedViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/LED.png";
            }
            else if(descriptor is LookupTable2DDescriptor)
            {
                // Lookup tables are named by their output label rather than by an identifier.
                visualAttributes.DisplayNameProvider = () => ((LookupTable2DDescriptor)descriptor).OutputLabel.ToString();
                parameterName = ((LookupTable2DDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Table2D.png";
            }
            else if(descriptor is LookupTable3DDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((LookupTable3DDescriptor)descriptor).OutputLabel.ToString();
                parameterName = ((LookupTable3DDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Table3D.png";
            }
            else if(descriptor is MomentaryButtonDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((MomentaryButtonDescriptor)descriptor).ButtonText.ToString();
                parameterName = ((MomentaryButtonDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/Function.png";
            }
            else if(descriptor is StaticImageDescriptor)
            {
                // Static images and the home page header have fixed names and no parameter name.
                visualAttributes.DisplayNameProvider = () => "[Image]";
                visualAttributes.ImageSource = "/ToolKit;component/Images/Image.png";
            }
            else if(descriptor is StringViewDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => ((StringViewDescriptor)descriptor).Identifier.ToString();
                parameterName = ((StringViewDescriptor)descriptor).ParameterName.DisplayName;
                visualAttributes.ImageSource = "/ToolKit;component/Images/String.png";
            }
            else if(descriptor is ToolLabelDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => {
                    string text = ((ToolLabelDescriptor)descriptor).LocalizedText.ToString().Trim();
                    // Label text longer than 50 characters is cut: a 60-character text shows its
                    // first 50 characters followed by "...", 53 in all, while exactly 50
                    // characters are shown unchanged.
                    int length = text.Length;
                    if (string.IsNullOrEmpty(text))
                        return "[Label]";
                    else if (length <= 50)
                        return text;
                    else
                        return string.Format("{0}...", text.Substring(0, 50));
                };
                visualAttributes.ImageSource = "/ToolKit;component/Images/Label.png";
            }
            else if(descriptor is ToolPropertiesPanelDescriptor)
            {
                visualAttributes.DisplayNameProvider = () => "[Home Page Header]";
                visualAttributes.ImageSource = "/ToolKit;component/Images/Properties.png";
            }
           
            // The current provider is called once, now, to decide on the fallback. For example, a
            // NumericViewDescriptor with an empty Identifier and a parameter whose DisplayName is
            // "Speed" is shown as "Speed". The decision is not revisited, so an identifier set
            // later does not show for that node.
            if(string.IsNullOrEmpty(visualAttributes.DisplayNameProvider().Trim()))
            {
                visualAttributes.DisplayNameProvider = () => parameterName;
            }

            return visualAttributes;
        }
        #endregion
    }
}
