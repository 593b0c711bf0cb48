// Saving the settings of a device into a settings file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Start asks for the groups to save (ReadyForGroups, answered by ContinueSaveWithGroups; an empty
    /// selection saves every setting), reads the device's settings into the file (SaveStarted, then
    /// SettingRead per setting), asks for notes (ReadyForNotes, answered by ContinueSaveWithNotes), and
    /// writes the file when saveToFile is set. A setting that could not be read fails the save unless
    /// ignoreReadFailures is set. Without a handler a question is answered with nothing.
    /// </summary>
    public class SaveSettingsProcedure : IDisposable
    {
        private readonly IParameterDocument _parameterDocument;
        private readonly SettingsFile _settingsFile;
        private readonly bool _saveToFile;
        private readonly bool _ignoreReadFailures;
        private Action _saveFinished;
        private Action<string> _saveFailed;
        private DeviceSettings _deviceSettings;
        private long _settingsRead;
        private bool _reading;
        private bool _ended;

        public SaveSettingsProcedure(IParameterDocument parameterDocument, SettingsFile settingsFile, bool saveToFile, bool ignoreReadFailures,
            Action saveFinished, Action<string> saveFailed)
        {
            _parameterDocument = parameterDocument;
            _settingsFile = settingsFile;
            _saveToFile = saveToFile;
            _ignoreReadFailures = ignoreReadFailures;
            _saveFinished = saveFinished;
            _saveFailed = saveFailed;
        }

        public event Action<IParameterDocument> ReadyForGroups;
        public event Action ReadyForNotes;
        public event Action<long> SaveStarted;
        public event Action<long> SettingRead;

        public void Start()
        {
            _settingsFile.AssociateWith(_parameterDocument.SidDocument);
            if (ReadyForGroups != null)
                ReadyForGroups(_parameterDocument);
            else
                ContinueSaveWithGroups(new List<GroupDescriptor>());
        }

        public void ContinueSaveWithGroups(ICollection<GroupDescriptor> groups)
        {
            if (_ended) return;
            _deviceSettings = _parameterDocument.GetSettingsForRead() as DeviceSettings;
            if (_deviceSettings == null)
            {
                Fail("The settings of this device cannot be read.");
                return;
            }
            _deviceSettings.File = _settingsFile;
            _deviceSettings.SaveSettingsGroups = groups;
            if (SaveStarted != null) SaveStarted(_deviceSettings.SaveCount);
            _reading = true;
            SaveNextSetting();
        }

        public void ContinueSaveWithNotes(string notes, ISynchronizeInvoke synchronizer)
        {
            if (_ended) return;
            _settingsFile.Notes = notes ?? string.Empty;
            if (_saveToFile)
                _settingsFile.Save(Finish, Fail, synchronizer);
            else
                Finish();
        }

        public void Cancel(string reason)
        {
            if (_ended && _saveFailed != null) _saveFailed(reason);
            Fail(reason);
        }

        public void Dispose()
        {
            _ended = true;
            _saveFinished = null;
            _saveFailed = null;
            if (_deviceSettings != null) _deviceSettings.Abort();
        }

        private void SaveNextSetting()
        {
            if (_reading && !_deviceSettings.SaveNextSetting(SettingSaved)) ReadFinished();
        }

        private void SettingSaved(bool succeeded, ParameterName name)
        {
            if (_ended) return;
            ++_settingsRead;
            if (SettingRead != null) SettingRead(_settingsRead);
            SaveNextSetting();
        }

        private void ReadFinished()
        {
            if (!_reading || _ended) return;
            _reading = false;
            if (_parameterDocument.Session == null || !_parameterDocument.Session.IsConnected)
                Fail("The connection with the device was lost.");
            else if (_deviceSettings.ReadFailed && !_ignoreReadFailures)
                Fail("Not every setting could be read from the device. See the Diagnostic Log for details.");
            else if (ReadyForNotes != null)
                ReadyForNotes();
            else
                ContinueSaveWithNotes(null, null);
        }

        private void Finish()
        {
            if (_ended) return;
            _ended = true;
            if (_saveFinished != null) _saveFinished();
        }

        private void Fail(string reason)
        {
            if (_ended) return;
            _ended = true;
            if (_deviceSettings != null) _deviceSettings.Abort();
            if (_saveFailed != null) _saveFailed(reason);
        }
    }
}
