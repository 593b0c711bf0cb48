/*
 * Loads the diagnostics log text once, when the dialog is built, and lets the user save a copy of
 * the log to a chosen file.
 */
using System.Windows;
using Microsoft.Win32;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public class DiagnosticsViewModel : DialogViewModel
    {
        public DiagnosticsViewModel(Window view, Window owner)
            : base(view, owner)
        {
            // This is a snapshot taken at construction; later log writes do not update it.
            Diagnostics = ToolKitDiagnosticsFileStream.AsText;
        }

        public string Diagnostics { get; private set; }

        public void Export()
        {
            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*"
            };

            bool? result = saveDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // exports nothing.
            if (result == true)
            {
                ToolKitDiagnosticsFileStream.Export(saveDialog.FileName);
            }
        }
    }
}
