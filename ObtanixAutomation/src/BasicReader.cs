/*
 * Reads basic parameters through the shared reader base. The static per-name step resolves each
 * name and records a message when it does not resolve. For a derived parameter, the step first
 * adds its base so the base is collected alongside it; entries are keyed by parameter name and
 * never duplicated. The overrides build a settings saver with the collected parameters in its
 * first list, fetch values through the value store's basic call, and register each descriptor with
 * a null value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Overrides virtual method. Default in Dispose(bool) is sufficient.")]
    internal class BasicReader : ValueReader
    {
        internal BasicReader(
            string[] parameterNames,
            IParameterDocument parameterDocument,
            Action valuesRead,
            IApplicationProtocolFactory applicationProtocolFactory
            )
            : base(
                parameterNames,
                parameterDocument,
                valuesRead,
                new AddParameterDelegate(AddParameter),
                applicationProtocolFactory
                )
        {
        }

        private static void AddParameter(string parameterName, Dictionary<ParameterName, Object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            IBasicParameter param = parameterDocument.Parameter(new ParameterName(parameterName));
            if (param == null) { errorMsgs.Add(parameterName, "Parameter cannot be found or is not a supported type."); return; }
            
            if (param.IsDerived) 
            {
                AddBaseParameter(parameterDocument, param.Descriptor, parameters);
            }
            // A name already present, whether requested before or added as another parameter's
            // base, is not added again.
            if (!parameters.ContainsKey(param.Name))
            {
                parameters.Add(param.Name, param);
            }
        }
        private static void AddBaseParameter(IParameterDocument paramDoc, ParameterDescriptor paramDesc, IDictionary<ParameterName, Object> parameters)
        {
            // A computed parameter names its base through the computed base name; any other
            // derived one names it through the bit-field base name.
            ParameterName baseParamName = (paramDesc.IsComputed) ?
                paramDesc.ComputedBaseParameterName : 
                paramDesc.BitFieldBaseParameterName;
            if (!parameters.ContainsKey(baseParamName))
            {
                // The base object is fetched from the document by that name; a base already
                // collected, directly or for another derived parameter, is kept.
                parameters.Add(baseParamName, paramDoc.Parameter(baseParamName));
            }
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Unlike the array reader, the parameters fill the first list and the other four stay
            // empty.
            return new SettingsSaver(parameters.Values,
                    new System.Collections.ArrayList(),
                    new System.Collections.ArrayList(),
                    new System.Collections.ArrayList(),
                    new System.Collections.ArrayList(),
                    parameterDocument.Session,
                    applicationProtocolFactory
                    );
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // A result that is not an ICollection becomes null through the 'as' cast.
            return valueStore.GetValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            valueStore.AddSetting(((IBasicParameter)parameters[paramName]).Descriptor, null);
        }
    }
}
