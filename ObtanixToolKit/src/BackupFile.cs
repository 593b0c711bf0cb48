using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// This class encapsulates handling of a .backup file to a specified file path.
    /// </summary>
    public class BackupFile
    {
        /// <summary>
        /// Constructor for the BackupFile class
        /// </summary>
        /// <param name="fileName">The absolute file path</param>
        public BackupFile(string fileName)
        {
            // The backup sits beside the file with ".backup" appended, e.g. "license.dat" becomes
            // "license.dat.backup".
            _originalFile = new FileInfo(fileName);
            _backupFile = new FileInfo(fileName + ".backup");
        }

        /// <summary>
        /// Method used to backdup an original file
        /// </summary>
        public bool Backup()
        {
            // backup the original license file for this session
            //  -try first, and if it doesn't work go one.
            try
            {
                // A missing original is not an error: nothing is copied and Backup still returns
                // true.
                if (_originalFile.Exists)
                {
                    // Overwrites any earlier backup, so only the latest copy is kept.
                    _originalFile.CopyTo(_backupFile.FullName, true);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("Unable to create a backup copy of the file: " + _originalFile.FullName + " " + exception.Message);
                // Failure is traced and reported as false rather than thrown, so callers can carry
                // on without a backup.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method used to restore a backup file to its original value
        /// </summary>
        public void Restore()
        {
            // restore the license file from the backup
            try
            {
                // Without a backup file Restore does nothing; MoveTo consumes the backup, so a
                // second Restore finds nothing.
                if (_backupFile.Exists)
                {
                    File.Delete(_originalFile.FullName);
                    _backupFile.MoveTo(_originalFile.FullName);
                }
            }
            catch (Exception exception)
            {
                
                // Any failure becomes an IOException whose message tells the user to rename the
                // backup by hand.
                throw new IOException("Unable to restore from the backup file '" + _backupFile.Name + "':\n\n" + exception.Message + "\n\nTry manually restoring the backup file by removing the .backup extension from the file name.");

            }

        }

        private FileInfo _originalFile;
        private FileInfo _backupFile;
    }
}
