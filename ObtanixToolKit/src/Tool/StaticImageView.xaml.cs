using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for StaticImageView.xaml
    /// </summary>
    public partial class StaticImageView : UserControl
    {
        /// <summary>
        /// Creates a new <see cref="StaticImageView"/>.
        /// </summary>
        public StaticImageView()
        {
            // Loads the empty XAML-defined user control.
            InitializeComponent();
        }
    }
}
