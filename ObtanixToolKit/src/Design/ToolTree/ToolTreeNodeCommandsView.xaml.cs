/*
 * Code-behind for a XAML user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Design.ToolTree
{
    /// <summary>
    /// Interaction logic for ToolTreeNodeCommandsView.xaml
    /// </summary>
    public partial class ToolTreeNodeCommandsView : UserControl
    {
        public ToolTreeNodeCommandsView()
        {
            InitializeComponent();
        }
    }
}
