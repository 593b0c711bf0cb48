using System.Windows.Automation.Peers;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Automation support for the <see cref="SwitchablePanelView"/>.
    /// </summary>
    internal class SwitchablePanelViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// The <see cref="SwitchablePanelView"/> that created this instance.
        /// </summary>
        readonly SwitchablePanelView _owner;

        /// <summary>
        /// Creates a new instance of the <see cref="SwitchablePanelViewAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="SwitchablePanelView"/> that owns this peer.</param>
        public SwitchablePanelViewAutomationPeer(SwitchablePanelView owner)
            : base(owner)
        {
            // The ID is set on the owner when the peer is created, so every switchable panel
            // reports the same ID.
            _owner = owner;

            // Automation ID is immutable in WPF.
            System.Windows.Automation.AutomationProperties.SetAutomationId(_owner, "SwitchablePanel");
        }
    }
}
