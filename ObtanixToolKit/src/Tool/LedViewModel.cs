/*
 * Drives an LED-style indicator bound to one boolean parameter. The parameter's text value is
 * parsed, optionally inverted by the descriptor's ReverseLogic flag, and mapped to the
 * descriptor's true or false colour. When no boolean can be parsed, the LED uses the system dark
 * control colour. Changes to the value, assignment, status and colour settings all end in a
 * LedColor notification.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool
{
    public class LedViewModel : SingleParameterComponentViewModel, IBasicComponent
    {
        public LedViewModel(LedViewDescriptor descriptor, IServiceProvider serviceProvider, bool propagateChanges) : base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
            Initialize();
        }

        public LedViewModel(LedViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider) : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            Initialize();
        }

        public LocalizedString Identifier
        {
            get
            {
                return _descriptor.Identifier;
            }
            set
            {
                // Writes through to the descriptor, so the identifier is stored there, then
                // notifies bindings.
                _descriptor.Identifier = value;
                SignalPropertyChanged(() => Identifier);
            }
        }

        private bool? ValueIsTrue
        {
            get
            {
                bool result;

                // bool.TryParse accepts "True" or "False" in any letter case; a value such as "1"
                // or an empty value yields null.
                if (!bool.TryParse(ParameterValue, out result))
                {
                    return null;
                }

                // For example, "True" with ReverseLogic set yields false, so the LED shows
                // FalseColor.
                return _descriptor.ReverseLogic ? !result : result;
            }
        }

        public SerializableColor LedColor
        {
            get
            {
                if (!ValueIsTrue.HasValue)
                {
                    // Unknown value, for example an unparseable one, is shown in the system's dark
                    // control colour.
                    return new SerializableColor(System.Windows.SystemColors.ControlDarkColor);
                }

                return ValueIsTrue.Value ? _descriptor.TrueColor : _descriptor.FalseColor;
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get
            {
                return _descriptor.IdentifierPosition;
            }
        }

        public bool IsRowLayout
        {
            get
            {
                // Derived from the descriptor's parent chain each time it is read, not stored.
                return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // The value is converted to text first, because ValueIsTrue works on the text form.
            SetValue(ValueAsString(parameter));
            SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalValueChanged();
        }

        protected override void ParameterUnassigned()
        {
            SignalValueChanged();
        }

        /// <summary>
        /// Any boolean parameter is accepted, writeable or not, because this view only displays the
        /// value.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return (parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // Only properties that affect the colour are forwarded here; all others are left to
            // the base handler.
            switch (e.PropertyName)
            {
                case "TrueColor":
                case "FalseColor":
                case "ReverseLogic":
                    SignalPropertyChanged(() => LedColor);
                    break;
            }
        }

        /// <summary>
        /// Add the value to trend.
        /// </summary>
        public void AddToTrend()
        {
            // Trends the value under this LED's identifier, passing an empty localized string and
            // the null enumeration as the other two arguments.
            AddToTrend(Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        private void SignalValueChanged()
        {
            SignalPropertyChanged(() => LedColor);
        }

        private readonly LedViewDescriptor _descriptor;
    }
}
