/*
 * Binds an EnumerationViewDescriptor to a live parameter shown as a choice from a list. Saved
 * settings are read from and written to the descriptor. Separate displayed units and a displayed
 * enumeration track the assigned parameter: ParameterAssigned derives them from its descriptor,
 * ParameterUnassigned falls back to the stored ones, and DescriptorPropertyChanged resyncs them.
 * Incoming values set the selection through a private setter that does not write back. A user
 * selection writes the matching value to the parameter.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.Shared;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    [TypeConverter(typeof(EnumerationRowConverter))]
    [Designer(typeof(EnumerationViewDesigner))]
    public class EnumerationViewViewModel : SingleParameterComponentViewModel, IBasicComponent
    {
        /// <summary>
        /// _displayedUnits and _displayedEnumeration are what the view shows; while a parameter is
        /// assigned they can differ from the descriptor's stored Units and Enumeration.
        /// </summary>
        private LocalizedString _displayedUnits;
        private LocalizedEnumeration _displayedEnumeration;
        private LocalizedEnumeration.Element _selectedElement;
        private readonly EnumerationViewDescriptor _descriptor;

        public EnumerationViewViewModel(EnumerationViewDescriptor descriptor, IServiceProvider serviceProvider, bool propagateChanges) 
            : base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
            _displayedEnumeration = Enumeration;
            // A read-only view is left out of tabbing.
            TabStop = !ReadOnly;
            Initialize();
        }

        public EnumerationViewViewModel(EnumerationViewDescriptor descriptor,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            _displayedEnumeration = Enumeration;
            TabStop = !ReadOnly;
            Initialize();
        }

        public LocalizedEnumeration.Element SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                // A user selection is stored, flagged as a user change and written as the
                // enumeration's writable string for that element. Null only clears the selection
                // and writes nothing.
                _selectedElement = value;
                if (_selectedElement == null)
                    return;

                IsUserChangingValue = true;
                var valueAsString = _displayedEnumeration.GetWritableValue(_selectedElement);
                WriteValue(valueAsString);
            }
        }

        public LocalizedEnumeration.Element[] Elements
        {
            get { return _displayedEnumeration.Elements; }
        }

        public LocalizedString DisplayedUnits
        {
            get { return _displayedUnits; }
            set
            {
                _displayedUnits = value;
                SignalPropertyChanged(() => DisplayedUnits);
            }
        }

        [Category("Appearance")]
        [Description("Engineering units for the parameter.")]
        public LocalizedString Units
        {
            get { return _descriptor.Units; }
            set
            {
                // The descriptor is updated first, so if it rejects units locked by the parameter
                // descriptor, the displayed units stay as they were.
                _descriptor.Units = value;
                DisplayedUnits = value;
                SignalPropertyChanged(() => Units);
            }
        }

        [Category("Appearance")]
        [Description("A more descriptive name for the parameter.")]
        public LocalizedString Identifier
        {
            get { return _descriptor.Identifier; }
            set
            {
                _descriptor.Identifier = value;
                SignalPropertyChanged(() => Identifier);
            }
        }

        [Category("Layout")]
        [Description("Specifies the position of the Identifier text.")]
        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _descriptor.IdentifierPosition; }
            set
            {
                _descriptor.IdentifierPosition = value;
                SignalPropertyChanged(() => IdentifierPosition);
            }
        }

        [Category("Appearance")]
        [Description("Localization indices for the enumeration.")]
        public LocalizedEnumeration Enumeration
        {
            get { return _descriptor.Enumeration; }
            set
            {
                _descriptor.Enumeration = value;
                _displayedEnumeration = value;
                SignalPropertyChanged(() => Enumeration);
                SignalPropertyChanged(() => Elements);
            }
        }

        /// <summary>
        /// Sets the selection from incoming values and signals it, but unlike SelectedElement
        /// writes nothing, so a value read from the parameter is not written back.
        /// </summary>
        private LocalizedEnumeration.Element SelectedValue
        {
            set
            {
                _selectedElement = value;
                SignalPropertyChanged(() => SelectedElement);
            }
        }

        /// <summary>
        /// Exposes IsUserChangingValue under a second name for the view.
        /// </summary>
        public bool UserSelectionOpen
        {
            get { return IsUserChangingValue; }
            set { IsUserChangingValue = value; }
        }

        public bool IsRowLayout
        {
            // True when the descriptor sits inside a parameter group.
            get { return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)); }
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Same rule as the descriptor's CompatibleDescriptorFilter: booleans are accepted only
            // for a read-only view.
            return parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor
                || (parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor && ReadOnly);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // The parameter's own units are shown only when present and different from the stored
            // default text; stored "mm" with parameter "in" shows "in".
            if (!string.IsNullOrEmpty(parameter.Descriptor.Units) && !parameter.Descriptor.Units.Equals(Units.DefaultText))
                DisplayedUnits = new LocalizedString(parameter.Descriptor.Units);
            // Only the displayed enumeration is reshaped to the parameter descriptor; the stored
            // one stays unchanged.
            _displayedEnumeration = LocalizedEnumeration.Get(Enumeration, parameter.Descriptor);
            SignalPropertyChanged(() => Elements);
        }

        protected override void ParameterUnassigned()
        {
            // Falls back to the stored units and enumeration and clears the selection, since no
            // value backs it any more.
            DisplayedUnits = Units;
            _displayedEnumeration = Enumeration;
            SignalPropertyChanged(() => Elements);
            SelectedValue = null;
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            var valueAsString = ((IBasicParameter) parameter).ValueAsString();
            // The raw value is mapped to the displayed enumeration's text.
            return _displayedEnumeration.GetDisplayString(valueAsString);
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            var valueAsString = ((IBasicParameter) parameter).ValueAsString();
            var displayValue = _displayedEnumeration.GetDisplayValue(valueAsString);
            // A value with no matching element leaves the previous selection in place.
            if (displayValue is LocalizedEnumeration.Element)
                SelectedValue = (LocalizedEnumeration.Element) displayValue;
            base.SetValue(parameter);
        }

        protected override void SecurityLevelChanged()
        {
            base.SecurityLevelChanged();
            // The selection is cleared when the security level changes.
            SelectedValue = null;
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Keeps the displayed values in step when the descriptor's Units or Enumeration change
            // outside this view model, for example through SetParameterDescriptor.
            if (e.PropertyName.Equals("Units"))
                DisplayedUnits = _descriptor.Units;
            if( e.PropertyName.Equals("Enumeration"))
            {
                _displayedEnumeration = _descriptor.Enumeration;
                SignalPropertyChanged(() => Enumeration);
                SignalPropertyChanged(() => Elements);
            }
        }

        public void AddToTrend()
        {
            // The trend gets the displayed units and enumeration, so an assigned parameter's units
            // appear rather than the stored ones.
            AddToTrend(Identifier, _displayedUnits, _displayedEnumeration);
        }
    }
}
