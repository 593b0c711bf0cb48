/*
 * Code-behind for the start page control; its layout comes from XAML.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit
{
    public partial class StartView : UserControl
    {

        public StartView()
        {
            InitializeComponent();

        }

    }
}
