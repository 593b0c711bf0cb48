/*
 * Code-behind that only loads the XAML-defined layout of the plot collection editor panel.
 */
using System.Windows.Controls;
using System.Windows;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending
{
    public partial class PlotCollectionEditorPanelView : UserControl
    {
        public PlotCollectionEditorPanelView()
        {
            InitializeComponent();
        }
    }
}
