using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class FileSelectionView : UserControl
    {
        /// <summary>
        /// XAML bindings expect Message, FileName, ErrorImage and ErrorMessage from DataContext.
        /// </summary>
        public FileSelectionView()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
