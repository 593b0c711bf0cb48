/*
 * Provides writable views of target array parameters. Element wrappers read and write one entry,
 * and SetValue writes a whole sequence from element 0. Values are converted to text with the
 * invariant culture and written through WriteValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.SettingsConversion;
using System.Globalization;

namespace Obtanix.Settings
{
    public class TargetArrayElementSetting1 : IBasicSetting1
    {
        public TargetArrayElementSetting1(IArrayParameter setting, uint index)
        {
            _setting = setting;
            _index = index;
        }

        public IConvertible Value
        {
            get
            {
                // Reads the stored text at the index and converts it with the element type's
                // descriptor.
                return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]);
            }
            set
            {
                // Formats with the invariant culture, like SetValue and TargetBasicSetting1.
                _setting.WriteValues(_index, new Sid.TextValue[] { DataTypeDescriptor.CreateValue(value.ToString(CultureInfo.InvariantCulture)) }, null, null);
            }
        }

        /// <summary>
        /// The element's basic descriptor is taken from the array descriptor's element type, not
        /// from the array descriptor itself.
        /// </summary>
        private IBasicDataTypeDescriptor DataTypeDescriptor { get { return ((_setting.Descriptor.DataTypeDescriptor as IArrayDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor); } }

        private readonly IArrayParameter _setting;
        private readonly uint _index;
    }

    public class TargetArraySetting1 : IArraySetting1
    {
        public TargetArraySetting1(IArrayParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 this[uint i] { get { return new TargetArrayElementSetting1(_setting, i); } }

        public IEnumerator<IBasicSetting1> GetEnumerator()
        {
            List<IBasicSetting1> converted = new List<IBasicSetting1>();
            for (uint i = 0; i < _setting.Size; i++)
                converted.Add(new TargetArrayElementSetting1(_setting, i));
            return converted.GetEnumerator();
        }

        /// <summary>
        /// Formattable values are formatted through the array's own data type descriptor, which the
        /// cast requires to be an IFormatDescriptor. Other values use plain ToString.
        /// </summary>
        internal void SetValue(IEnumerable<IConvertible> values)
        {
            List<TextValue> textValues = new List<TextValue>();
            foreach (IConvertible val in values)
            {
                TextValue textValue = val is System.IFormattable ? GetFormattedTextValue((IFormatDescriptor)_setting.Descriptor.DataTypeDescriptor,
                    (System.IFormattable)val) : new TextValue(val.ToString());
                textValues.Add(textValue);
            }
            // Writing from offset 0 fills elements 0 to n-1 for n values.
            _setting.WriteValues(0, textValues.ToArray(), null, null);
        }
        private readonly IArrayParameter _setting;

        private TextValue GetFormattedTextValue(IFormatDescriptor descriptor, IFormattable value)
        {
            // Formats with the invariant culture, so the text does not depend on the user's
            // locale.
            return descriptor.CreateValue(descriptor.FormatValue(value, CultureInfo.InvariantCulture));
        }
    }
}
