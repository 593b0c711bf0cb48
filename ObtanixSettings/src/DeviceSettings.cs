// The settings of a device, read into and written from a settings file.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public delegate void SaveSettingDelegate(bool succeeded, ParameterName parameterName);

    public delegate void WriteSettingDelegate(WriteSettingResult result, ParameterName parameterName);

    public enum WriteSettingResult
    {
        Success,
        Error,
        Skipped,
        Failure = Error
    }

    /// <summary>
    /// The setting parameters of a device document: SaveNextSetting reads them into File (through the
    /// SettingsSaver), WriteNextSetting writes File's values to them (through a SettingsLoader). Both
    /// are called again after each reported setting until they return false.
    /// </summary>
    public class DeviceSettings : IDeviceSettings
    {
        private readonly SettingsLoader _loader;
        private readonly SettingsSaver _saver;

        public DeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters,
            IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, SettingsSaver settingsSaver)
        {
            _loader = new SettingsLoader(parameterDocument, parameters.Values, arrayParameters.Values, lookupTableParameters.Values,
                logicManagerParameters.Values, structureParameters.Values);
            _saver = settingsSaver;
            SidDocument = sidDocument;
            Count = parameters.Count + arrayParameters.Count + lookupTableParameters.Count + logicManagerParameters.Count + structureParameters.Count;
        }

        public ISidDocument SidDocument { get; private set; }

        public int Count { get; private set; }

        public ISettingsFile File
        {
            set
            {
                _loader.SetSettingsFile(value);
                _saver.File = value;
            }
        }

        public ICollection<GroupDescriptor> SaveSettingsGroups
        {
            set { _saver.SaveSettingsGroups = value; }
        }

        public bool ExpectSaveValuesAfterSettingsLoad
        {
            get { return _loader.ExpectSaveValuesAfterLoad; }
            set { _loader.ExpectSaveValuesAfterLoad = value; }
        }

        public int SaveCount { get { return _saver.SaveCount; } }

        public bool ReadFailed { get { return _saver.ReadFailed; } }

        public bool WriteHasFailed { get { return _loader.WriteHasFailed; } }

        public bool SaveNextSetting(SaveSettingDelegate settingSaved)
        {
            return _saver.SaveNextSetting(settingSaved);
        }

        public bool WriteNextSetting(WriteSettingDelegate settingWritten)
        {
            return _loader.WriteNextSetting(settingWritten);
        }

        public void Abort()
        {
            _saver.Abort();
            _loader.Abort();
        }

        public static void TraceSaveError(IParameter parameter, string identifier, string message)
        {
            Trace.WriteLine(string.Format("Setting {0} ({1}) was not saved: {2}", parameter.Name.DisplayName, identifier, message), "DeviceSettings");
        }

        public static void TraceWriteError(IParameter parameter, string identifier, string message)
        {
            Trace.WriteLine(string.Format("Setting {0} ({1}) was not written: {2}", parameter.Name.DisplayName, identifier, message), "DeviceSettings");
        }
    }
}
