/*
 * WPF validation rule that parses input as a hexadecimal CAN identifier. It accepts the identifier
 * when it lies between zero and the standard or extended maximum, chosen by IsExtended.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;

namespace ObdaFen.Common.Validation
{
	public class CANIdentifierValidationRule : ValidationRule, INotifyPropertyChanged
	{

		#region Constants

		/// <summary>
		/// In hex, 1073741823 is 3FFFFFFF and 2047 is 7FF.
		/// </summary>
		const int MAX_EXTENDED_CAN_ID = 1073741823;
		const int MAX_STANDARD_CAN_ID = 2047;
		const int MIN_CAN_ID = 0;
		#endregion //Constants
		#region Properties

		/// <summary>
		/// Gets or sets a flag indicating whether or not the CAN identifier is an extended or standard CAN
		/// identifier.
		/// </summary>
		public bool IsExtended
		{
			get
			{
				return mIsExtended;
			}
			set
			{
				mIsExtended = value;

				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsExtended"));
			}
		}

		#endregion //Properties
		#region Fields
		bool mIsExtended;
		#endregion //Fields
		#region Constructors

		public CANIdentifierValidationRule()
			: base()
		{
			// The extended range is the default; no listener exists yet when this raises
			// PropertyChanged.
			this.IsExtended = true;
		}

		#endregion //Constructors
		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				// Hex parsing into int: "7FF" gives 2047 and passes in standard mode, and "800"
				// gives 2048 and fails. "FFFFFFFF" wraps to -1 and fails the lower bound. Null
				// input or non-hex text throws, and the catch turns that into a failed result.
				var candidateId = int.Parse(value.ToString(), System.Globalization.NumberStyles.HexNumber);
				if (candidateId >= MIN_CAN_ID && candidateId <= (mIsExtended ? MAX_EXTENDED_CAN_ID : MAX_STANDARD_CAN_ID))
					return new ValidationResult(true, null);
				else
					return new ValidationResult(false, string.Format("Identifier '{0}' is outside the acceptable range of {1} - {2}", candidateId, MIN_CAN_ID, (mIsExtended ? MAX_EXTENDED_CAN_ID : MAX_STANDARD_CAN_ID)));
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, string.Format("Fatal Error: {0}", ex.Message));
			}
		}

		#endregion //Methods
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}

}
