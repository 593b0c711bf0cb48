/*
 * Design-time file name editor whose open dialog keeps the base setup, then accepts only .chm
 * files and sets a title.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class HelpFileNameEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);

            openFileDialog.Filter = "chm files (*.chm)|*.chm";
            openFileDialog.Title = "Select tool help file";
        }
    }
}
