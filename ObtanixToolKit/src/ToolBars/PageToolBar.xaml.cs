using System.Windows.Controls;

namespace Obtanix.ToolKit.ToolBars
{
    ///<summary>
    /// Interaction logic for PageToolBar.xaml
    ///</summary>
    public partial class PageToolBar : ToolBar
    {
        /// <summary>
        /// Loads the XAML layout. The toolbar has no logic in code.
        /// </summary>
        public PageToolBar()
        {
            InitializeComponent();
        }
    }
}
