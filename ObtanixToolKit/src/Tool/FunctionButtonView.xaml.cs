/*
 * Code-behind for the function button view; it only loads the XAML.
 */
namespace Obtanix.ToolKit.Tool
{
    public partial class FunctionButtonView
    {
        public FunctionButtonView()
        {
            InitializeComponent();
        }
    }
}
