// The wizard panel where the user edits the notes saved with a settings file (SettingsFileNotesViewModel).
using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class SettingsFileNotesView : UserControl
    {
        public SettingsFileNotesView()
        {
            InitializeComponent();
        }
    }
}
