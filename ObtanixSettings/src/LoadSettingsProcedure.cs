// Loading a settings file into a device.
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Start shows the file's load message (WaitingForPreloadMessageAcknowledge, answered by
    /// ContinueLoadWithPreloadMessage), converts a file made for another SID (ReadyToConvert, then
    /// Converted, answered by ContinueLoadAfterConversion), locks the device's I/O when lockIOAndReset is
    /// set (a running device is reported first by LockIOWarning, answered by ContinueLoadWithLockIO),
    /// runs the SID's pre-load function, writes the settings (SettingWritten per setting), runs the
    /// post-load function, saves the values in the device when saveValues is set (a device with saving
    /// disabled is reported by SaveValuesDisabled, answered by ContinueWithEnableSaveValues) and resets
    /// it when lockIOAndReset is set. Without a handler a question is answered with yes.
    /// </summary>
    public class LoadSettingsProcedure : IDisposable
    {
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _conversionLibraryDirectory;
        private readonly bool _lockIOAndReset;
        private readonly bool _saveValues;
        private readonly IUserMessages _userMessages;
        private SettingsFile _settingsFile;
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private ConvertSettingsProcedure _convertProcedure;
        private SettingsFile _convertedSettings;
        private DeviceSettings _deviceSettings;
        private FunctionWrite _functionWrite;
        private Action _enableSaveValues;
        private int _settingsWritten;
        private bool _writing;
        private bool _ended;

        public LoadSettingsProcedure(SettingsFile settingsFile, IParameterDocument parameterDocument, ISynchronizeInvoke synchronizer,
            Action loadFinished, Action<string> loadFailed, ISettingsEditor settingsEditor, string conversionLibraryDirectory,
            bool lockIOAndReset, bool saveValues, IUserMessages userMessages)
        {
            _settingsFile = settingsFile;
            ParameterDocument = parameterDocument;
            _synchronizer = synchronizer;
            _loadFinished = loadFinished;
            _loadFailed = loadFailed;
            _settingsEditor = settingsEditor;
            _conversionLibraryDirectory = conversionLibraryDirectory;
            _lockIOAndReset = lockIOAndReset;
            _saveValues = saveValues;
            _userMessages = userMessages;
        }

        public event Action<SettingsFile> WaitingForPreloadMessageAcknowledge;
        public event Action<string> ReadyToConvert;
        public event Action<ConversionResult> Converted;
        public event Action<int> GettingRunStatus;
        public event Action<string> LockIOWarning;
        public event Action<int> LockingIO;
        public event Action<string> ExecutingPreLoadFunction;
        public event Action<int> SettingWritten;
        public event Action<string, string> SaveValuesDisabled;
        public event Action Saving;
        public event Action Resetting;
        public event Action<string> ExecutingPostLoadFunction;

        public IParameterDocument ParameterDocument { get; private set; }

        /// <summary>
        /// True from the reset request on: the connection is expected to drop.
        /// </summary>
        public bool IsResetting { get; private set; }

        private ISidDocument TargetSidDocument { get { return ParameterDocument.SidDocument; } }

        private int SettingsCount { get { return _settingsFile.Count; } }

        public void Start()
        {
            if (WaitingForPreloadMessageAcknowledge != null && !string.IsNullOrEmpty(_settingsFile.LoadMessage))
                WaitingForPreloadMessageAcknowledge(_settingsFile);
            else
                ContinueLoadWithPreloadMessage();
        }

        public void ContinueLoadWithPreloadMessage()
        {
            if (_ended) return;
            if (_settingsFile.IsCompatibleWith(TargetSidDocument))
            {
                _settingsFile.Read(TargetSidDocument);
                LockIO();
                return;
            }
            _settingsFile.Read();
            _convertProcedure = new ConvertSettingsProcedure(_settingsFile, _conversionLibraryDirectory, _settingsEditor, TargetSidDocument,
                ConversionFinished, Fail, _synchronizer, _userMessages);
            _convertProcedure.Converting += message => { if (ReadyToConvert != null) ReadyToConvert(message); };
            _convertProcedure.Convert();
        }

        public void ContinueLoadAfterConversion()
        {
            ContinueLoadAfterConversion(_convertedSettings);
        }

        public void ContinueLoadAfterConversion(SettingsFile convertedSettings)
        {
            if (_ended) return;
            _settingsFile = convertedSettings;
            LockIO();
        }

        public void ContinueLoadWithLockIO()
        {
            if (_ended) return;
            if (LockingIO != null) LockingIO(SettingsCount);
            ParameterDocument.LockIO(RunPreLoadFunction, Fail, null, Fail);
        }

        public void ContinueWithEnableSaveValues()
        {
            Action enable = _enableSaveValues;
            _enableSaveValues = null;
            if (!_ended && enable != null) enable();
        }

        public void Dispose()
        {
            _ended = true;
            _loadFinished = null;
            _loadFailed = null;
            if (_convertProcedure != null) _convertProcedure.Dispose();
            if (_deviceSettings != null) _deviceSettings.Abort();
            if (_functionWrite != null) _functionWrite.Dispose();
        }

        private void ConversionFinished(ConversionResult result)
        {
            if (_ended) return;
            _convertedSettings = result.SettingsFile;
            if (Converted != null)
                Converted(result);
            else
                ContinueLoadAfterConversion(result.SettingsFile);
        }

        private void LockIO()
        {
            if (!_lockIOAndReset || !ParameterDocument.SupportsLockIO)
            {
                RunPreLoadFunction();
                return;
            }
            if (GettingRunStatus != null) GettingRunStatus(SettingsCount);
            ParameterDocument.Session.GetRunStatus((result, isRunning) =>
            {
                if (_ended) return;
                if (result == SessionRequestResult.Success && isRunning && LockIOWarning != null)
                    LockIOWarning(ParameterDocument.LockIOConfirmationMessage);
                else
                    ContinueLoadWithLockIO();
            });
        }

        private void RunPreLoadFunction()
        {
            RunFunction(PreLoadFunction, ExecutingPreLoadFunction, WriteSettings);
        }

        private void WriteSettings()
        {
            if (_ended) return;
            _deviceSettings = ParameterDocument.GetSettingsForWrite() as DeviceSettings;
            if (_deviceSettings == null)
            {
                Fail("Settings cannot be written to this device.");
                return;
            }
            _deviceSettings.File = _settingsFile;
            _deviceSettings.ExpectSaveValuesAfterSettingsLoad = _saveValues && ParameterDocument.SupportsSaveValues;
            _writing = true;
            WriteNextSetting();
        }

        private void WriteNextSetting()
        {
            if (_writing && !_deviceSettings.WriteNextSetting(SettingWrittenToDevice)) WritingFinished();
        }

        private void SettingWrittenToDevice(WriteSettingResult result, ParameterName name)
        {
            if (_ended) return;
            ++_settingsWritten;
            if (SettingWritten != null) SettingWritten(_settingsWritten);
            WriteNextSetting();
        }

        private void WritingFinished()
        {
            if (!_writing || _ended) return;
            _writing = false;
            if (_deviceSettings.WriteHasFailed)
            {
                Fail("Not every setting could be written to the device. See the Diagnostic Log for details.");
                return;
            }
            RunFunction(PostLoadFunction, ExecutingPostLoadFunction, SaveValuesInDevice);
        }

        private void SaveValuesInDevice()
        {
            if (_ended) return;
            if (!_saveValues || !ParameterDocument.SupportsSaveValues)
            {
                Reset();
                return;
            }
            if (Saving != null) Saving();
            ParameterDocument.SaveValues(Reset, Fail, PromptToEnableSaveValues, Fail, _synchronizer);
        }

        private void PromptToEnableSaveValues(string disabledMessage, string confirmationMessage, Action enableSaveValues)
        {
            _enableSaveValues = enableSaveValues;
            if (SaveValuesDisabled != null)
                SaveValuesDisabled(disabledMessage, confirmationMessage);
            else
                ContinueWithEnableSaveValues();
        }

        private void Reset()
        {
            if (_ended) return;
            if (!_lockIOAndReset)
            {
                Finish();
                return;
            }
            if (Resetting != null) Resetting();
            IsResetting = true;
            ParameterDocument.Session.Reset(result =>
            {
                if (result == SessionRequestResult.Success || result == SessionRequestResult.Unsupported)
                    Finish();
                else
                    Fail("The device could not be reset.");
            });
        }

        private FunctionDescriptor PreLoadFunction
        {
            get { return TargetSidDocument is SidDocument ? ((SidDocument)TargetSidDocument).PreSettingsLoadFunction : null; }
        }

        private FunctionDescriptor PostLoadFunction
        {
            get { return TargetSidDocument is SidDocument ? ((SidDocument)TargetSidDocument).PostSettingsLoadFunction : null; }
        }

        private void RunFunction(FunctionDescriptor function, Action<string> executing, Action next)
        {
            if (_ended) return;
            if (function == null)
            {
                next();
                return;
            }
            if (executing != null) executing(function.Name.DisplayName);
            _functionWrite = new FunctionWrite(function, null, next, Fail, ParameterDocument, _synchronizer);
        }

        private void Finish()
        {
            if (_ended) return;
            _ended = true;
            if (_loadFinished != null) _loadFinished();
        }

        private void Fail(string reason)
        {
            if (_ended) return;
            _ended = true;
            if (_deviceSettings != null) _deviceSettings.Abort();
            if (_loadFailed != null) _loadFailed(reason);
        }
    }
}
