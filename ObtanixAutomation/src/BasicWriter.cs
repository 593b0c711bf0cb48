/*
 * Writes basic parameters through the shared writer base. The static step walks names and values
 * in step, refuses names that are missing, read-only or of a bit-field data type, and turns each
 * remaining value into a TextValue in the given culture. For a derived parameter with an
 * expression, the base is added first and given the value the expression yields when run backwards
 * on the new value. If that throws, the base is removed and the derived parameter is skipped with
 * a message. A failed derived setting removes the base only when this call added it, and
 * IsBaseParameter maps a collected base back to its derived parameter.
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
    internal class BasicWriter : ValueWriter
    {
        internal BasicWriter(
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
            // Names and values pair by position, and the index also advances past refused names.
            int valueIndex = 0;
            foreach (string name in parameterNames)
            {
                IBasicParameter parameter = parameterDocument.Parameter(new ParameterName(name));
                if (!IsValidParameter(parameter, name, errorMsgs)) 
                {
                    valueIndex++;
                    continue; 
                }

                // Any value type is accepted and turned to text with ToString; a null entry throws
                // NullReferenceException.
                AddParameter(parameter, parameterDocument, new TextValue(values[valueIndex].ToString(), cultureInfo), parameters, valueStore, errorMsgs);
                valueIndex++;
            }

        }
        private static bool IsValidParameter(IBasicParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null) { errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type."); return false; }
            if (parameter.Descriptor.IsReadOnly) { errorMsgs.Add(paramName, "Parameter is read-only."); return false; }
            if (IsCompositeDatatype(parameter.Descriptor.DataTypeDescriptor)) { errorMsgs.Add(paramName, "Writing composite datatypes not supported."); return false; }
            return true;
        }
        private static bool IsCompositeDatatype(IDataTypeDescriptor datatypeDesc)
        {
            // Only bit-field data types count as composite, so all other descriptors pass.
            return datatypeDesc is IBitFieldDataTypeDescriptor;
        }

        private static void AddParameter(IBasicParameter parameter, IParameterDocument parameterDocument, TextValue value, IDictionary<ParameterName, Object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // True only when AddBaseParameter itself added the base, which lets a later failure
            // remove just that base.
            bool baseAdded = false;
            if (parameter.IsDerived) 
            {
                try
                {
                    baseAdded = AddBaseParameter(parameterDocument, parameter.Descriptor, value, parameters, valueStore);
                }
                catch (Exception)
                {
                    // A value, or base value, that is refused is reported under the derived parameter's name.
                    errorMsgs.Add(parameter.Name.EscapedName, String.Format("Value {0} is not valid for setting {1}.", value, parameter.Name.DisplayName));
                    // The derived parameter is never entered, and its computed base is taken out
                    // of both the dictionary and the value store.
                    RemoveBaseParameter(parameterDocument, parameter.Descriptor, parameters, valueStore);
                    return;
                }
            }
            // A base a computed value earlier in the call already added keeps that value.
            parameters[parameter.Name] = parameter;
            if (!AddSetting(parameter.Descriptor, value, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters, valueStore, baseAdded);
            }
        }
        /// <summary>
        /// The base value is obtained by running the derived parameter's expression backwards; a
        /// missing expression or base name adds nothing. Returns whether the base was added here.
        /// </summary>
        private static bool AddBaseParameter(IParameterDocument paramDoc, ParameterDescriptor derivedParamDesc, TextValue derivedValue, IDictionary<ParameterName, Object> parameters, ValueStore valueStore)
        {
            ExpressionDescriptor expDesc = derivedParamDesc.ExpressionDescriptor;
            if (expDesc == null) { return false; }
            
            ParameterName baseParamName = expDesc.ParameterName;
            // A base already collected, whether listed directly or for an earlier derived
            // parameter, returns false without getting a new value.
            if (baseParamName == null || parameters.ContainsKey(baseParamName)) { return false; }
            
            IBasicParameter baseParam = paramDoc.Parameter(baseParamName);
            // The base enters the dictionary before its value is computed, so a throw below leaves
            // it there for the caller's catch to remove.
            parameters.Add(baseParamName, baseParam);

            // Add Settting with the base parameter value determined from the new value assigned to the derived parameter
            TextValue baseValue = expDesc.InverseEvaluate(
                derivedValue, 
                CultureInfo.InvariantCulture, 
                baseParam.Descriptor.DataTypeDescriptor
                );
            // The inverse value is computed with the invariant culture, not the writer's culture,
            // and then stored as the base's setting.
            valueStore.AddSetting(baseParam.Descriptor, baseValue, null);
            return true;
        }

        private static void RemoveParameter(IBasicParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, Object> parameters, ValueStore valueStore, bool baseAdded)
        {
            // A base written directly or for an earlier derived parameter keeps its write.
            if (baseAdded) 
            { 
                RemoveBaseParameter(parameterDocument, parameter.Descriptor, parameters, valueStore); 
            }
            parameters.Remove(parameter.Name);
        }
        private static void RemoveBaseParameter(IParameterDocument paramDoc, ParameterDescriptor paramDesc, IDictionary<ParameterName, Object> parameters, ValueStore valueStore)
        {
            // Only computed parameters yield a base name here; for any other parameter the method
            // returns without removing anything.
            ParameterName baseParamName = (paramDesc.IsComputed) ? 
                paramDesc.ComputedBaseParameterName : 
                null;
            if (baseParamName == null) { return; }
            if (parameters.ContainsKey(baseParamName))
            {
                parameters.Remove(baseParamName);
            }
            // The setting is removed only if the value store knows the base name.
            if (valueStore.GetIParameter(baseParamName) != null) 
            {
                valueStore.RemoveSetting(baseParamName);
            }
        }

        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, Object> parameters)
        {
            foreach (IBasicParameter p in parameters.Values)
            {
                // The first collected derived parameter whose computed base name equals the given
                // name wins; for example, with X derived from B and B itself collected, asking
                // about B returns true and X.
                if (p.IsDerived && p.Descriptor.ComputedBaseParameterName.Equals(param.Name))
                {
                    derivedParameter = p;
                    return true;
                }
            }
            derivedParameter = null;
            return false;
        }

        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            Dictionary<ParameterName, Object> empty = new Dictionary<ParameterName, Object>();
            // All collected parameters, bases included, go in the basic slot and the saver's first
            // list; the other slots share one empty dictionary.
            return new DeviceSettings(
                parameterDocument, 
                parameters,
                empty,
                empty,
                empty,
                empty,
                parameterDocument.SidDocument,
                new SettingsSaver(parameters.Values,
                    new System.Collections.ArrayList(),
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
