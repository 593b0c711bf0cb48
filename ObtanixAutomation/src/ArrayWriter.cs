/*
 * Writes array-type parameters through the shared writer base. The static step handed to the base
 * walks names and values in step. It resolves each name as an array parameter, refuses missing or
 * read-only ones with a message, and wraps the matching string array in a TextValue with the given
 * culture. Each accepted parameter is put in the dictionary and its setting registered with the
 * value store; if registration fails, the parameter is taken out again. Array parameters never act
 * as bases, and the device settings put them in the array slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Overrides virtual method. Default in Dispose(bool) is sufficient.")]
    internal class ArrayWriter : ValueWriter
    {
        internal ArrayWriter(
            string[] parameterNames,
            IList values,
            IParameterDocument parameterDocument,
            Action valuesWritten,
            CultureInfo cultureInfo,
            IApplicationProtocolFactory applicationProtocolFactory
            )
            : base(
                parameterNames,
                values,
                parameterDocument,
                valuesWritten,
                new AddParametersDelegate(AddParameters),
                cultureInfo,
                applicationProtocolFactory
                )
        {
        }

        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, Object> parameters, IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // valueIndex pairs the n-th name with the n-th value and also moves on for refused
            // names; with names A, B and A refused, B still takes values[1].
            int valueIndex = 0;
            foreach (string name in parameterNames)
            {
                IArrayParameter parameter = parameterDocument.GetArrayParameter(new ParameterName(name));
                if (!IsValidParameter(parameter, name, errorMsgs)) 
                {
                    valueIndex++;
                    continue; 
                }
                // Each value must be a string array; any other type throws InvalidCastException
                // here.
                string[] value = (string[])values[valueIndex];

                AddParameter(parameter, parameterDocument, new TextValue(value, cultureInfo), parameters, valueStore, errorMsgs);
                valueIndex++;
            }
        }
        private static bool IsValidParameter(IArrayParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null) { errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type."); return false; }
            // Read-only is checked after null, so a missing parameter gets only the not-found
            // message.
            if (parameter.Descriptor.IsReadOnly) { errorMsgs.Add(paramName, "Parameter is read-only."); return false; }

            return true;
        }

        private static void AddParameter(IArrayParameter parameter, IParameterDocument parameterDocument, TextValue value, IDictionary<ParameterName, Object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            parameters.Add(parameter.Name, parameter);
            // The entry goes in before the setting is tried, so a false result from AddSetting is
            // undone by taking the entry out.
            if (!AddSetting(parameter.Descriptor, value, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }
        private static void RemoveParameter(IArrayParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, Object> parameters)
        {
            parameters.Remove(parameter.Name);
        }

        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, Object> parameters)
        {
            // can't be base parameter
            derivedParameter = param;
            // The out value is the input itself rather than null, while false says no derived
            // parameter owns it.
            return false;
        }

        /// <summary>
        /// The array parameters go in the array slot of both DeviceSettings and its saver (the
        /// saver's second list).
        /// </summary>
        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // One empty dictionary fills all four unused slots.
            Dictionary<ParameterName, Object> empty = new Dictionary<ParameterName, Object>();
            return new DeviceSettings(parameterDocument,
                empty,
                parameters,
                empty,
                empty,
                empty,
                parameterDocument.SidDocument,
                new SettingsSaver(new System.Collections.ArrayList(),
                    parameters.Values,
                    new System.Collections.ArrayList(),
                    new System.Collections.ArrayList(),
                    new System.Collections.ArrayList(),
                    parameterDocument.Session,
                    applicationProtocolFactory
                    )
                );
        }
    }
}
