/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolPropertiesPanelView : UserControl
    {
        public ToolPropertiesPanelView()
            : base()
        {
            InitializeComponent();
        }
    }
}
