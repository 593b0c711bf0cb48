/*
 * Popup that moves keyboard focus into its content when opened. It closes on Left arrow or Escape,
 * or when a drag query reports exactly the left mouse button held.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Obtanix.ToolKit.WpfUtility
{
    public class FocusedPopup : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // A Next traversal from Child sends focus to the next focusable element in tab order.
            Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if( (e.Key == System.Windows.Input.Key.Left) || ( e.Key ==   System.Windows.Input.Key.Escape))
            {
                Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                IsOpen = false;
            }
            base.OnKeyUp(e);
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            if (e.KeyStates == DragDropKeyStates.LeftMouseButton)
            {
                Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                IsOpen = false;
            }
            base.OnQueryContinueDrag(e);
        }
    }
}
