/*
 * Code-behind for the about window: the constructor runs the base CustomWindow constructor, then
 * loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : CustomWindow
    {
        public AboutView() : base()
        {
            InitializeComponent();
        }
    }
}
