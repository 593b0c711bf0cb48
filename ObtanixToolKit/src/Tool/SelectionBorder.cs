/*
 * A Border whose static constructor makes default style lookup use its own type, and which
 * presents itself to UI automation through SelectionBorderAutomationPeer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool
{
    public class SelectionBorder : Border
    {
        static SelectionBorder()
        {
            // Ensure style lookups trigger off of the correct type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionBorder), new FrameworkPropertyMetadata(typeof(SelectionBorder)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SelectionBorderAutomationPeer(this);
        }
    }
}
