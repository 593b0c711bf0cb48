// The SID builder dialog: builds a SID file from a SID project placed against an object file, and lists what moved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    public class SidBuilderForm : Form
    {
        private readonly TextBox _projectFile = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _objectFile = new TextBox { Dock = DockStyle.Fill };
        private string _sidSpecFileDirectory;

        public event Action<Form> ParametersExplorerWindowCreated;
        public event Action<string> SidSpecFileDirectoryChanged;
        public event Action<string> LastUsedObjectFileChanged;

        public SidBuilderForm(IServiceProvider serviceProvider, string sidSpecFileDirectory, string lastUsedObjectFile)
        {
            _sidSpecFileDirectory = sidSpecFileDirectory;
            _objectFile.Text = lastUsedObjectFile ?? string.Empty;

            Text = "SID Builder";
            Width = 600;
            Height = 160;
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddRow(layout, 0, "SID project:", _projectFile, BrowseProject);
            AddRow(layout, 1, "Object file:", _objectFile, BrowseObjectFile);
            var build = new Button { Text = "Build SID", AutoSize = true };
            build.Click += (sender, e) => Build();
            layout.Controls.Add(build, 2, 2);
            Controls.Add(layout);
            AcceptButton = build;
        }

        private static void AddRow(TableLayoutPanel layout, int row, string label, TextBox textBox, Action browse)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            layout.Controls.Add(textBox, 1, row);
            var button = new Button { Text = "...", Width = 30 };
            button.Click += (sender, e) => browse();
            layout.Controls.Add(button, 2, row);
        }

        private void BrowseProject()
        {
            using (var dialog = new OpenFileDialog { Filter = "SID projects (*.sidproj;*.xml)|*.sidproj;*.xml|All files (*.*)|*.*", InitialDirectory = _sidSpecFileDirectory })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                _projectFile.Text = dialog.FileName;
                _sidSpecFileDirectory = Path.GetDirectoryName(dialog.FileName);
                if (SidSpecFileDirectoryChanged != null)
                    SidSpecFileDirectoryChanged(_sidSpecFileDirectory);
            }
        }

        private void BrowseObjectFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "Object files (*.elf;*.out)|*.elf;*.out|All files (*.*)|*.*", FileName = _objectFile.Text })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                _objectFile.Text = dialog.FileName;
                if (LastUsedObjectFileChanged != null)
                    LastUsedObjectFileChanged(dialog.FileName);
            }
        }

        /// <summary>
        /// Places the project's data items by the object file, saves the project when that moved any,
        /// writes the SID beside it and shows the list of what changed or was missing.
        /// </summary>
        private void Build()
        {
            var diagnostics = new List<string>();
            try
            {
                var project = SidProjectDocument.Create(_projectFile.Text, _objectFile.Text, diagnostics);
                if (project.HasChanged)
                    project.Save();
                project.WriteToSidFile();
                diagnostics.Add("SID written to " + Path.ChangeExtension(_projectFile.Text, ".sid") + ".");
            }
            catch (Exception e)
            {
                diagnostics.Add("The SID could not be built: " + e.Message);
            }
            ShowParametersExplorer(diagnostics);
        }

        private void ShowParametersExplorer(IEnumerable<string> lines)
        {
            var explorer = new Form { Text = "SID Builder - Data Items", Width = 500, Height = 300, Owner = this };
            var list = new ListBox { Dock = DockStyle.Fill };
            foreach (var line in lines)
                list.Items.Add(line);
            explorer.Controls.Add(list);
            if (ParametersExplorerWindowCreated != null)
                ParametersExplorerWindowCreated(explorer);
            explorer.Show();
        }
    }
}
