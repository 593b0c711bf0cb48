/*
 * Shows a single writable boolean parameter as a check box, with the option to invert its meaning.
 * The base class supplies the parameter and its string value. This class turns that string into
 * ValueIsTrue and writes user changes back through WriteValue. It raises a ValueIsTrue change
 * whenever the parameter is assigned, unassigned, set or changes status.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ViewModels.Dialog;
using Obtanix.ToolKit.Tool.PopupWindows;
using Obtanix.ToolKit.Tool.Shared;
using CommandManager = System.Windows.Input.CommandManager;

namespace Obtanix.ToolKit.Tool
{
    public class CheckBoxViewModel : SingleParameterComponentViewModel, IBasicComponent
    {
        private readonly CheckBoxViewDescriptor _descriptor;

        public CheckBoxViewModel(CheckBoxViewDescriptor descriptor, IServiceProvider serviceProvider, bool propagateChanges)
            : base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
            Initialize();
        }

        public CheckBoxViewModel(CheckBoxViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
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

        /// <summary>
        /// Example: with ReverseLogic set and a stored value of "False", ValueIsTrue is true. A
        /// value that bool.TryParse cannot read counts as false before the inversion.
        /// </summary>
        public bool ValueIsTrue
        {
            get
            {
                bool storedValue;
                bool.TryParse(ParameterValue, out storedValue);
                return _descriptor.ReverseLogic ? !storedValue : storedValue;
            }
            set
            {
                // The inversion is undone before storing. So ticking the box with ReverseLogic set
                // stores and writes "False", the string that bool.ToString gives.
                var formattedValue = _descriptor.ReverseLogic ? !value : value;
                var valueString = formattedValue.ToString();
                ParameterValue = valueString;
                WriteValue(new TextValue(valueString, System.Globalization.CultureInfo.CurrentCulture));
                SignalValueChanged();
            }
        }

        public void AddToTrend()
        {
            // Trends the parameter under the check box's identifier, with an empty localized
            // string and no enumeration.
            AddToTrend(Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _descriptor.IdentifierPosition; }
        }

        public bool IsRowLayout
        {
            // Row layout applies when the descriptor sits under a ParameterGroupDescriptor.
            get { return _descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)); }
        }

        ////////////////////////////////////////////////////////////////////////
        // ParametericComponentViewModel implementation
        ////////////////////////////////////////////////////////////////////////

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // Stores the parameter's string form; the ValueIsTrue getter parses it on each read.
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

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Accepts only parameters that have a boolean data type and are writeable.
            return parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor && parameter.IsWriteable;
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        ////////////////////////////////////////////////////////////////////////
        // Data model notifications
        ////////////////////////////////////////////////////////////////////////

        private void SignalValueChanged()
        {
            SignalPropertyChanged(() => ValueIsTrue);
        }

        
    }
}
