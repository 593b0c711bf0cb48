/*
 * Backs a numeric parameter view. Designer-facing properties read and write the shared descriptor
 * and raise change notifications, while the bound parameter supplies the live value. Typed input
 * is checked by CanCommitValue and then shown and written by CommitValue. The spin buttons'
 * Increment and Decrement get a new value string from the parameter and send it through the same
 * commit path. The shown units start from the descriptor's Units and switch to the parameter's own
 * units when it brings different ones.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.Shared;
using Obtanix.ToolKit.WpfUtility;
using System.ComponentModel;
namespace Obtanix.ToolKit.Tool.NumericView
{
    [Designer(typeof(NumericViewDesigner))]
    public class NumericViewViewModel : SingleParameterComponentViewModel, IFormatable, 
        IDataErrorInfo, IBasicComponent
    {
        /// <summary>
        /// Same descriptor object handed to the base; every designer property below stores straight
        /// into it, so edits persist in the descriptor rather than in this view model.
        /// </summary>
        private readonly NumericViewDescriptor _descriptor;
        /// <summary>
        /// Units text actually shown, which can be the bound parameter's own units instead of the
        /// descriptor's Units; see ParameterAssigned and ParameterUnassigned.
        /// </summary>
        private LocalizedString _displayedUnits;
        
        public NumericViewViewModel(NumericViewDescriptor descriptor, IServiceProvider serviceProvider, bool propagateChanges) :
            base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
            // The descriptor is assigned before Initialize so any property or override reached
            // during initialisation can already dereference it.
            Initialize();
        }

        public NumericViewViewModel(NumericViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider) :
            base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            Initialize();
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
                _descriptor.Units = value;
                // Setting Units replaces the shown units at once, even if a bound parameter had
                // supplied different ones, until ParameterAssigned runs again.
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

        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Determines if the slow increment spin buttons are visible.")]
        public bool AllowSlowIncrement
        {
            get { return _descriptor.AllowSlowIncrement; }
            set
            {
                _descriptor.AllowSlowIncrement = value;
                SignalPropertyChanged(() => AllowSlowIncrement);
            }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Determines if the fast increment spin buttons are visible.")]
        public bool AllowFastIncrement
        {
            get { return _descriptor.AllowFastIncrement; }
            set
            {
                _descriptor.AllowFastIncrement = value;
                SignalPropertyChanged(() => AllowFastIncrement);
            }
        }

        [Category("Behavior")]
        [DefaultValue(1)]
        [Description("Defines the speed that the slow spin button will increment/decrement the value, expressed as a percentage.")]
        public uint SlowIncrementPercentage
        {
            get { return _descriptor.SlowIncrementPercentage; }
            set
            {
                _descriptor.SlowIncrementPercentage = value;
                SignalPropertyChanged(() => SlowIncrementPercentage);
            }
        }

        [Category("Behavior")]
        [DefaultValue(10)]
        [Description("Defines the speed that the fast spin button will increment/decrement the value, expressed as a percentage.")]
        public uint FastIncrementPercentage
        {
            get { return _descriptor.FastIncrementPercentage; }
            set
            {
                _descriptor.FastIncrementPercentage = value;
                SignalPropertyChanged(() => FastIncrementPercentage);
            }
        }

        [Category("Appearance")]
        [Description("Number format for the parameter value.")]
        public NumberFormat NumberFormat
        {
            get { return _descriptor.NumberFormat; }
            set
            {
                _descriptor.NumberFormat = value;
                // ValueAsString formats with this property, so the value is refreshed after the
                // format changes and before listeners are notified.
                RefreshValue();
                SignalPropertyChanged(() => this.NumberFormat);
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
                SignalPropertyChanged(() => Enumeration);
            }
        }

        public bool IsRowLayout
        {
            get { return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)); }
        }

        /// <summary>
        /// Values that do not come from a user edit pass unchecked. User text that is empty, or
        /// that the parameter rejects after parsing in the current culture, sets Error to an
        /// out-of-range message and returns false. For example, an empty entry returns false before
        /// any parsing is tried.
        /// </summary>
        public bool CanCommitValue(object value)
        {
            if (!IsUserChangingValue)
            {
                return true;
            }
            if (String.IsNullOrEmpty(value.ToString()))
            {
                Error = GetOutOfRangeError(value.ToString());
                return false;
            }
            TextValue textValue = new TextValue(value.ToString(), System.Globalization.CultureInfo.CurrentCulture);
            if (!((IBasicParameter)(object)Parameter).IsValidValue(textValue))
            {
                Error = GetOutOfRangeError(value.ToString());
                return false;
            }
            // On success the Error text is reset to the text for the current Status, replacing any
            // earlier out-of-range message.
            Error = ParameterStatusTextImageMap.GetText(Status);
            return true;
        }

        /// <summary>
        /// The shown value is set first: reformatted with NumberFormat in the current culture when
        /// the parameter is numeric, left as typed otherwise. The parsed TextValue is then written.
        /// </summary>
        public void CommitValue(object value)
        {
            try
            {
                TextValue textValue = new TextValue(value.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                SetValue((Parameter is INumericParameter) ? ((INumericParameter)Parameter).Format(textValue, this.NumberFormat.ToString(),
                    System.Globalization.CultureInfo.CurrentCulture) : textValue.AsString());
                WriteValue(textValue);
            }
            catch (Exception ex)
            {
                // Any failure in parsing, formatting or writing lands here; the user is told only
                // if the UI service exposes a UserInteraction, and the write is reported as
                // unsuccessful either way.
                IUserInteraction Iui = ((UIService)GetService(typeof(UIService))).UserInteraction;
                if (Iui != null)
                {
                    Iui.InformUser("Edit failed", ex.Message);
                }
                WriteFinished(false);
            }
        }

        #region Methods

        internal void SetEnumeration(LocalizedEnumeration enumeration)
        {
            RefreshValue();
        }

        /// <summary>
        /// Switches the shown units to the parameter's own when they are non-empty and differ from
        /// the default text of Units. For example, with Units defaulting to "mm", a parameter
        /// reporting "mm" or "" leaves DisplayedUnits as it was, while "kPa" shows "kPa".
        /// </summary>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            if (!String.IsNullOrEmpty(parameter.Descriptor.Units) && !parameter.Descriptor.Units.Equals(Units.DefaultText))
            {
                DisplayedUnits = new LocalizedString(parameter.Descriptor.Units);
            }
        }

        protected override void ParameterUnassigned()
        {
            DisplayedUnits = Units;
        }

        protected override string GetWriteConstraintString(IBasicOrArrayParameter parameter)
        {
            // The constraint text uses the same NumberFormat and culture as the displayed value,
            // so limits read in the same format.
            return parameter.GetWriteConstraintString(this.NumberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture);
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            // The value is formatted with NumberFormat in the current culture, then passed to
            // Enumeration.GetDisplayString, which can map it to enumeration text.
            return Enumeration.GetDisplayString(((IBasicParameter)(object)parameter).ValueAsString(this.NumberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// A read-only view accepts any parameter; an editable one needs a writeable float, integer
        /// or fixed-real parameter, so a writeable string parameter is rejected unless ReadOnly is
        /// set.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor paraDesc = parameter.Descriptor.DataTypeDescriptor;

            return ReadOnly ||
                (parameter.IsWriteable && (paraDesc is FloatDescriptor || paraDesc is IntegerDescriptor || paraDesc is FixedRealDescriptor));
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            // Units and Enumeration changes update the shown units or re-render the value and do
            // not reach the base handler; every other property name goes only to the base.
            switch(e.PropertyName)
            {
                case "Units":
                    DisplayedUnits = _descriptor.Units;
                    break;
                case "Enumeration":
                    RefreshValue();
                    break;
                default:
                    base.DescriptorPropertyChanged(e);
                    break;
            }
        }

        internal ICollection<string> VisibleDynamicProperties
        {
            get
            {
                // A new list is built on each read. The four spin-button properties are listed
                // only for an editable view, and Enumeration only when a localization add-in is
                // assigned and the enumeration can be localized.
                List<string> visibleProperties = new List<string>();
                if (!ReadOnly)
                {
                    visibleProperties.Add(BindingHelper.Name(() => AllowSlowIncrement));
                    visibleProperties.Add(BindingHelper.Name(() => AllowFastIncrement));
                    visibleProperties.Add(BindingHelper.Name(() => FastIncrementPercentage));
                    visibleProperties.Add(BindingHelper.Name(() => SlowIncrementPercentage));
                }
                if (LocalizationProvider.AddInAssigned)
                {
                    if (Enumeration.CanLocalize)
                    {
                        visibleProperties.Add("Enumeration");
                    }
                }

                return visibleProperties;
            }
        }

        public void AddToTrend()
        {
            // Passes the shown units, so a trend gets the parameter's own units when it brought
            // them.
            AddToTrend(Identifier, _displayedUnits, Enumeration);
        }

        #endregion

        private bool CanIncrementDecrement(object percentage)
        {
            // Spin buttons act only when the value can be modified and no typed edit is in
            // progress.
            return CanModifyValue() && !IsUserChangingValue;
        }

        /// <summary>
        /// The slow and fast variants each add their own Allow flag on top of
        /// CanIncrementDecrement.
        /// </summary>
        public bool CanSlowIncrementDecrement(object percentage)
        {
            return CanIncrementDecrement(percentage) && AllowSlowIncrement;
        }

        public bool CanFastIncrementDecrement(object percentage)
        {
            return CanIncrementDecrement(percentage) && AllowFastIncrement;
        }

        /// <summary>
        /// Gets the next value text from the parameter using a default-constructed NumberFormat,
        /// not this view's, and the given percentage. The percentage must be a boxed uint, since
        /// the unboxing cast demands that exact type. The new text then goes through CommitValue
        /// marked as a user change.
        /// </summary>
        public void Increment(object percentage)
        {
            string newValue = null;
            try
            {
                newValue = ((INumericParameter)Parameter).GetIncrementedValue(new NumberFormat().ToString(),
                    System.Globalization.CultureInfo.CurrentCulture, (uint)percentage);
            }
            catch (Exception e)
            {
                // A non-numeric parameter, a wrong percentage type or a failed computation is only
                // traced; the value and IsUserChangingValue stay as they were.
                System.Diagnostics.Trace.WriteLine(e.Message, "NumericViewViewModel increment");
                return;
            }
            IsUserChangingValue = true;
            CommitValue(newValue);
        }

        /// <summary>
        /// Mirror of Increment using GetDecrementedValue, with the same percentage type rule and
        /// traced-only failures.
        /// </summary>
        public void Decrement(object percentage)
        {
            string newValue = null;
            try
            {
                newValue = ((INumericParameter)Parameter).GetDecrementedValue(new NumberFormat().ToString(), System.Globalization.CultureInfo.CurrentCulture,
                    (uint)percentage);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message, "NumericViewViewModel decrement");
                return;
            }
            IsUserChangingValue = true;
            CommitValue(newValue);
        }
    }
}
