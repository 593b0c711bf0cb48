/*
 * Automation peer for a parameter group view; creating it also gives the owner the fixed
 * automation ID "ParameterGroup".
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    internal class ParameterGroupViewAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly ParameterGroupView _owner;

        public ParameterGroupViewAutomationPeer(ParameterGroupView owner) : base(owner)
        {
            _owner = owner;
            AutomationProperties.SetAutomationId(_owner, "ParameterGroup");
        }
    }
}
