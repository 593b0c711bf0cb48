/*
 * Writes a set of named values to a connected device one setting at a time and reports the end of
 * the run through a callback. The constructor has a caller-supplied delegate turn the names and
 * values into parameters, a ValueStore and early error messages. A subclass-built DeviceSettings
 * then writes the settings in a chain: each ValueWritten callback records a result and asks for
 * the next write until WriteNextSetting returns false. A Reconnecting event on the session ends
 * the run early with a shared "Connection Lost" message. ErrorMessages then yields one message per
 * requested name, in request order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    abstract class ValueWriter
    {
        /// <summary>
        /// Fills the parameter dictionary, value store and error messages from the names and
        /// values; whatever it leaves in the dictionary decides whether anything is written.
        /// </summary>
        internal delegate void AddParametersDelegate(
            string[] parameterNames,
            IList values,
            Dictionary<ParameterName, object> parameters,
            IParameterDocument parameterDocument,
            CultureInfo cultureInfo,
            ValueStore valueStore,
            IDictionary<string, string> errorMsgs);

        /// <summary>
        /// Holds the settings to write and becomes the File of the device settings.
        /// </summary>
        private readonly ValueStore _valueStore = new ValueStore();

        private readonly DeviceSettings _deviceSettings;

        private readonly ISession _session;

        private readonly String[] _parameterNames;

        private readonly Dictionary<ParameterName, object> _parameters;

        /// <summary>
        /// Keyed by escaped parameter name; an empty string marks a success, and the "Unknown" key
        /// holds a message for every name without its own entry.
        /// </summary>
        private readonly IDictionary<string, string> _writeErrorMsgs;

        private readonly Action _valuesWritten;

        /// <summary>
        /// Set once completion has been signalled, so later write callbacks are ignored.
        /// </summary>
        private bool _valuesSignalled;

        internal const string UnknowParameterNameFlag = "Unknown";

        /// <summary>
        /// The names and values must pair up by count; completion is signalled here only when
        /// nothing is left to write, otherwise from ValueWritten or Reconnecting.
        /// </summary>
        internal ValueWriter(string[] parameterNames,
            IList values, IParameterDocument parameterDocument,
            Action valuesWritten, AddParametersDelegate addParameters,
            CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
        {
            if (parameterNames.Length != values.Count)
            {
                throw new ArgumentException("Not as many values as parameters specified.");
            }

            _parameterNames = parameterNames;
            _session = parameterDocument.Session;
            _valuesWritten = valuesWritten;
            _parameters = new Dictionary<ParameterName, object>();
            _writeErrorMsgs = new Dictionary<string, string>();

            addParameters(parameterNames, values, _parameters, parameterDocument, cultureInfo,
                _valueStore, _writeErrorMsgs);

            // With nothing to write, completion is signalled at once and construction stops there.
            if (_parameters.Count == 0)
            {
                _valuesWritten();
                return;
            }

            // Built only when there are parameters, so _deviceSettings stays null on the
            // early-return path.
            _deviceSettings = GetDeviceSettings(_parameters, parameterDocument, applicationProtocolFactory);
            _deviceSettings.ExpectSaveValuesAfterSettingsLoad = false;
            _deviceSettings.File = _valueStore;

            // The connection is checked before subscribing, so a disconnected session throws
            // without leaving a Reconnecting handler attached.
            if (!_session.IsConnected)
            {
                throw new InvalidOperationException("Device is not connected.");
            }

            _session.Reconnecting += Reconnecting;

            // Starts the chain; each finished write calls ValueWritten, which requests the next
            // one.
            _deviceSettings.WriteNextSetting(ValueWritten);
        }



        protected abstract DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory);



        /// <summary>
        /// Reports whether param is a base of another parameter being written, passing that one out
        /// through derivedParameter so a failure is filed under its name.
        /// </summary>
        protected abstract bool IsBaseParameter(IParameter param,
           out IParameter derivedParameter,
           IDictionary<ParameterName, object> parameters);



        /// <summary>
        /// Example: for names A and B where A succeeded and the connection was then lost, the
        /// result is an empty string for A and "Connection Lost" for B.
        /// </summary>
        internal ICollection<string> ErrorMessages
        {
            get
            {
                var errorMsgs = new List<string>();
                foreach (var parameterName in _parameterNames)
                {
                    if (_writeErrorMsgs.ContainsKey(parameterName))
                    {
                        errorMsgs.Add(_writeErrorMsgs[parameterName]);
                    }
                    else if(_writeErrorMsgs.ContainsKey(UnknowParameterNameFlag))
                    {
                        errorMsgs.Add(_writeErrorMsgs[UnknowParameterNameFlag]);
                    }
                    else
                    {
                        errorMsgs.Add(string.Empty);
                    }
                }
                return errorMsgs;
            }
        }

        /// <summary>
        /// On any exception from the descriptor conversion or the store, records the message under
        /// the descriptor's escaped name and returns false.
        /// </summary>
        protected static bool AddSetting(ParameterDescriptor descriptor, TextValue value,
            ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                // Validate the descriptor first because we don't ever otherwise for TextValue's.
                // We want the exception if we can't handle the parameter.
                var sd = descriptor.ToSettingDescriptor;

                valueStore.AddSetting(descriptor, value, null);
            }
            catch (Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }
            return true;
        }

        private void ValueWritten(WriteSettingResult result,
            ParameterName parameterName)
        {
            // Drops callbacks that arrive after completion, such as after a reconnect.
            if (_valuesSignalled)
            {
                return;
            }
            string errorMsg = string.Empty;
            string refinedParameterName = parameterName.EscapedName;
            if (result == WriteSettingResult.Failure)
            {
                errorMsg = "Failure writing " + parameterName.DisplayName;
                IParameter parameter = (IParameter)_parameters[parameterName];
                
                IParameter derivedParameter;
                // A failed base parameter is reported under its derived parameter's name.
                if (parameter != null && IsBaseParameter(parameter, out derivedParameter, _parameters))
                {
                    refinedParameterName = derivedParameter.Name.EscapedName;
                }
            }

            // An empty entry marks an earlier successful write and may be overwritten; any other
            // existing entry is kept.
            string existingMsg;
            if (!_writeErrorMsgs.TryGetValue(refinedParameterName, out existingMsg)
                || existingMsg == string.Empty)
            {
                _writeErrorMsgs[refinedParameterName] = errorMsg;
            }

            // When no setting is left to write, the run is complete.
            if (!_deviceSettings.WriteNextSetting(ValueWritten))
            {
                SignalValuesWritten(_session);
            }
        }

        private void Reconnecting(ISession session)
        {
            // ErrorMessages gives this message to every name that has no entry of its own.
            _writeErrorMsgs.Add(UnknowParameterNameFlag, "Connection Lost");
            SignalValuesWritten(session);
        }

        private void SignalValuesWritten(ISession session)
        {
            // Detaches the handler and sets the flag before notifying, so later ValueWritten calls
            // return at once.
            session.Reconnecting -= Reconnecting;
            _valuesSignalled = true;
            _valuesWritten();
        }
    }
}
