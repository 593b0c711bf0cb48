/*
 * Grouping node under an XY chart that creates new data series and keeps the tree order of its
 * entries matching the chart's Data list. Each new series is named from the current series count
 * and given a random color picked against the visible plot background, the grid line color and the
 * existing series colors. The descriptor's ChildrenOrderChanged is hooked in the constructor and
 * released in Dispose.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obtanix.ToolKit.Tool.PlottingData;
    using Obtanix.ToolKit.Tool.XYChart;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.ToolKit.ColorRepresentations;

    public abstract class XYChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region Fields

        private readonly XYChartViewDescriptor _xYChartDescriptor;
        /// <summary>
        /// Handed to each DataSeries created by CreateNewSubItem.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        public XYChartChildCollectionTreeNode(XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, IServiceProvider serviceProvider)
            : base(xYChartDescriptor, parent, nodeName, childNodeType)
        {
            _xYChartDescriptor = xYChartDescriptor;
            _serviceProvider = serviceProvider;
            _xYChartDescriptor.ChildrenOrderChanged += XYChartViewDescriptorChildrenOrderChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            base.Dispose();
            _xYChartDescriptor.ChildrenOrderChanged -= XYChartViewDescriptorChildrenOrderChanged;
        }

        #endregion

        #region Methods

        public override void CreateNewSubItem()
        {
            // The name uses the count before adding, so with two series present the new one is
            // "DataSeries 2"; after deletions it can repeat an existing name.
            DataSeries child = new DataSeries("DataSeries " + _xYChartDescriptor.Data.Count.ToString(), _serviceProvider);

            // The color is set before AddChild, so the series already carries it when the
            // descriptor adds it.
            child.Color = SerializableColor.GetRandomColor(GetColorRatios(), 75, GetVisiblePlotBackgroundColor());
            _xYChartDescriptor.AddChild(child);
        }

        private List<ColorRatio> GetColorRatios()
        {
            List<ColorRatio> colorRatios = new List<ColorRatio>();

            // The second arguments are 4.0 for the background, 1.0 for the grid lines and 2 for
            // each series; with three series the list holds five entries.
            colorRatios.Add(new ColorRatio(GetVisiblePlotBackgroundColor(), 4.0));
            colorRatios.Add(new ColorRatio(_xYChartDescriptor.GridLineColor , 1.0));

            foreach (DataSeries dataSeries in _xYChartDescriptor.Data)
            {
                colorRatios.Add(new ColorRatio(dataSeries.Color, 2));
            }

            return colorRatios;
        }

        /// <summary>
        /// Picks the color actually behind the plot: the grid fill's primary color if it is opaque,
        /// else the background fill's primary color if that is opaque, else the system Control
        /// color.
        /// </summary>
        private SerializableColor GetVisiblePlotBackgroundColor()
        {
            if (_xYChartDescriptor.GridBackgroundFill.PrimaryColor.IsOpaque)
            {
                return _xYChartDescriptor.GridBackgroundFill.PrimaryColor;
            }

            if (_xYChartDescriptor.BackgroundFill.PrimaryColor.IsOpaque)
            {
                return _xYChartDescriptor.BackgroundFill.PrimaryColor;
            }

            // Reached when neither fill's primary color is opaque, for example when both are
            // semi-transparent.
            return new SerializableColor(System.Drawing.SystemColors.Control);
        }

        private void XYChartViewDescriptorChildrenOrderChanged()
        {
            int index = 0;

            // The loop variable is typed DataSeries, so each item of Data is treated as a
            // DataSeries.
            foreach (DataSeries graphNode in _xYChartDescriptor.Data)
            {
                ToolGraphTreeNode childTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == graphNode);

                if (childTreeNode != null)
                {
                    // Matched entries move to positions 0, 1, 2 and so on in Data order; a series
                    // without a tree entry is skipped and uses no position.
                    ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), index);
                    index++;
                }
            }
        }

        #endregion
    }
}
