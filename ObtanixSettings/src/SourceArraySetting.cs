/*
 * Provides read-only views of the original settings for a conversion library: arrays, single
 * values, lookup tables and structure fields. Values are converted from the stored text to
 * primitives by the parameter's data type descriptor, and any attempt to set a source value
 * throws.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{

    public class SourceArraySetting : IArraySetting1
    {
        public SourceArraySetting(IArrayParameter setting)
        {
            _setting = setting;
        }
        /// <summary>
        /// Each access creates a new element wrapper for index i.
        /// </summary>
        public IBasicSetting1 this[uint i] { get { return new SourceArrayElementSetting1(_setting, i); } }

        /// <summary>
        /// Builds the whole list up front, one wrapper per element; for example, Size 3 yields
        /// wrappers for 0, 1 and 2.
        /// </summary>
        public IEnumerator<IBasicSetting1> GetEnumerator()
        {
            List<IBasicSetting1> converted = new List<IBasicSetting1>();
            for (uint i = 0; i < _setting.Size; i++)
                converted.Add(new SourceArrayElementSetting1(_setting, i));
            return converted.GetEnumerator();
        }

        private readonly IArrayParameter _setting;
    }

    public class SourceBasicSetting1 : IBasicSetting1
    {
        public SourceBasicSetting1(IBasicParameter setting)
        {
            _setting = setting;
        }

        public IConvertible Value
        {
            get {
                // The stored text is turned into a primitive by the parameter's basic data type
                // descriptor.
                return (_setting.Descriptor.DataTypeDescriptor as IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue);            
            }
            set
            {
                throw new InvalidOperationException("Cannot set source setting value!!!");
            }
        }

        private readonly IBasicParameter _setting;
    }

    public class SourceLookupTableSetting1 : ILookupTableSetting1
    {
        public SourceLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new SourceArraySetting(_setting.OutputArray);
        }

        /// <summary>
        /// Scans every index array, and a later name match replaces an earlier one. If nothing
        /// matches, the wrapper holds null, unlike the target version, which throws.
        /// </summary>
        public IArraySetting1 IndexArray(string name)
        {
            IArrayParameter array = null;
            foreach (IArrayParameter param in _setting.IndexArrays)
                if (param.Descriptor.Name.ToString() == name)
                    array = param;

            return new SourceArraySetting(array);            
        }
        private readonly LookupTableParameter _setting;
    }

    public class SourceStructureSetting1 : IStructureSetting1
    {
        public SourceStructureSetting1(StructureParameter setting, SettingsFile sourceSettingsFile)
        {
            _setting = setting;
            _settingsFile = sourceSettingsFile;
        }

        public IBasicSetting1 Field(string name)
        {
            // The field is looked up in the source file under a ParameterName made from the
            // structure name and the field name.
            return new SourceBasicSetting1(_settingsFile.GetIParameter(new ParameterName(_setting.Name, name)) as IBasicParameter);
        }

        private readonly StructureParameter _setting;
        private readonly SettingsFile _settingsFile;
    }
}
