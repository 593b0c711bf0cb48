namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for ToolLabelView.xaml
    /// </summary>
    public partial class ToolLabelView : System.Windows.Controls.Label
    {
        public ToolLabelView()
        {
            InitializeComponent();
        }
    }
}
