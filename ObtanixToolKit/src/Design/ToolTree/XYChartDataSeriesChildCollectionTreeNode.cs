/*
 * Grouping node under a data series that adds points and keeps its tree entries in the order of
 * the series' DataPoints. It hooks the series' ChildrenOrderChanged on construction and unhooks it
 * in Dispose. The handler moves the matching entries to the front, in list order.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System;
    using System.Linq;
    using Obtanix.ToolKit.Tool.PlottingData;
    using Obtanix.ToolKit.Tool.XYChart;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.ToolKit.ColorRepresentations;

    public abstract class XYChartDataSeriesChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region Fields

        private readonly DataSeries _dataSeries;

        #endregion

        #region Constructors

        public XYChartDataSeriesChildCollectionTreeNode(DataSeries dataSeries, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(dataSeries, parent, nodeName, childNodeType)
        {
            _dataSeries = dataSeries;
            _dataSeries.ChildrenOrderChanged += DataSeriesChildrenOrderChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            base.Dispose();
            _dataSeries.ChildrenOrderChanged -= DataSeriesChildrenOrderChanged;
        }

        #endregion

        #region Methods

        public override void CreateNewSubItem()
        {
            // Each new point starts at (0, 0), so repeated presses add duplicates at the origin
            // until they are edited.
            _dataSeries.AddChild(new DataPoint(0, 0));
        }

        private void DataSeriesChildrenOrderChanged()
        {
            // Position counter; it rises only when a tree entry exists for the point.
            int index = 0;

            foreach (DataPoint graphNode in _dataSeries.DataPoints)
            {
                ToolGraphTreeNode childTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == graphNode);

                if (childTreeNode != null)
                {
                    // Example: points P, Q with tree entries Q, P moves P to 0, then Q to 1.
                    ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), index);
                    index++;
                }
            }
        }

        #endregion
    }
}
