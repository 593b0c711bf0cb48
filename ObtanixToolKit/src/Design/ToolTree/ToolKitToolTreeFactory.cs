using System;
using System.Linq;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    using SwitchablePanel = Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanel;

    /// <summary>The ToolKit's tool tree: the four roots and each kind of sub node, built on the abstract nodes as they are.</summary>
    public class ToolKitToolTreeFactory : ToolTreeFactory
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _owner;

        public ToolKitToolTreeFactory(ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider, Window owner)
            : base(toolDocument, selectionService, userInteraction)
        {
            _serviceProvider = serviceProvider;
            _owner = owner;
        }

        public override ToolPropertiesTreeNode CreateToolPropertiesTreeNode() { return new ToolKitToolPropertiesTreeNode(ToolDocument, ToolKitSelectionService); }

        public override DevicesTreeNode CreateDevicesTreeNode() { return new ToolKitDevicesTreeNode(ToolDocument, _serviceProvider, UserInteraction, _owner, ToolKitSelectionService); }

        public override OnlineViewsTreeNode CreateOnlineViewsTreeNode() { return new ToolKitOnlineViewsTreeNode(this, ToolDocument, ToolKitSelectionService, UserInteraction, _serviceProvider, _owner); }

        public override SettingsEditorsTreeNode CreateSettingsEditorsTreeNode() { return new ToolKitSettingsEditorsTreeNode(this, ToolDocument, ToolKitSelectionService, _serviceProvider, UserInteraction, _owner); }

        protected override SwitchablePanelTreeNode GetSwitchablePanelSubNode(ToolGraphTreeNode parentNode, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel)
        { return new ToolKitSwitchablePanelTreeNode(this, switchablePanelViewDescriptor, switchablePanel, parentNode, ToolKitSelectionService, ToolDocument, UserInteraction); }

        protected override BarChartChildCollectionTreeNode GetBarChartChildCollectionSubNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitBarChartChildCollectionTreeNode(barChartDescriptor, parentNode, name, childNodeType); }

        protected override BarChartBarTreeNode GetBarSubNode(ToolTreeNode parentNode, BarChartDescriptor barChartDescriptor, Bar bar)
        { return new ToolKitBarChartBarTreeNode(this, barChartDescriptor, bar, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override BarChartThresholdTreeNode GetBarChartThresholdSubNode(ToolTreeNode parentNode, Threshold threshold)
        { return new ToolKitBarChartThresholdTreeNode(this, threshold, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override BarChartReferenceLineTreeNode GetBarChartReferenceLineSubNode(ToolTreeNode parentNode, Threshold threshold)
        { return new ToolKitBarChartReferenceLineTreeNode(this, threshold, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override RoundGaugeChildCollectionTreeNode GetRoundGaugeChildCollectionSubNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitRoundGaugeChildCollectionTreeNode(roundGaugePanelDescriptor, parentNode, name, childNodeType); }

        protected override RoundGaugeReferenceLineTreeNode GetRoundGaugeReferenceLineSubNode(ToolTreeNode parentNode, Tool.ReferenceLine.ReferenceLine referenceLine)
        { return new ToolKitRoundGaugeReferenceLineTreeNode(this, referenceLine, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override TrendChartChildCollectionTreeNode GetTrendChartChildCollectionSubNode(ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitTrendChartChildCollectionTreeNode(trendChartDescriptor, parentNode, name, childNodeType); }

        protected override TrendChartPlotTreeNode GetTrendChartPlotSubNode(ToolTreeNode parentNode, Plot plot)
        { return new ToolKitTrendChartPlotTreeNode(this, plot, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override XYChartChildCollectionTreeNode GetXYChartChildCollectionSubNode(XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitXYChartChildCollectionTreeNode(xYChartDescriptor, parentNode, name, childNodeType, _serviceProvider); }

        protected override XYChartDataSeriesTreeNode GetXYChartDataSeriesSubNode(ToolTreeNode parentNode, DataSeries dataSeries)
        {
            // AddXYChartDataSeriesSubNode looks up the "Data Points" child, so each series gets it here.
            var node = new ToolKitXYChartDataSeriesTreeNode(this, dataSeries, parentNode, ToolKitSelectionService, UserInteraction);
            node.ChildNodes.Add(GetXYChartDataSeriesChildCollectionSubNode(dataSeries, node, "Data Points", typeof(XYChartDataPointTreeNode)));
            foreach (Node dataPoint in dataSeries.Children)
                AddXYChartDataSeriesSubNode(node, dataPoint);
            return node;
        }

        protected override XYChartDataSeriesChildCollectionTreeNode GetXYChartDataSeriesChildCollectionSubNode(DataSeries dataSeries, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitXYChartDataSeriesChildCollectionTreeNode(dataSeries, parentNode, name, childNodeType); }

        protected override XYChartDataPointTreeNode GetXYChartDataPointSubNode(ToolTreeNode parentNode, DataSeries dataSeries, DataPoint dataPoint)
        { return new ToolKitXYChartDataPointTreeNode(this, dataSeries, dataPoint, parentNode, ToolKitSelectionService, UserInteraction); }

        protected override EventStatusChildCollectionTreeNode GetEventStatusChildCollectionSubNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parentNode, string name, Type childNodeType)
        { return new ToolKitEventStatusChildCollectionTreeNode(eventStatusDescriptor, parentNode, name, childNodeType); }

        protected override EventStatusColumnTreeNode GetEventStatusColumnSubNode(ToolTreeNode parentNode, EventStatusColumn column)
        { return new ToolKitEventStatusColumnTreeNode(this, column, parentNode, ToolKitSelectionService, UserInteraction); }

        internal OnlineViewTreeNode CreateOnlineViewTreeNode(OnlineView view, ToolTreeNode parent)
        { return new ToolKitOnlineViewTreeNode(this, ToolDocument, view, ToolKitSelectionService, _serviceProvider, parent, UserInteraction); }

        internal SettingsEditorTreeNode CreateSettingsEditorTreeNode(SettingsView view, ToolTreeNode parent)
        { return new ToolKitSettingsEditorTreeNode(this, view, ToolKitSelectionService, ToolDocument, parent, UserInteraction); }
    }

    /// <summary>A root or device node's selection shows its object (or nothing) in the properties, through the selection service.</summary>
    internal static class NonGraphNodeSelection
    {
        public static void Changed(ToolTreeNode node, ToolKitSelectionService selectionService, object selection)
        {
            if (node.IsSelected)
                selectionService.Select(node, selection);
            else
                selectionService.Deselect(node);
        }
    }

    public class ToolKitToolPropertiesTreeNode : ToolPropertiesTreeNode
    {
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;

        public ToolKitToolPropertiesTreeNode(ToolDocument toolDocument, ToolKitSelectionService selectionService)
        {
            _toolDocument = toolDocument;
            _selectionService = selectionService;
        }

        protected override void OnSelectionChanged() { NonGraphNodeSelection.Changed(this, _selectionService, _toolDocument.ToolProperties); }
    }

    public class ToolKitDevicesTreeNode : DevicesTreeNode
    {
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;

        public ToolKitDevicesTreeNode(ToolDocument toolDocument, IServiceProvider serviceProvider, IUserInteraction userInteraction, Window owner, ToolKitSelectionService selectionService)
            : base(toolDocument, serviceProvider, userInteraction, owner)
        {
            _toolDocument = toolDocument;
            _selectionService = selectionService;
            UpdateDevices();
        }

        /// <summary>Adds a node for each of the document's devices that has none yet.</summary>
        public override void UpdateDevices()
        {
            foreach (DesignedDeviceApplication device in _toolDocument.DeviceApplications)
            {
                if (!ChildNodes.Any(node => ((DeviceTreeNode)node).DeviceApplication == device))
                    ChildNodes.Add(new ToolKitDeviceTreeNode(device, this, _selectionService));
            }
        }

        protected override void OnSelectionChanged() { NonGraphNodeSelection.Changed(this, _selectionService, null); }
    }

    public class ToolKitDeviceTreeNode : DeviceTreeNode
    {
        private readonly ToolKitSelectionService _selectionService;

        public ToolKitDeviceTreeNode(DesignedDeviceApplication designedDeviceApplication, DevicesTreeNode parent, ToolKitSelectionService selectionService)
            : base(designedDeviceApplication, parent)
        {
            _selectionService = selectionService;
        }

        protected override void OnSelectionChanged() { NonGraphNodeSelection.Changed(this, _selectionService, DeviceApplication); }
    }

    public class ToolKitOnlineViewsTreeNode : OnlineViewsTreeNode
    {
        private readonly ToolKitToolTreeFactory _factory;

        public ToolKitOnlineViewsTreeNode(ToolKitToolTreeFactory factory, ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider, Window owner)
            : base(toolDocument, selectionService, userInteraction, serviceProvider, owner)
        {
            _factory = factory;
            InitializeTree();
        }

        protected override OnlineViewTreeNode CreateOnlineViewTreeNode(OnlineView view, ToolKitSelectionService selectionService, ToolDocument toolDocument)
        { return _factory.CreateOnlineViewTreeNode(view, this); }

        protected override void OnSelectionChanged() { NonGraphNodeSelection.Changed(this, SelectionService, null); }
    }

    public class ToolKitSettingsEditorsTreeNode : SettingsEditorsTreeNode
    {
        private readonly ToolKitToolTreeFactory _factory;

        public ToolKitSettingsEditorsTreeNode(ToolKitToolTreeFactory factory, ToolDocument toolDocument, ToolKitSelectionService selectionService, IServiceProvider serviceProvider, IUserInteraction userInteraction, Window owner)
            : base(toolDocument, selectionService, serviceProvider, userInteraction, owner)
        {
            _factory = factory;
            InitializeTree();
        }

        protected override SettingsEditorTreeNode CreateSettingsEditorTreeNode(SettingsView view, ToolKitSelectionService selectionService, ToolDocument toolDocument)
        { return _factory.CreateSettingsEditorTreeNode(view, this); }

        protected override void OnSelectionChanged() { NonGraphNodeSelection.Changed(this, SelectionService, null); }
    }

    public class ToolKitOnlineViewTreeNode : OnlineViewTreeNode
    {
        public ToolKitOnlineViewTreeNode(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, OnlineView view, ToolKitSelectionService selectionService, IServiceProvider serviceProvider, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, toolDocument, view, selectionService, serviceProvider, parent, userInteraction) { }
    }

    public class ToolKitSettingsEditorTreeNode : SettingsEditorTreeNode
    {
        public ToolKitSettingsEditorTreeNode(ToolTreeFactory toolTreeFactory, SettingsView view, ToolKitSelectionService selectionService, ToolDocument toolDocument, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, view, selectionService, toolDocument, parent, userInteraction) { }
    }

    public class ToolKitSwitchablePanelTreeNode : SwitchablePanelTreeNode
    {
        public ToolKitSwitchablePanelTreeNode(ToolTreeFactory toolTreeFactory, SwitchablePanelViewDescriptor switchablePanelViewDescriptor, SwitchablePanel switchablePanel, ToolGraphTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction)
            : base(toolTreeFactory, switchablePanelViewDescriptor, switchablePanel, parent, selectionService, toolDocument, userInteraction) { }
    }

    public class ToolKitBarChartChildCollectionTreeNode : BarChartChildCollectionTreeNode
    {
        public ToolKitBarChartChildCollectionTreeNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(barChartDescriptor, parent, nodeName, childNodeType) { }
    }

    public class ToolKitBarChartBarTreeNode : BarChartBarTreeNode
    {
        public ToolKitBarChartBarTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, Bar bar, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, barChartDescriptor, bar, parent, selectionService, userInteraction) { }
    }

    public class ToolKitBarChartThresholdTreeNode : BarChartThresholdTreeNode
    {
        public ToolKitBarChartThresholdTreeNode(ToolTreeFactory toolTreeFactory, Threshold threshold, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, threshold, parent, selectionService, userInteraction) { }
    }

    public class ToolKitBarChartReferenceLineTreeNode : BarChartReferenceLineTreeNode
    {
        public ToolKitBarChartReferenceLineTreeNode(ToolTreeFactory toolTreeFactory, Threshold threshold, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, threshold, parent, selectionService, userInteraction) { }
    }

    public class ToolKitRoundGaugeChildCollectionTreeNode : RoundGaugeChildCollectionTreeNode
    {
        public ToolKitRoundGaugeChildCollectionTreeNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(roundGaugePanelDescriptor, parent, nodeName, childNodeType) { }
    }

    public class ToolKitRoundGaugeReferenceLineTreeNode : RoundGaugeReferenceLineTreeNode
    {
        public ToolKitRoundGaugeReferenceLineTreeNode(ToolTreeFactory toolTreeFactory, Tool.ReferenceLine.ReferenceLine referenceLine, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, referenceLine, parent, selectionService, userInteraction) { }
    }

    public class ToolKitTrendChartChildCollectionTreeNode : TrendChartChildCollectionTreeNode
    {
        public ToolKitTrendChartChildCollectionTreeNode(ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(trendChartDescriptor, parent, nodeName, childNodeType) { }
    }

    public class ToolKitTrendChartPlotTreeNode : TrendChartPlotTreeNode
    {
        public ToolKitTrendChartPlotTreeNode(ToolTreeFactory toolTreeFactory, Plot plot, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, plot, parent, selectionService, userInteraction) { }
    }

    public class ToolKitXYChartChildCollectionTreeNode : XYChartChildCollectionTreeNode
    {
        public ToolKitXYChartChildCollectionTreeNode(XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, IServiceProvider serviceProvider)
            : base(xYChartDescriptor, parent, nodeName, childNodeType, serviceProvider) { }
    }

    public class ToolKitXYChartDataSeriesTreeNode : XYChartDataSeriesTreeNode
    {
        public ToolKitXYChartDataSeriesTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, dataSeries, parent, selectionService, userInteraction) { }
    }

    public class ToolKitXYChartDataSeriesChildCollectionTreeNode : XYChartDataSeriesChildCollectionTreeNode
    {
        public ToolKitXYChartDataSeriesChildCollectionTreeNode(DataSeries dataSeries, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(dataSeries, parent, nodeName, childNodeType) { }
    }

    public class ToolKitXYChartDataPointTreeNode : XYChartDataPointTreeNode
    {
        public ToolKitXYChartDataPointTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, DataPoint dataPoint, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, dataSeries, dataPoint, parent, selectionService, userInteraction) { }
    }

    public class ToolKitEventStatusChildCollectionTreeNode : EventStatusChildCollectionTreeNode
    {
        public ToolKitEventStatusChildCollectionTreeNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(eventStatusDescriptor, parent, nodeName, childNodeType) { }
    }

    public class ToolKitEventStatusColumnTreeNode : EventStatusColumnTreeNode
    {
        public ToolKitEventStatusColumnTreeNode(ToolTreeFactory toolTreeFactory, EventStatusColumn eventStatusColumn, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, eventStatusColumn, parent, selectionService, userInteraction) { }
    }
}
