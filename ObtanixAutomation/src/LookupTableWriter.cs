/*
 * Turns lookup-table values into pending device settings by plugging a table-specific step into
 * the shared ValueWriter flow. The constructor hands AddParameters to the base class, which calls
 * it with parameter names, a parallel list of LookupTableValue objects and the stores to fill.
 * Each table that resolves and converts is kept in the parameters dictionary with its setting in
 * the ValueStore. Each failure leaves one entry in errorMsgs instead. GetDeviceSettings then wraps
 * the kept parameters so they can be saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    internal class LookupTableWriter : ValueWriter
    {
        internal LookupTableWriter(string[] parameterNames,
                                   IList values,
                                   IParameterDocument parameterDocument,
#pragma warning disable 1591
                                   Action valuesWritten,
#pragma warning restore 1591
                                   System.Globalization.CultureInfo cultureInfo,
                                   IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames,
                   values,
                   parameterDocument,
                   valuesWritten,
                   AddParameters,
                   cultureInfo,
                   applicationProtocolFactory)
        {
        }

        /// <summary>
        /// Matched to the constructor's delegate signature so the base class can call it; names and
        /// values are paired by position, so values must hold at least as many entries as
        /// parameterNames.
        /// </summary>
        private static void AddParameters(string[] parameterNames,
                                          IList values,
                                          Dictionary<ParameterName, object> parameters,
                                          IParameterDocument parameterDocument,
                                          System.Globalization.CultureInfo cultureInfo,
                                          ValueStore valueStore,
                                          IDictionary<string, string> errorMsgs)
        {
            // A hand-kept index rather than foreach over values, so that each name stays aligned
            // with the value at the same position.
            int index = 0;
            foreach (string paramName in parameterNames)
            {
                var param = parameterDocument.GetTableParameter(new ParameterName(paramName));

                // A name that does not resolve to a lookup table still advances the index,
                // otherwise every later value would be written to the wrong table.
                if (!IsValidParameter(param, paramName, errorMsgs))
                {
                    ++index;
                    continue;
                }

                // Convert the input and output value arrays into TextValue type for SID behaviors to use.
                TextValue outputTextValue = new TextValue((values[index] as LookupTableValue).OutputArray.Select(data => Convert.ToString(data)).ToArray(),
                  cultureInfo);

                // Each index array becomes its own TextValue: one for a two-dimensional table, two
                // for a three-dimensional one (breakpoints, then curve values).
                List<TextValue> indexTextValues = new List<TextValue>();

                // The same "as" cast as for the outputs; an entry that is not a LookupTableValue
                // yields null and the property access throws.
                foreach (var indexArrayValues in (values[index] as LookupTableValue).IndexArray)
                {
                    // Convert.ToString turns a null element into an empty string, so gaps in the
                    // input reach the store as empty text.
                    TextValue indexTextValue = new TextValue(indexArrayValues.Select(data => Convert.ToString(data)).ToArray(),
                        cultureInfo);

                    indexTextValues.Add(indexTextValue);
                }

                AddParameter(param, parameterDocument, outputTextValue, indexTextValues.ToArray(), parameters, valueStore, errorMsgs);

                ++index;
            }
        }

        private static bool IsValidParameter(LookupTableParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null)
            {
                errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The parameter is registered before its setting is stored, then taken back out if storing
        /// fails, so only tables with a stored setting reach GetDeviceSettings.
        /// </summary>
        private static void AddParameter(LookupTableParameter parameter,
                                         IParameterDocument parameterDocument,
                                         TextValue value,
                                         TextValue[] indexValues,
                                         IDictionary<ParameterName, object> parameters,
                                         ValueStore valueStore,
                                         IDictionary<string, string> errorMsgs)
        {
            // parameters is a Dictionary created by the caller, so a parameter name listed twice
            // makes this Add throw.
            parameters.Add(parameter.Name, parameter);

            if (!AddSetting(parameter.Descriptor, value, indexValues, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }

        /// <summary>
        /// Any exception from the store, such as a value that cannot be parsed for the table's
        /// type, becomes an error message keyed by the escaped table name rather than stopping the
        /// other tables.
        /// </summary>
        private static bool AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                valueStore.AddSetting(descriptor, outputValue, indexValues);
            }
            catch (Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }

            return true;
        }

        private static void RemoveParameter(LookupTableParameter parameter,
                                            IParameterDocument parameterDocument,
                                            IDictionary<ParameterName, object> parameters)
        {
            parameters.Remove(parameter.Name);
        }

        /// <summary>
        /// Method implemented for abstract base class.
        /// LookupTableWriter doesn't support derived parameters, so it returns False and hands back the input parameter.
        /// </summary>
        /// <param name="param">Current Parameter object</param>
        /// <param name="derivedParameter">Set to the current Parameter object</param>
        /// <param name="parameters">List of current Parameter objects</param>
        /// <returns>False</returns>
        protected override bool IsBaseParameter(IParameter param,
                                    out IParameter derivedParameter,
                                    IDictionary<ParameterName, object> parameters)
        {
            derivedParameter = param;
            return false;
        }
        #region Overriden Methods

        /// <summary>
        /// Returns DeviceSettings object based on the parameters input.
        /// </summary>
        /// <param name="parameters">The array of parameters to be checked.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="applicationProtocolFactory">The protocol factory for the session.</param>
        /// <returns>The DeviceSetting object.</returns>
        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // One empty dictionary fills every settings category except the one that receives the
            // tables, so this writer saves nothing beyond lookup tables.
            Dictionary<ParameterName, object> empty = new Dictionary<ParameterName, object>();

            return new DeviceSettings(parameterDocument, empty, empty, parameters, empty, empty, parameterDocument.SidDocument, new SettingsSaver(new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory));
        }
        #endregion
    }
}
