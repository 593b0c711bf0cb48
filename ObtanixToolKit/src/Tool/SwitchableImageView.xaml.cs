namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for SwitchableImageView.xaml
    /// </summary>
    public partial class SwitchableImageView : System.Windows.Controls.Image
    {
        public SwitchableImageView()
        {
            InitializeComponent();
        }
    }
}
