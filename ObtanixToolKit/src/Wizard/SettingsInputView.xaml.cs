using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class SettingsInputView : UserControl
    {
        /// <summary>
        /// The editor host binds ParameterDescriptors and SettingsFile, and the status label binds
        /// WriteConstraint, from the DataContext, which SettingsInputViewModel supplies.
        /// </summary>
        public SettingsInputView()
        {
            InitializeComponent();
        }
    }
}
