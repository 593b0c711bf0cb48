/*
 * Read-only setting that yields one element of an array parameter's current text value, converted
 * to a primitive by the array's element data type.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings {
	public class SourceArrayElementSetting1 : IBasicSetting1 {
		private readonly IArrayParameter _setting;
		private readonly uint _index;

		public SourceArrayElementSetting1(IArrayParameter setting, uint index) {
			_setting = setting;
			_index = index;
		}

		public IConvertible Value {
			get {
				return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]);
			}
			set {
				throw new InvalidOperationException("Cannot set source setting value!!!");
			}
		}

		/// <summary>
		/// The cast throws unless the descriptor is an array; a non-basic element type yields null.
		/// </summary>
		private IBasicDataTypeDescriptor DataTypeDescriptor {
			get { return ((IArrayDescriptor)_setting.Descriptor.DataTypeDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
		}
	}
}
