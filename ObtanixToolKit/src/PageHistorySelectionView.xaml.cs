/*
 * Code-behind for the page history selection control; it only loads its XAML.
 */
namespace Obtanix.ToolKit
{
    using System.Windows.Controls;

    public partial class PageHistorySelectionView : UserControl
    {
        public PageHistorySelectionView()
        {
            InitializeComponent();
        }
    }
}
