/*
 * Turns a boolean device parameter, held as text in ParameterValue, into the text, colors and
 * image a toggle button shows, choosing each from a true or false variant in the
 * ToggleButtonDescriptor. Reads go through ValueIsTrue, which applies ReverseLogic, and writes
 * pass back through the same inversion to the parameter. A change of value, parameter assignment,
 * status or ReverseLogic goes through SignalValueChanged and refreshes every derived property. An
 * edit to a single true/false descriptor pair refreshes only the property built from it.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class ToggleButtonViewModel : SingleParameterComponentViewModel
    {
        private readonly ToggleButtonDescriptor _descriptor;

        public ToggleButtonViewModel(ToggleButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            Initialize();
        }

        /// <summary>
        /// Text that bool.TryParse rejects, including null, counts as false before ReverseLogic is
        /// applied, so with ReverseLogic an unreadable value shows as true. For example, "True"
        /// with ReverseLogic gives false.
        /// </summary>
        public bool ValueIsTrue
        {
            get
            {
                bool currentValue;
                bool.TryParse(ParameterValue, out currentValue);
                return _descriptor.ReverseLogic ? !currentValue : currentValue;
            }
            // The setter inverts again under ReverseLogic so the parameter gets the raw value:
            // setting true with ReverseLogic writes "False". The local ParameterValue is updated
            // before the write, so readers see the new state at once.
            set
            {
                var booleanValue = _descriptor.ReverseLogic ? !value : value;
                string parameterValueAsString = booleanValue.ToString();
                ParameterValue = parameterValueAsString;
                WriteValue(new TextValue(parameterValueAsString, System.Globalization.CultureInfo.CurrentCulture));
                SignalValueChanged();
            }
        }

        /// <summary>
        /// A non-empty text mapped for the current Status takes precedence over the true/false
        /// text, so the caption can report the parameter's state instead of its value. A null or
        /// empty mapping falls through to the value-based text.
        /// </summary>
        public LocalizedString ButtonText
        {
            get
            {
                string statusString;
                ParamStatusButtonTextMapping.TryGetValue(Status, out statusString);
                if (!string.IsNullOrEmpty(statusString))
                {
                    return new LocalizedString(statusString);
                }
                return ValueIsTrue ? _descriptor.TrueText : _descriptor.FalseText;
            }
        }

        public SerializableColor TextColor
        {
            get { return ValueIsTrue ? _descriptor.TrueTextColor : _descriptor.FalseTextColor; }
        }

        public SerializableColor ButtonColor
        {
            get { return ValueIsTrue ? _descriptor.TrueButtonColor : _descriptor.FalseButtonColor; }
        }

        public SerializableFontSize FontSize
        {
            get { return _descriptor.FontSize; }
        }

        /// <summary>
        /// Each read builds a new SerializableImage from the descriptor's true or false image, or
        /// returns null when that image is unset.
        /// </summary>
        public SerializableImage Image
        {
            get
            {
                return GetImage();
            }
        }

        public SerializableImage GreyscaleImage
        {
            get
            {
                return Image == null ? null : Image.AsGreyscale;
            }
        }

        /// <summary>
        /// Incoming parameter data is converted to text and stored through the base string
        /// overload, and then every derived property is refreshed.
        /// </summary>
        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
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
        /// Always false, and the setter throws, because the button exists to write its parameter.
        /// </summary>
        public override bool ReadOnly
        {
            get { return false; }
            set { throw new InvalidOperationException("Toggle button cannot be set to readonly."); }
        }

        private SerializableImage GetImage()
        {
            var image = ValueIsTrue ? _descriptor.TrueImage : _descriptor.FalseImage;
            return image == null ? null : new SerializableImage(image);
        }

        /// <summary>
        /// Only writable parameters with a boolean data type qualify, matching the parsing in
        /// ValueIsTrue and the write in its setter.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            var booleanDescriptor = parameter.Descriptor.DataTypeDescriptor as BooleanDescriptor;
            return booleanDescriptor != null && parameter.IsWriteable;
        }

        /// <summary>
        /// The base handling runs first. Each true/false pair maps to the one property derived from
        /// it, while ReverseLogic changes which variant every property uses and so refreshes them
        /// all.
        /// </summary>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case "TrueText":
                case "FalseText":
                    SignalPropertyChanged(() => ButtonText);
                    break;
                case "TrueTextColor":
                case "FalseTextColor":
                    SignalPropertyChanged(() => TextColor);
                    break;
                case "TrueButtonColor":
                case "FalseButtonColor":
                    SignalPropertyChanged(() => ButtonColor);
                    break;
                case "TrueImage":
                case "FalseImage":
                    SignalPropertyChanged(() => Image);
                    SignalPropertyChanged(() => GreyscaleImage);
                    break;
                case "ReverseLogic":
                    SignalValueChanged();
                    break;
            }
        }

        /// <summary>
        /// Status can override ButtonText, so a status change refreshes all derived properties.
        /// </summary>
        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        /// <summary>
        /// Raises change notifications for ValueIsTrue and every property derived from it. FontSize
        /// is left out because it does not depend on the value.
        /// </summary>
        private void SignalValueChanged()
        {
            SignalPropertyChanged(() => ValueIsTrue);
            SignalPropertyChanged(() => ButtonText);
            SignalPropertyChanged(() => TextColor);
            SignalPropertyChanged(() => ButtonColor);
            SignalPropertyChanged(() => Image);
            SignalPropertyChanged(() => GreyscaleImage);
        }
    }
}
