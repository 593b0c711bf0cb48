/*
 * Presents one time-typed parameter for a DateTimeViewDescriptor row. Captions, formats and
 * read-only state are read from the descriptor. The value passes through the base class as a
 * string formatted with the descriptor's date and time patterns. DateTimeValue is parsed back from
 * that string, so each event that changes the value also signals DateTimeValue.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool
{
    public class DateTimeViewModel : SingleParameterComponentViewModel, IBasicComponent
	{
	    private readonly DateTimeViewDescriptor _descriptor;

		public DateTimeViewModel(DateTimeViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            :base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
	        _descriptor = descriptor;
            Initialize();
		}

        public LocalizedString Identifier
        {
            get { return _descriptor.Identifier; }
            set
            {
                _descriptor.Identifier = value;
                SignalPropertyChanged(() => Identifier);
            }
        }

        public DateTime? DateTimeValue
        {
            get
            {
                DateTime result;
                // Parses the displayed string with the current culture's rules; a null or
                // unparsable string gives null.
                if (!DateTime.TryParse(ParameterValue, out result))
                    return null;
                return result;
            }

            set
            {
                // A null value is ignored, because there is no time to write. The parameter's data
                // type must be WgTimeDescriptor.
                if (!value.HasValue)
                {
                    // Still signals, so a binding re-reads the unchanged value.
                    SignalPropertyChanged(() => DateTimeValue);
                    return;
                }
                // The parameter's data type creates the value to write from the DateTime; the
                // user-change flag is raised before WriteValue is called.
                var writeValue = ((WgTimeDescriptor)Parameter.Descriptor.DataTypeDescriptor).CreateValue(value.Value);
                IsUserChangingValue = true;
                WriteValue(writeValue);
                SignalPropertyChanged(() => DateTimeValue);
            }
        }

        public bool IsReadOnly
        {
            get { return _descriptor.ReadOnly; }
        }

        public bool IsEditable
        {
            get { return !_descriptor.ReadOnly; }
        }

        public string DateFormat
        {
            get { return _descriptor.DateFormat; }
        }

        public string TimeFormat
        {
            get { return _descriptor.TimeFormat; }
        }

        public bool IsRowLayout
        {
            // Row layout applies when the descriptor sits inside a parameter group.
            get { return _descriptor.IsParentedBy(typeof (ParameterGroupDescriptor)); }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _descriptor.IdentifierPosition; }
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            // Builds one pattern as date format, a space, then time format. With TimeFormat
            // "HH:mm:ss", a time of 14:05:09 renders ending in " 14:05:09".
            return parameter.TextValue.AsDateTime().ToString(string.Format("{0} {1}", DateFormat, TimeFormat));
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);

            // Both properties are signalled because DateTimeValue is derived from ParameterValue.
            SignalPropertyChanged(() => DateTimeValue);
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalPropertyChanged(() => DateTimeValue);
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(() => DateTimeValue);
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void SecurityLevelChanged()
        {
            base.SecurityLevelChanged();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Same type test as the descriptor's CompatibleDescriptorFilter; only WgTimeDescriptor
            // parameters are accepted.
            return parameter.Descriptor.DataTypeDescriptor is WgTimeDescriptor;
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // A format edit in the descriptor re-renders the current value at once; a missing or
            // unvalued parameter is left alone.
            if (e.PropertyName == "DateFormat" || e.PropertyName == "TimeFormat")
            {
                if(Parameter != null && Parameter.IsValued)
                    SetValue(ValueAsString(Parameter));
            }
        }
    }
}
