/*
 * Abstract grouping node under a trend chart that only passes the descriptor on to the base class
 * as a graph Node.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System;
    using Obtanix.ToolKit.Tool.Trending;
    using Obtanix.ToolKit.ToolGraph;

    public abstract class TrendChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region Constructors

        /// <summary>
        /// The cast requires each ITrendChartDescriptor passed in to be a Node, or the constructor
        /// throws InvalidCastException.
        /// </summary>
        public TrendChartChildCollectionTreeNode(ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base((Node)trendChartDescriptor, parent, nodeName, childNodeType)
        {
        }


        #endregion
    }
}
