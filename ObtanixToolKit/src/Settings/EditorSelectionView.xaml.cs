/*
 * Code-behind for the editor selection dialog; OK or a double-click on a filled list item closes
 * it with a true result.
 */
using System.Windows;
using System.Windows.Input;
using static Obtanix.ToolKit.Settings.SettingsEditorFactory;
using Application = System.Windows.Application;

namespace Obtanix.ToolKit.Settings
{
    public partial class EditorSelectionView
    {
        public EditorSelectionView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The view model arrives as object and becomes the DataContext, so commands are found by
        /// name at run time.
        /// </summary>
        public EditorSelectionView(Window owner, object editorSelectionViewModel)
            : this()
        {
            Owner = owner;
            DataContext = editorSelectionViewModel;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((System.Windows.Controls.ListViewItem)sender).Content != null)
            {
                var executed = true;
                // SelectEditor runs only if CanSelectEditor allows it; the dialog closes with a
                // true result either way.
                Obtanix.ToolKit.WpfUtility.Commands.CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "SelectEditor", "CanSelectEditor", out executed);
                DialogResult = true;
            }
        }
    }
}
