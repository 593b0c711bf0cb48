/*
 * Runs a single conversion of a settings file to a target SID document and reports the outcome
 * through the supplied callbacks. Convert takes the first path that applies. An already compatible
 * file is reported unchanged. Otherwise a conversion built from the library directory runs, with
 * ConversionFinished and ConversionFailed as its callbacks. Failing that, strict targets fail, and
 * all other targets get the settings transferred into a new file. A private state field tracks
 * progress, so Convert requires the Initial state and late conversion callbacks are ignored once
 * the procedure is cancelled, disposed or failed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class ConvertSettingsProcedure : IDisposable
    {
        /// <summary>
        /// Initial is the enum's default, so a new instance starts there. No code sets it back, so
        /// Convert can run only once per instance.
        /// </summary>
        private enum State
        {
            Initial,
            ReadyToConvert,
            SpecificationMismatch,
            ConversionCancelledOrFailed,
            ConversionSucceeded
        }

        private SettingsFile _originalSettingsFile;
        private SettingsConversion _settingsConversion;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _conversionLibraryDirectory;
        private readonly Action<ConversionResult> _conversionFinished;
        /// <summary>
        /// Not readonly because SignalFailed sets it to null after using it, so SignalFailed
        /// reports a failure at most once.
        /// </summary>
        private Action<string> _conversionFailed;
        private readonly ISidDocument _targetSidDocument;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly IUserMessages _userMessages;
        private readonly string _targetSettingsFileName;
        private readonly SettingsFileDifference _settingsFileDifference;

        private State _currentState;

        public ConvertSettingsProcedure(
            SettingsFile settingsFile,
            string conversionLibraryDirectory,
            ISettingsEditor settingsEditor,
            ISidDocument sidDocument,
            Action<ConversionResult> conversionFinished,
            Action<string> conversionFailed,
            ISynchronizeInvoke dispatcher,
            IUserMessages userMessages,
            string targetSettingsFileName = null)
        {
            _originalSettingsFile = settingsFile;
            _settingsEditor = settingsEditor;
            _targetSidDocument = sidDocument;
            _conversionLibraryDirectory = conversionLibraryDirectory;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;
            _dispatcher = dispatcher;
            _userMessages = userMessages;
            // Without an explicit name, the target's identifier is used: identifier "A1" gives "A1
            // Default Settings".
            _targetSettingsFileName = targetSettingsFileName ?? _targetSidDocument.Identifier + " Default Settings";
            // Created once and handed to every success result, and also to the SettingsFile
            // constructor in the transfer path.
            _settingsFileDifference = new SettingsFileDifference(_originalSettingsFile.FilePath, _targetSettingsFileName);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The cancelled state makes ConversionFinished and ConversionFailed return early if a
            // running conversion calls back after disposal. The finish and failure callbacks
            // themselves are not cleared.
            _currentState = State.ConversionCancelledOrFailed;
            ClearDelegates();
        }

        private void ClearDelegates()
        {
            Converting = null;
        }

        #endregion

        public event Action<string> Converting;

        public bool Finished
        {
            get
            {
                // ReadyToConvert, which is set while a library conversion runs, counts as not
                // finished.
                return _currentState == State.ConversionCancelledOrFailed || _currentState == State.ConversionSucceeded;
            }
        }

        public void Convert()
        {
            // Throws InvalidOperationException on a second call, or after Cancel or Dispose.
            VerifyCurrentStateIs(State.Initial);

            // A compatible file is passed through as it is, with no Converting event and no new
            // file.
            if (_originalSettingsFile.IsCompatibleWith(_targetSidDocument))
            {
                SignalConverted(_originalSettingsFile, _settingsFileDifference);
                return;
            }

            // With no library directory the builder is skipped. A built conversion that is null or
            // cannot convert also falls through to the strict check below.
            if (_conversionLibraryDirectory != null)
            {
                using (SettingsConversionBuilder builder = new SettingsConversionBuilder(_targetSidDocument, _originalSettingsFile, _settingsEditor, _conversionLibraryDirectory, _dispatcher))
                {
                    _settingsConversion = builder.Build();

                    if (_settingsConversion != null && _settingsConversion.CanConvert)
                    {
                        ConvertSettings();
                        return;
                    }
                }
            }

            // Strict targets refuse the fallback transfer. The full path goes to the trace log,
            // while the user message shows only the file name.
            if (_targetSidDocument.EnforceStrictSettingsConversion)
            {
                Trace.WriteLine(string.Format("Could not convert {0} settings file to {1} specification because no conversion library found",
                    _originalSettingsFile.FilePath,
                    _targetSidDocument.Specification));

                SignalFailed(string.Format(
                    "The settings file {0} could not be converted to match the device application {1}",
                    Path.GetFileName(_originalSettingsFile.FilePath),
                    _targetSidDocument.Specification));
                return;
            }

            TransferSourceSettingsToTarget();
        }

        private void TransferSourceSettingsToTarget()
        {
            SettingsFile convertedFile = new SettingsFile(_originalSettingsFile, _targetSidDocument, _targetSettingsFileName, _settingsFileDifference);

            SignalConverted(convertedFile, _settingsFileDifference);
        }

        /// <summary>
        /// Unlike SignalFailed, this does not clear the failure callback, and it does nothing if
        /// the callback was already cleared.
        /// </summary>
        public void Cancel(string reason)
        {
            _currentState = State.ConversionCancelledOrFailed;
            if (_conversionFailed != null)
            {
                _conversionFailed(reason);
            }
        }

        private void ConvertSettings()
        {
            // Raises the progress text before the conversion starts and moves the state to
            // ReadyToConvert.
            SignalConverting();

            Trace.WriteLine(string.Format("Converting a settings file from {0} to {1}",
                _originalSettingsFile.SidSpecification,
                _targetSidDocument.Specification));

            try
            {
                _settingsConversion.Convert(
                    _originalSettingsFile.FilePath,
                    _userMessages,
                    ConversionFinished,
                    ConversionFailed);
            }
            catch (Exception exception)
            {
                // A synchronous throw is handled like a reported failure, so the caller gets the
                // failure callback and not the exception.
                ConversionFailed(exception.ToString());
            }
        }

        private void ConversionFinished(SettingsFile convertedSettings)
        {
            if (_currentState == State.ConversionCancelledOrFailed)
            {
                // Conversion was cancelled while the conversion was running
                return;
            }

            // Replacing the stored file makes SignalConverted read IsPartial from the converted
            // file instead of the source.
            _originalSettingsFile = convertedSettings;
            SignalConverted(_originalSettingsFile, _settingsFileDifference);
        }

        private void ConversionFailed(string failure)
        {
            if (_currentState == State.ConversionCancelledOrFailed)
            {
                // Conversion was cancelled already
                return;
            }

            // The detailed failure text goes only to the trace log. The user gets a fixed message
            // that points to the diagnostic log.
            Trace.WriteLine("Error converting settings file: " + failure);
            SignalFailed("Settings file could not be converted.  Select 'Help' and then 'Diagnostic Log...' from the menu for details.");
        }

        private void SignalConverting()
        {
            _currentState = State.ReadyToConvert;

            if (Converting != null)
            {
                string convertingText = string.Format("Converting a settings file from {0} to {1}",
                    _originalSettingsFile.SidSpecification,
                    _targetSidDocument.Specification);

                Converting(convertingText);
            }
        }

        private void SignalConverted(SettingsFile convertedFile, SettingsFileDifference settingsFileDifference)
        {
            _currentState = State.ConversionSucceeded;

            // IsPartial is read from the field at call time. That is the source file on the
            // compatible and transfer paths, and the converted file after a library conversion.
            _conversionFinished(new ConversionResult(
                convertedFile,
                settingsFileDifference,
                _targetSidDocument.AllowPartialSettingsCreation,
                _targetSidDocument.AllowSettingsCreationFromDefaultValues,
                _originalSettingsFile.IsPartial));
        }

        private void SignalFailed(string failure)
        {
            _currentState = State.ConversionCancelledOrFailed;

            // The callback is null after the first failure, so a later SignalFailed only updates
            // the state.
            if (_conversionFailed != null)
            {
                _conversionFailed(failure);
                _conversionFailed = null;
            }
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
