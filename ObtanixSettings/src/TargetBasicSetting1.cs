/*
 * Provides writable views of target parameters: single values, lookup tables that hand out array
 * wrappers, and structure fields that resolve to single-value wrappers. Values are converted to
 * text through the parameter's descriptor, using invariant-culture formatting when the descriptor
 * supports it.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using System.Globalization;

namespace Obtanix.Settings
{
    public class TargetBasicSetting1 : IBasicSetting1
    {
        public TargetBasicSetting1(IBasicParameter setting)
        {
            _setting = setting;
        }

        public IConvertible Value
        {
            get { return (_setting.Descriptor.DataTypeDescriptor as IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue); }
            set {
                // The formatted path is taken only when the descriptor is an IFormatDescriptor and
                // the value is IFormattable. For example, a boolean is not IFormattable, so it
                // goes through CreateValue(value.ToString()).
                TextValue textValue = (_setting.Descriptor.DataTypeDescriptor is IFormatDescriptor) && (value is System.IFormattable) ?
                    GetFormattedTextValue(_setting.Descriptor.DataTypeDescriptor as IFormatDescriptor, (System.IFormattable)value) : 
                _setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString());
                // The whole text value is written in one call.
                _setting.WriteValue(textValue, null, null);
            }
        }

        private TextValue GetFormattedTextValue(IFormatDescriptor descriptor, IFormattable value)
        {
            return descriptor.CreateValue(descriptor.FormatValue(value, CultureInfo.InvariantCulture));
        }

        private readonly IBasicParameter _setting;
    }

    public class TargetLookupTableSetting1 : ILookupTableSetting1
    {
        public TargetLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new TargetArraySetting1(_setting.OutputArray);
        }

        /// <summary>
        /// Returns the first index array with the given name and throws when none matches;
        /// AddTargetLookupTableSetting relies on this to reject unknown names.
        /// </summary>
        public IArraySetting1 IndexArray(string name)
        {
            foreach (IArrayParameter param in _setting.IndexArrays)
                if (param.Descriptor.Name.ToString() == name)
                    return new TargetArraySetting1(param);
            
            throw new Exception("Could not found Index array: " + name);            
        }
        private readonly LookupTableParameter _setting;
    }

    public class TargetStructureSetting1 : IStructureSetting1
    {
        public TargetStructureSetting1(StructureParameter setting, SettingsFile targetSettingsFile)
        {
            _setting = setting;
            _settingsFile = targetSettingsFile;
        }

        public IBasicSetting1 Field(string name)
        {
            // The field must already exist in the target file, which AddTargetStructureSetting
            // ensures by adding every field before writing values.
            return new TargetBasicSetting1(_settingsFile.GetIParameter(new ParameterName(_setting.Name, name)) as IBasicParameter);
        }

        private readonly StructureParameter _setting;
        private readonly SettingsFile _settingsFile;
    }

}
