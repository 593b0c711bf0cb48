/*
 * Extends a recently used file entry with the notes read from a settings file header, plus a
 * callback that opens the file when the entry is chosen.
 */
using System;
using Obtanix.Settings;

namespace Obtanix.ToolKit
{
    public class SettingsFileMruItem : FileMruItem
    {
        private Action<string> _openSettingsFileRequested;

        public SettingsFileMruItem(string filePath, Action<string> openSettingsFileRequested)
            : base(filePath)
        {
            InitializeSettingsFileProperties(filePath);
            _openSettingsFileRequested = openSettingsFileRequested;
        }

        public string SettingsNotes { get; private set; }

        public void SettingsFileSelected()
        {
            _openSettingsFileRequested(FilePath);
        }

        #region Private Methods

        private void InitializeSettingsFileProperties(string fileName)
        {
            SettingsFile settingsFile = null;
            // Any failure while opening or reading the header puts the exception message in
            // SettingsNotes, so the constructor does not throw for a missing or unreadable file.
            try
            {
                settingsFile = new SettingsFile(fileName);
                settingsFile.ReadHeader();

                SettingsNotes = settingsFile.Notes;
            }
            catch (Exception e)
            {
                SettingsNotes = e.Message;
            }
            finally
            {
                // settingsFile stays null if its constructor threw, so only an object that was
                // created gets disposed.
                if (settingsFile != null)
                {
                    settingsFile.Dispose();
                }
            }
        }
        #endregion Private Methods
    }
}
