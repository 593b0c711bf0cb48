/*
 * Tool tree collection node under a bar chart. It adds new thresholds to the chart and keeps its
 * children in the order of the chart's bars. CreateNewSubItem chooses between a threshold line and
 * a reference line from the child node type given to the constructor. The descriptor's
 * ChildrenOrderChanged event triggers the reordering, and Dispose unsubscribes from it.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.Tool.BarChart;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class BarChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        private readonly BarChartDescriptor _barChartDescriptor;
        private readonly Type _childNodeType;

        public BarChartChildCollectionTreeNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(barChartDescriptor, parent, nodeName, childNodeType)
        {
            _barChartDescriptor = barChartDescriptor;
            _childNodeType = childNodeType;
            _barChartDescriptor.ChildrenOrderChanged += BarChartDescriptorChildrenOrderChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _barChartDescriptor.ChildrenOrderChanged -= BarChartDescriptorChildrenOrderChanged;
        }

        public override void CreateNewSubItem()
        {
            if (_childNodeType == typeof(BarChartThresholdTreeNode))
            {
                // The name number is the current count plus one, so with two thresholds the new
                // one is named Data Point 3.
                _barChartDescriptor.AddChild(new Threshold(
                "Data Point " + (_barChartDescriptor.Thresholds.Count + 1), Threshold.ThresholdDisplayType.ThresholdLine));
            }
            else
            {
                // Any child node type other than BarChartThresholdTreeNode creates a reference
                // line.
                _barChartDescriptor.AddChild(new Threshold(
                    "Data Point " + (_barChartDescriptor.ReferenceLines.Count + 1), Threshold.ThresholdDisplayType.ReferenceLine));
            }
        }

        /// <summary>
        /// Example: children B2, B1 and bars B1, B2. B1 at index 1 moves to 0, giving B1, B2, and
        /// B2 then stays at 1. Children that match no bar end up after the matched ones. Every
        /// child is cast to ToolGraphTreeNode.
        /// </summary>
        private void BarChartDescriptorChildrenOrderChanged()
        {
            int newIndex = 0;
            foreach (Bar graphNode in _barChartDescriptor.Bars)
            {
                ToolGraphTreeNode childTreeNode =
                    (ToolGraphTreeNode)ChildNodes.FirstOrDefault(childNode => ((ToolGraphTreeNode)childNode).GraphNode == graphNode);
                if (childTreeNode != null)
                {
                    ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), newIndex);
                    newIndex++;
                }
            }
        }
    }
}
