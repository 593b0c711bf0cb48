// Builds the parameters of a settings file, whose values are held in memory (no device).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Parameters whose values live in the settings document (offline): a write changes the value
    /// and reports success at once.
    /// </summary>
    public static class ParameterBuilder
    {
        /// <summary>
        /// A basic or array parameter (by its data type) holding the value given (none if null; a computed
        /// one with no value given holds the document's valued base parameter through its expression).
        /// A given value that does not parse, has not the array's size (or one element), or lies outside
        /// a constant limit (each element of an array) is refused.
        /// </summary>
        public static IParameter CreateSettingParameter(ParameterDescriptor descriptor, IParameterDocument parameterDocument, TextValue value)
        {
            if (value == null && descriptor.IsComputed)
            {
                // A base missing from the document fails here, as a bit field's does.
                IBasicParameter baseParameter = parameterDocument.Parameter(descriptor.ComputedBaseParameterName);
                if (baseParameter.IsValued)
                    value = descriptor.ExpressionDescriptor.Evaluate(baseParameter.TextValue, null, CultureInfo.InvariantCulture);
            }
            var numeric = descriptor.DataTypeDescriptor as INumericDescriptor;
            if (value != null && (!descriptor.CanParse(value) || (numeric != null && value.Elements.Any(element =>
                !BasicParameter.IsWithinConstant(numeric, descriptor.Minimum, descriptor.Maximum, element)))))
            {
                throw new Exception(string.Format("Value {0} is not valid for setting {1}.", value, descriptor.Name.DisplayName));
            }
            var cache = new SettingValueCache(descriptor, value);
            if (descriptor.DataTypeDescriptor is IArrayDescriptor)
            {
                return new ArrayParameter(cache, descriptor, parameterDocument);
            }
            return new BasicParameter(cache, descriptor, parameterDocument);
        }

        public static IParameter CreateBitFieldParameter(ParameterDescriptor descriptor, INumericParameter baseParameter)
        {
            return new BitFieldParameter(descriptor, baseParameter);
        }

        public static IParameter CreateStructureFieldParameter(ParameterDescriptor descriptor, IParameterDocument parameterDocument)
        {
            return new StructureFieldParameter((StructureFieldParameterDescriptor)descriptor, parameterDocument);
        }

        public static StructureParameter CreateStructureParameter(StructureParameterDescriptor descriptor, IDictionary<ParameterDescriptor, TextValue> fieldValues,
            ParameterWriteScheduler writeScheduler)
        {
            return new StructureParameter(new StructureParameterValueCache(descriptor, descriptor.CreateValue(fieldValues)), descriptor, writeScheduler);
        }

        /// <summary>
        /// A table whose arrays hold their initial values.
        /// </summary>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument parameterDocument)
        {
            return CreateLookupTableParameter(descriptor, parameterDocument, descriptor.OutputArrayDescriptor.InitialValue,
                descriptor.IndexArrayDescriptors.Select(index => index.InitialValue).ToList());
        }

        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument parameterDocument,
            TextValue outputValue, IList<TextValue> indexValues)
        {
            var indexArrays = new IArrayParameter[descriptor.IndexArrayDescriptors.Length];
            for (int i = 0; i < indexArrays.Length; i++)
            {
                indexArrays[i] = (IArrayParameter)CreateSettingParameter(descriptor.IndexArrayDescriptors[i], parameterDocument, indexValues[i]);
            }
            var outputArray = (IArrayParameter)CreateSettingParameter(descriptor.OutputArrayDescriptor, parameterDocument, outputValue);
            return new LookupTableParameter(descriptor, outputArray, indexArrays);
        }
    }
}
