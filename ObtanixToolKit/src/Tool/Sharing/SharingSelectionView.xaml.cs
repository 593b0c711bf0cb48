/*
 * Code-behind for the sharing selection window; it only loads its XAML layout.
 */
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.Sharing
{
    /// <summary>
    /// Interaction logic for SharingSelectionView.xaml
    /// </summary>
    public partial class SharingSelectionView : CustomWindow
    {
        public SharingSelectionView()
        {
            InitializeComponent();
        }
    }
}
