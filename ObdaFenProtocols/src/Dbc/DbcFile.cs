/*
 * Tracks one .dbc file and watches its folder for changes to it. A FileSystemWatcher filtered to
 * *.dbc reports every change, deletion and rename there, and each handler keeps only events whose
 * name matches the tracked file. Changes and deletions are passed on through FileChanged, while a
 * rename swaps in the new path. Dispose stops the watcher.
 */
using System;
using System.IO;

namespace ObdaFen.Protocols.Dbc
{
    public class DbcFile : IDisposable
    {
        private FileSystemWatcher mWatcher;
        private FileInfo mFileInfo;

        public event EventHandler<FileSystemEventArgs> FileChanged;

        public string FullPath { get { return this.mFileInfo.FullName; } }
        public string Name { get { return this.mFileInfo.Name; } }
        public string NameWithoutExtension { get { return Path.GetFileNameWithoutExtension(this.FullPath); } }

        public DbcFile(string fileName)
        {
            this.mFileInfo = new FileInfo(fileName);
            // The watcher covers every .dbc file in the folder, so the handlers must compare
            // names.
            this.mWatcher = new FileSystemWatcher(Path.GetDirectoryName(fileName), "*.dbc");
            this.mWatcher.Changed += OnWatcherChanged;
            this.mWatcher.Renamed += OnWatcherRenamed;
            this.mWatcher.Deleted += OnWatcherChanged;
            // Raising starts only after all three handlers are attached.
            this.mWatcher.EnableRaisingEvents = true;
        }

        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            if (e.Name == this.mFileInfo.Name)
            {
                if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    // A file written to event, could be bad or just changed somewhere else?
                    if (FileChanged != null)
                        FileChanged(this, e);
                }
            }
        }

        private void OnWatcherRenamed(object sender, RenamedEventArgs e)
        {
            if (e.OldName == this.mFileInfo.Name)
            {
                // Update our internal name
                this.mFileInfo = new FileInfo(e.FullPath);
            }
        }

        public void Dispose()
        {
            this.mWatcher.Dispose();
        }
    }
}
