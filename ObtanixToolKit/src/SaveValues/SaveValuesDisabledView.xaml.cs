/*
 * Code-behind for a save-values user control that only loads its XAML layout and has no logic of
 * its own.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Interaction logic for SaveValuesDisabledView.xaml
    /// </summary>
    public partial class SaveValuesDisabledView : UserControl
    {
        #region Constructor
        public SaveValuesDisabledView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
