/*
 * Reads array-type parameters through the shared reader base. The constructor hands the base a
 * static per-name step. That step resolves each name as an array parameter, records a message for
 * names that do not resolve, and collects the found ones in a dictionary keyed by parameter name.
 * The overrides supply the rest: a settings saver that holds the collected parameters in its
 * second list, values fetched through the value store's array call, and each parameter's
 * descriptor registered with the value store with a null value.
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
    internal class ArrayReader : ValueReader
    {
        internal ArrayReader(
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

        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            // The lookup key is built from the string as given, but the dictionary below is keyed
            // by the parameter's own Name.
            IArrayParameter param = parameterDocument.GetArrayParameter(new ParameterName(parameterName));
            if (param == null) { errorMsgs.Add(parameterName, "Array parameter cannot be found or is not a supported type."); return; }

            // A name requested twice is added once.
            if (!parameters.ContainsKey(param.Name))
            {
                parameters.Add(param.Name, param);
            }
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Only the second list carries parameters; the other four are fresh empty lists.
            return new SettingsSaver(
                new System.Collections.ArrayList(),
                parameters.Values,
                new System.Collections.ArrayList(),
                new System.Collections.ArrayList(),
                new System.Collections.ArrayList(),
                parameterDocument.Session,
                applicationProtocolFactory
                );
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The 'as' cast yields null, not an exception, if the store's result is not an
            // ICollection.
            return valueStore.GetArrayValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // The stored entry is an object, so it is cast to the array interface to reach its
            // Descriptor.
            valueStore.AddSetting(((IArrayParameter)parameters[paramName]).Descriptor, null);
        }
    }
}
