/*
 * Provides a WPF view of a switchable image: the Image property returns the descriptor's picture
 * for the bound parameter's current value, or the descriptor's else image when no entry matches.
 * Each event that can change that choice raises a change notification for Image, so the view reads
 * the property again. These events are a value set, a parameter assignment or removal, a status or
 * security change, or an edit to the descriptor's images.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System.ComponentModel;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class SwitchableImageViewModel : SingleParameterComponentViewModel
    {
        private readonly SwitchableImageDescriptor _descriptor;

        public SwitchableImageViewModel(SwitchableImageDescriptor descriptor,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;           
            Initialize();
        }


        public System.Windows.Media.Imaging.BitmapSource Image
        {
            get
            {
                // Nothing is shown when no parameter is bound, the parameter has no value, or its
                // status is hidden.
                if (Parameter == null || !Parameter.IsValued || Status == ParameterStatus.Hidden) { return null; }
                // The parameter's string value is the dictionary key. A Boolean whose string form
                // is "True" selects the entry made under Boolean.TrueString, and an unmatched
                // value falls back to ElseImage. Each Images read copies the dictionary.
                Image image = _descriptor.Images.ContainsKey(ParameterValue) ? _descriptor.Images[ParameterValue] : _descriptor.ElseImage;
                // A new BitmapSource is built from the image on every read of this property.
                return new SerializableImage(image).AsBitmapSource;
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            SetValue(ValueAsString(parameter));
            SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalValueChanged();
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }
        
        protected override void ParameterUnassigned()
        {
            SignalValueChanged();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;
            // Accepts the same two data types as the Windows Forms control.
            return dataTypeDescriptor is BooleanDescriptor || dataTypeDescriptor is EnumeratedIntegerDescriptor;
        }

        protected override void SecurityLevelChanged()
        {
            base.SecurityLevelChanged();
            SignalValueChanged();
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Only image edits change the picture; other descriptor properties are left to the
            // base class.
            switch(e.PropertyName)
            {
                case "Images":
                case "ElseImage":
                    SignalValueChanged();
                    break;
            }
        }

        public void AddToTrend()
        {
            // The trend entry is labelled with the device-qualified parameter name and has an
            // empty second label.
            AddToTrend(new LocalizedString(new ToolParameterName(this.DeviceName, this.ParameterName).ToString()), new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }

        private void SignalValueChanged()
        {
            SignalPropertyChanged(() => Image);
        }
    }
}
