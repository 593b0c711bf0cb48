/*
 * Presents a selection border to UI automation as a non-focusable group, so automation clients
 * treat it as a container and never as a keyboard target.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool
{
    public class SelectionBorderAutomationPeer : FrameworkElementAutomationPeer
    {
        public SelectionBorderAutomationPeer(Border owner)
            : base(owner)
        {
        }

        protected override bool IsKeyboardFocusableCore()
        {
            return false;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Group;
        }
    }
}
