using System.Windows.Controls;

namespace Obtanix.ToolKit.ToolBars
{
    ///<summary>
    ///Interaction logic for PageHistoryToolBar.xaml
    ///</summary>
    public partial class PageHistoryToolBar : ToolBar
    {
        /// <summary>
        /// Loads the XAML layout. The toolbar has no logic in code.
        /// </summary>
        public PageHistoryToolBar()
        {
            InitializeComponent();
        }
    }
}
