using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ParameterTree;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class SettingsEditorTests
    {
        // The generic settings editor's window is WPF; this follows its view model: the file's settings go into
        // the tree by name, and selecting a folder hands its settings to the editor panel.
        [Fact]
        public void GenericEditorTreeHoldsTheFilesSettingsByNameAndASelectedFolderGivesItsSettings()
        {
            var sid = Sids.Build("SpecA", "<Namespace Name=\"Engine\">" + Sids.Integer("Speed", 1, 100) +
                Sids.Integer("Gain", 2, 5) + "</Namespace>" + Sids.Integer("Mode", 3, 1));
            var file = new SettingsFile(sid, new List<GroupDescriptor>());
            TreeNode selected = null;
            var tree = new GenericSettingsTree("file", node => selected = node);
            foreach (IParameter parameter in file.SortedSettings)
                tree.AddParameter(parameter);

            var root = (GenericSettingsTreeNode)tree.Single();
            Assert.Equal(new[] { "Mode" }, root.ParameterDescriptors.Select(descriptor => descriptor.Name.ToString()));
            var engine = (GenericSettingsTreeNode)tree.Nodes.Single();
            Assert.Equal("Engine", engine.Name);
            Assert.Equal(new[] { "Engine.Gain", "Engine.Speed" }, engine.ParameterDescriptors.Select(descriptor => descriptor.Name.ToString()));

            engine.IsSelected = true;
            Assert.Same(engine, selected);
        }

        // A failed save of a settings file leaves the half-written file in place; the backup taken before
        // the save must replace it.
        [Fact]
        public void RestoringABackupPutsTheSavedFileBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "saved");
                var backup = new BackupFile(path);
                Assert.True(backup.Backup());
                File.WriteAllText(path, "half written");

                backup.Restore();
                Assert.Equal("saved", File.ReadAllText(path));
                Assert.False(File.Exists(path + ".backup"));
            }
            finally
            {
                File.Delete(path);
                File.Delete(path + ".backup");
            }
        }
    }
}
