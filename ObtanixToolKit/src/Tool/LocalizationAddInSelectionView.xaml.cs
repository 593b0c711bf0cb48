/*
 * Code-behind for the add-in selection window; it only loads its markup.
 */
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public partial class LocalizationAddInSelectionView : CustomWindow
    {
        public LocalizationAddInSelectionView()
        {
            InitializeComponent();
        }
    }
}
