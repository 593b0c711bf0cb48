/*
 * Provides the LED control used as a parameter-group row, and gives its view box an automation
 * peer. The peer's automation id is built from the color of the LedViewModel in its data context,
 * so UI automation can tell LEDs apart by their current color.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for LedView.xaml
    /// </summary>
    public partial class LedView : UserControl, IParameterGroupRowView
    {
        public LedView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// After these bindings are cleared, local values set on width, height and canvas position
        /// are no longer replaced by binding updates.
        /// </summary>
        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, Control.WidthProperty);
            BindingOperations.ClearBinding(this, Control.HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
    }

    internal class LedViewBox : Viewbox
    {
        private readonly LedAutomationPeer _automationPeer;

        public LedViewBox()
        {
            // One peer is made per box and handed out on every OnCreateAutomationPeer call.
            _automationPeer = new LedAutomationPeer(this);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return _automationPeer;
        }
    }

    internal class LedAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly Viewbox _owner;

        public LedAutomationPeer(Viewbox owner): base(owner)
        {
            _owner = owner;
        }

        protected override string GetAutomationIdCore()
        {
            // Evaluated on each query, so the id follows the current LedColor, for example
            // "LED-Color:#FFFF0000" for opaque red; any other data context falls back to the base
            // id.
            var viewModel = _owner.DataContext as LedViewModel;

            if(viewModel != null)
                return String.Format("LED-Color:{0}", viewModel.LedColor.WpfColor.ToString());

            return base.GetAutomationIdCore();
        }
    }
}
