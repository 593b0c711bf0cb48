/*
 * Checks whether a settings file on disk matches the device's current settings. The constructor
 * reads the file and queues, on the dispatcher, a save of the device's settings into a temporary
 * file. The save procedure then asks back for groups, resolved by name from the parameter
 * document's SidDocument, and for notes. When the save finishes, the two files are compared both
 * ways for missing settings and for differing values. Every ending, whether a finished comparison,
 * a read or save failure or an unknown group name, runs through CompareFinished, which calls the
 * finished callback and then disposes, deleting the temporary file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    internal class CompareSettingsAsync : IDisposable
    {
        /// <summary>
        /// May be null; SignalFinished then does nothing.
        /// </summary>
        private Action _finished;
        private readonly SettingsFile _originalSettings;
        private readonly SettingsFile _deviceSettings;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly string[] _settingsGroupNames;
        private readonly string _temporarySettingsFilePath;

        private SaveSettingsProcedure _saveProcedure;
        private Device _device;
        private bool _settingsMatch;

        /// <summary>
        /// Later Dispose calls, after the one CompareFinished makes, return at once.
        /// </summary>
        private bool _disposed;

        internal CompareSettingsAsync(Device device, string filePath, string[] settingsGroupNames, ISynchronizeInvoke dispatcher, Action finished)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _dispatcher = dispatcher;
            _finished = finished;
            
            // save the on-disk settings file for later comparison operation
            try
            {
                _originalSettings = new SettingsFile(filePath);
                _originalSettings.Read();
            }
            catch (Exception )
            {
                // On a bad file, the callback fires and the object is disposed before the
                // constructor returns; no temporary file or save is started.
                Abort(new ArgumentException("Error reading the settings file: " + filePath + ". The file may not be a valid settings file."));
                return;
            }

            _temporarySettingsFilePath = CreateTemporarySettingsFilePath();
            _deviceSettings = new SettingsFile(_temporarySettingsFilePath);
            
            // Only queues the save; the constructor returns before the save runs.
            StartSave();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            if (_saveProcedure != null) { _saveProcedure.Dispose(); }
            if (_deviceSettings != null)
            {
                _deviceSettings.Dispose();
                // The SettingsFile is disposed before its file is deleted.
                if (File.Exists(_temporarySettingsFilePath)) { File.Delete(_temporarySettingsFilePath); }
            }
        }

        public Exception Exception { get; set; }
        public bool SettingsMatch { get { return _settingsMatch; } }

        private string CreateTemporarySettingsFilePath()
        {
            // Temp folder plus local time to the second, with the month abbreviation taken from
            // the current culture.
            return Path.GetTempPath() + "__DeviceSettings." + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset";
        }

        private void StartSave()
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _saveProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _deviceSettings, true, false, SaveFinished, SaveFailed);
                    // Handlers are attached before Start so neither readiness request is missed.
                    _saveProcedure.ReadyForGroups += ReadyForGroups;
                    _saveProcedure.ReadyForNotes += ReadyForNotes;

                    Trace("Starting to save settings");
                    _saveProcedure.Start();
                }
                catch (Exception ex)
                {
                    Abort(new Exception("Failed to save settings", ex));
                }
            }), null);
        }

        private void SignalFinished() { if (_finished != null) { _finished(); } }

        private void SaveFinished()
        {
            Trace("Finished saving settings");
            CompareSettings();
        }
        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var groups = new System.Collections.Generic.List<GroupDescriptor>();
            if (_settingsGroupNames != null)
            {
                foreach (string groupName in _settingsGroupNames)
                {
                    bool nameFound = false;
                    // Names match case-sensitively, and the first group with that name is taken.
                    foreach (GroupDescriptor group in parameterDocument.SidDocument.GroupDescriptors.Values)
                    {
                        if (group.Name.Equals(groupName))
                        {
                            groups.Add(group);
                            nameFound = true;
                            break;
                        }
                    }
                    // An unknown name aborts and disposes, and the save does not continue;
                    // a null name list passes an empty list.
                    if (!nameFound) { Abort(new Exception("Invalid group name: " + groupName)); return; }
                }
            }
            // Groups are passed in the order of the requested names.
            _saveProcedure.ContinueSaveWithGroups(groups);
        }
        private void ReadyForNotes()
        {
            _saveProcedure.ContinueSaveWithNotes("Temporary settings for comparison", _dispatcher);
        }
        private void CompareSettings()
        {
            Trace("Comparing settings");
            // A match needs all three counts at zero; the && chain stops at the first nonzero one.
            _settingsMatch = 0 == _originalSettings.GetSettingsMissingFrom(_deviceSettings).Count() &&
                0 == _deviceSettings.GetSettingsMissingFrom(_originalSettings).Count() &&
                0 == _originalSettings.GetParameterValueDifferences(_deviceSettings).Count();

            CompareFinished();
        }
        private void CompareFinished()
        {
            Trace("Compare finished");
            SignalFinished();
            // The callback runs before the temporary file is deleted.
            Dispose();
        }
        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            // SettingsMatch stays false after an abort because only CompareSettings sets it.
            Exception = exception;
            CompareFinished();
        }
        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, this.GetType().FullName);
        }
    }
}
