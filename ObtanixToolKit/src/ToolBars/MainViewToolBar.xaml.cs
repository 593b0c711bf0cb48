using System.Windows.Controls;

namespace Obtanix.ToolKit.ToolBars
{
    ///<summary>
    ///Interaction logic for MainViewToolBar.xaml
    ///</summary>
    public partial class MainViewToolBar : ToolBar
    {
        /// <summary>
        /// Loads the XAML layout. The toolbar has no logic in code.
        /// </summary>
        public MainViewToolBar()
        {
            InitializeComponent();
        }
    }
}
