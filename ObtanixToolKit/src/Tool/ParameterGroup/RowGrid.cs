/*
 * A grid that lines up the value parts of its rows: each child implementing IValuePositioner is
 * told to start its value at the smallest left edge any such child prefers. Alignment runs on the
 * next render after children change or the grid's size changes, and also whenever a child raises
 * ValueAlignmentRequested, which the grid listens to while that child is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    public class RowGrid : Grid
    {
        private bool _alignRowValues = true;

        private void AlignRowsValue()
        {
            if (Children.Count == 0)
                return;

            // Find smallest preferred left edge and align all value elements so left edges match it.
            var leftEdge = Int32.MaxValue;
            foreach (var rowElement in Children)
            {
                var valuePositioner = rowElement as IValuePositioner;
                if (valuePositioner != null)
                    leftEdge = Math.Min(leftEdge, valuePositioner.PreferredValueComponentLeftEdge);
            } 
            // E.g. preferred edges of 120, 95 and 140 give 95, so all three values start at 95; if
            // no child is a positioner, both loops do nothing.
            foreach (var rowElement in Children)
            {
                var valuePositioner = rowElement as IValuePositioner;
                if (valuePositioner != null)
                    valuePositioner.ValueComponentLeftEdge = leftEdge;
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualAdded != null)
            {
                var valuePositioner = visualAdded as IValuePositioner;
                if (valuePositioner != null)
                    valuePositioner.ValueAlignmentRequested += AlignRowsValue;
            }
            if (visualRemoved != null)
            {
                var valuePositioner = visualRemoved as IValuePositioner;
                if (valuePositioner != null)
                    valuePositioner.ValueAlignmentRequested -= AlignRowsValue;
            }
            // Only marks alignment as needed; the work is done in the next OnRender.
            _alignRowValues = true;
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_alignRowValues)
            {
                // Cleared before aligning so each request leads to one alignment pass, until
                // another child change or resize sets it again.
                _alignRowValues = false;
                AlignRowsValue();
            }
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _alignRowValues = true;
        }
    }
}
