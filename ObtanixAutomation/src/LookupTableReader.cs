/*
 * Reads lookup-table parameter values through the ValueReader base class. The constructor passes
 * the base a delegate to AddParameter, which turns each requested name into a table parameter or
 * records an error for it. The overrides supply what the base uses next: a saver holding only the
 * tables, the value query against the store, and the setting added for each table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Overrides virtual method. Default in Dispose(bool) is sufficient.")]
    internal class LookupTableReader : ValueReader
    {
        /// <summary>
        /// The static AddParameter is wrapped as the delegate, so the base class decides when each
        /// name is resolved.
        /// </summary>
        internal LookupTableReader(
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
            // Only lookup-table parameters are found here; other kinds get the error message.
            LookupTableParameter param = parameterDocument.GetTableParameter(new ParameterName(parameterName));
            // errorMsgs.Add throws if the name already has an error, so an unknown name requested
            // twice raises instead of being skipped.
            if (param == null) { errorMsgs.Add(parameterName, "Lookup table parameter cannot be found or is not a supported type."); return; }
            
            // A name requested twice is added once.
            if (!parameters.ContainsKey(param.Name))
            {
                // The key is the parameter's own Name, not the raw string, so the later lookup by
                // ParameterName finds this entry.
                parameters.Add(param.Name, param);
            }
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Lookup tables go in the saver's third list.
            return new SettingsSaver(
                new System.Collections.ArrayList(),
                new System.Collections.ArrayList(),
                parameters.Values,
                new System.Collections.ArrayList(),
                new System.Collections.ArrayList(),
                parameterDocument.Session,
                applicationProtocolFactory
                );
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The as cast gives null instead of throwing if the store's result is not an
            // ICollection.
            return valueStore.GetLookupTableValues(parameterNames, errorMsgs) as ICollection;
        }

        /// <summary>
        /// The entry under paramName must be a LookupTableParameter, or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // Unlike the basic and array readers, this AddSetting overload takes only the
            // descriptor.
            valueStore.AddSetting(((LookupTableParameter)parameters[paramName]).Descriptor);
        }
    }
}
