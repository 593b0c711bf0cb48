/*
 * Base view model for numeric text boxes. It checks user-typed text against the bound parameter
 * and, if that passes, formats and writes it. CanCommitValue fills Error, which the view shows,
 * and CommitValue stores the display text and calls WriteValue. Failures during a commit are
 * reported to the user and end the write as failed. Subclasses can override IsValidValue to change
 * the acceptance rule.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
	public abstract class NumericTextBoxViewModel : SingleParameterComponentViewModel, IDataErrorInfo
	{
		private readonly Func<NumberFormat> _numberFormatProvider;

        public NumericTextBoxViewModel(Node descriptor, Func<NumberFormat> numberFormatProvider, IServiceProvider serviceProvider, bool propagateChanges = false)
			: base(descriptor, serviceProvider, propagateChanges)
		{
			_numberFormatProvider = numberFormatProvider;
		}

        public NumericTextBoxViewModel(Node descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, Func<NumberFormat> numberFormatProvider, IServiceProvider serviceProvider)
			: base(descriptor, registry, pollingGroupProvider, serviceProvider)
		{
			_numberFormatProvider = numberFormatProvider;
		}

		/// <summary>
		/// While the user isn't changing the value, any text is accepted without checks and Error
		/// is left as it is.
		/// </summary>
		public bool CanCommitValue(object value)
		{
			if (!IsUserChangingValue)
				return true;

            // Empty text is reported as out of range and never reaches IsValidValue.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                Error = GetOutOfRangeError(value.ToString());
                return false;
            }                

            if (!IsValidValue(new TextValue(value.ToString(), CultureInfo.CurrentCulture)))
			{
				Error = GetOutOfRangeError(value.ToString());
				return false;
			}

			// On success Error is reset to the text for the current Status, so an earlier
			// rejection message does not linger.
			Error = ParameterStatusTextImageMap.GetText(Status);
			return true;
		}

		public void CommitValue(object value)
		{
			try 
			{
				var textValue = new TextValue(value.ToString(), CultureInfo.CurrentCulture);
				// Numeric parameters get the text formatted with the NumberFormat returned by the
				// provider, which is called on every commit. Other parameters keep the plain
				// string. WriteValue then receives the same TextValue.
				base.SetValue(Parameter is INumericParameter 
					? ((INumericParameter)Parameter).Format(textValue, _numberFormatProvider().ToString(), CultureInfo.CurrentCulture)
					: textValue.AsString());

                WriteValue(textValue);
			}
			catch (Exception exception) 
			{
				// Any exception from parsing, formatting or writing is shown if a UserInteraction
				// exists, and WriteFinished(false) ends the write as failed.
				var userInteraction = ((UIService)GetService(typeof(UIService))).UserInteraction;
                if (userInteraction != null)
				    userInteraction.InformUser("Edit failed", exception.Message);
                WriteFinished(false);
			}
		}

        protected virtual bool IsValidValue(TextValue textValue)
        {
            return ((IBasicParameter)Parameter).IsValidValue(textValue);
        }

        protected virtual void SetValue(TextValue textValue)               
        {
            base.SetValue(Parameter is INumericParameter
                    ? ((INumericParameter)Parameter).Format(textValue, _numberFormatProvider().ToString(), CultureInfo.CurrentCulture)
                    : textValue.AsString());
        }
        
		protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			var dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;

			// Read-only components accept any parameter. Editable ones need a writeable parameter
			// whose data type is float, integer or fixed real.
			return ReadOnly
                || (parameter.IsWriteable && (
				dataTypeDescriptor is FloatDescriptor
                || dataTypeDescriptor is IntegerDescriptor
				|| dataTypeDescriptor is FixedRealDescriptor));
		}
	}
}
