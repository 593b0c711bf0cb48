using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Interaction logic for SaveValuesStatusView.xaml
    /// </summary>
    public partial class SaveValuesStatusView : CustomWindow
    {
        /// <summary>
        /// Button visibility and enabling follow the view model's State through the styles in the
        /// XAML.
        /// </summary>
        public SaveValuesStatusView()
        {
            InitializeComponent();
        }
    }
}
