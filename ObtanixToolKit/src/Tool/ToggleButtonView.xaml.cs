namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for ToggleButtonView.xaml
    /// </summary>
    public partial class ToggleButtonView : System.Windows.Controls.Primitives.ToggleButton
    {
        public ToggleButtonView()
        {
            InitializeComponent();
        }
    }
}
