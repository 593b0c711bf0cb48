using System.Windows.Controls;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Interaction logic for ComponentsPanelView.xaml
    /// </summary>
    public partial class ComponentsPanelView : UserControl
    {
        public ComponentsPanelView()
        {
            // This loads the XAML and sets _parametersTreeView, so it must run before that field
            // is used.
            this.InitializeComponent();
        }
    }
}
