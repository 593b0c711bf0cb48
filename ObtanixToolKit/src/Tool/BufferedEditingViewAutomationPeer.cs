/*
 * Automation peer for BufferedEditingView; creating it sets the view's automation id to a fixed
 * value so automation clients can find the panel.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKit.Tool
{
    internal class BufferedEditingViewAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly BufferedEditingView _owner;

        public BufferedEditingViewAutomationPeer(BufferedEditingView owner)
            : base(owner)
        {
            _owner = owner;
            AutomationProperties.SetAutomationId(_owner, "BufferedEditingPanel");
        }
    }
}
