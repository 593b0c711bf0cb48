using System.Windows.Controls;

using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public partial class ArrayGridEditView
    {
        /// <summary>
        /// Layout and the value text box are defined in the XAML.
        /// </summary>
        public ArrayGridEditView()
        {
            this.InitializeComponent();            
        }
    }
}
