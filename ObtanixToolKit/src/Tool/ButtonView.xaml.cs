using System.Windows;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for ButtonView.xaml
    /// </summary>
    public partial class ButtonView : System.Windows.Controls.Button
    {
        /// <summary>
        /// Button whose look comes from its XAML part.
        /// </summary>
        public ButtonView()
        {
            InitializeComponent();
        }
    }
}
