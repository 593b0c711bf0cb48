using System.Windows.Controls;

namespace Obtanix.ToolKit.ToolBars
{
    ///<summary>
    ///Interaction logic for ConnectionToolBar.xaml
    ///</summary>
    public partial class ConnectionToolBar : ToolBar
    {
        /// <summary>
        /// Loads the XAML layout. The toolbar has no logic in code.
        /// </summary>
        public ConnectionToolBar()
        {
            InitializeComponent();
        }
    }
}
