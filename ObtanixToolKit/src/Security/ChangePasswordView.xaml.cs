/*
 * Code-behind for the change-password window; it only loads the XAML layout, and the view model
 * sets its DataContext.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml
    /// </summary>
    public partial class ChangePasswordView : Window
    {
        public ChangePasswordView()
        {
            InitializeComponent();
        }

    }
}
