/*
 * Code-behind for the name differences panel; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Settings
{
    public partial class NameDifferencesPanelView : UserControl
    {
        public NameDifferencesPanelView()
        {
            InitializeComponent();
        }
    }
}
