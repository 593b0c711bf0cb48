using System.Windows;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for ImportViewsView.xaml
    /// </summary>
    public partial class ImportViewsView : Window
    {
        /// <summary>
        /// The window is defined in XAML; the constructor only loads that markup.
        /// </summary>
        public ImportViewsView()
        {
            InitializeComponent();
        }
    }
}
