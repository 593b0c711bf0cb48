/*
 * Exports a settings file: it shows the export dialog, checks the chosen target, and writes
 * through a caller-supplied export action. A cancelled dialog or an existing read-only target
 * stops the export, the second with a warning. Otherwise the file is created, a hierarchical or
 * tabular formatter is built on its stream, and the formatter is passed with the settings to the
 * action while a wait state is shown. Any exception becomes a generic error message.
 */
using System;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    internal class SettingsExporter
    {
        // Private Fields
        private IUserInteraction _userInteraction;

        // Construction
        public SettingsExporter(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        // Public Methods
        public void Export(System.Windows.Window owner, SettingsFile settingsFile, Action<SettingsFile, IExportFormatter> export)
        {
            // Each export gets a fresh view and view model, so the default file name is recomputed
            // from the settings file every time.
            ExportViewModel exportViewModel = new ExportViewModel(new ExportView(), owner, settingsFile);
            Export(settingsFile, export, exportViewModel);
        }

        private void Export(SettingsFile settingsFile, Action<SettingsFile, IExportFormatter> export, ExportViewModel exportViewModel)
        {
            if (exportViewModel.ShowDialog().Canceled)
            {
                return;
            }

            try
            {
                // Only an existing read-only file is refused here; any other existing file is
                // overwritten later by FileMode.Create.
                if (File.Exists(exportViewModel.ExportFileName))
                {
                    var fileInfo = File.GetAttributes(exportViewModel.ExportFileName);
                    if ((fileInfo & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        var message =
                            "Cannot save the file '" + Path.GetFileName(exportViewModel.ExportFileName) +
                            "'. The file exists and is marked Read-only. Save the file with a " +
                            "different file name or to another location.";

                        _userInteraction.WarnUser("ToolKit", message);
                        return;
                    }
                }

                ExportSettings(exportViewModel, settingsFile, export);
            }
            catch (System.Exception)
            {
                // Every exception, including those from the export action or the formatter, is
                // reduced to this one message.
                _userInteraction.DisplayError("Error", "Unable to export settings.\n\n");
            }
        }

        private void ExportSettings(ExportViewModel exportViewModel, SettingsFile settingsFile, Action<SettingsFile, IExportFormatter> export)
        {
            // The stream is opened before the try, so if opening fails, Wait is never called and
            // the outer catch reports the error.
            FileStream fileStream = new FileStream(exportViewModel.ExportFileName, FileMode.Create);

            try
            {
                _userInteraction.Wait();

                IExportFormatter formatter;
                if (exportViewModel.SelectedExportFormat != ExportFormat.Hierarchical)
                {
                    int maximumNamespaceCount = FindMaximumNamespaceCount(settingsFile);
                    formatter = new TabularSettingsFormatter(fileStream, maximumNamespaceCount);
                }
                else
                {
                    formatter = new HierarchichalSettingsFormatter(fileStream);
                }

                export(settingsFile, formatter);
            }
            finally
            {
                // Runs even when the export action throws, so the file is closed and the wait
                // state ends before the error is shown.
                fileStream.Close();
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Finds the longest parameter name, counted in name segments, and returns that length
        /// minus one. Example: names of 2 and 4 segments give 3, and a file with no parameters
        /// gives -1.
        /// </summary>
        private int FindMaximumNamespaceCount(SettingsFile settingsFile)
        {
            var enumerator = settingsFile.GetEnumerator();
            int maximumNamespaceCount = 0;

            while (enumerator.MoveNext())
            {
                if (maximumNamespaceCount < ((IParameter)enumerator.Current).Name.AsArray.GetLength(0))
                {
                    maximumNamespaceCount = ((IParameter)enumerator.Current).Name.AsArray.GetLength(0);
                }
            }
            return maximumNamespaceCount - 1;
        }
    }
}
