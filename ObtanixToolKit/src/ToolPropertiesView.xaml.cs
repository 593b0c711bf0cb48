/*
 * Code-behind for a CustomWindow whose layout comes from ToolPropertiesView.xaml; the constructor
 * only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility.Exceptions;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for ToolPropertiesView.xaml
    /// </summary>
    public partial class ToolPropertiesView : CustomWindow
    {
        public ToolPropertiesView()
        {
            InitializeComponent();
        }
    }
}
