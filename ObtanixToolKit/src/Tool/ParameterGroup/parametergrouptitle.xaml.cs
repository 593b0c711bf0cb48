/*
 * Code-behind for the parameter group title control; the constructor does nothing beyond loading
 * the control's XAML through InitializeComponent.
 */
namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for ParameterGroupTitle.xaml
    /// </summary>
    public partial class ParameterGroupTitle : UserControl
    {
        public ParameterGroupTitle()
        {
            this.InitializeComponent();
        }
    }
}
