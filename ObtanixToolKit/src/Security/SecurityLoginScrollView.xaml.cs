/*
 * Code-behind for the scroll viewer that hosts the login panel; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Interaction logic for SecurityLoginScrollView.xaml
    /// </summary>
    public partial class SecurityLoginScrollView : ScrollViewer
    {
        #region Constructor
        public SecurityLoginScrollView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
