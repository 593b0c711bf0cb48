/*
 * Code-behind that only loads the main view status bar's XAML.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obtanix.ToolKit.StatusBars
{
    public partial class MainViewStatusBar : StatusBar
    {
        public MainViewStatusBar()
        {
            InitializeComponent();
        }
    }
}
