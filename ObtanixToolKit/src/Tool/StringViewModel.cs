/*
 * Shows a string parameter next to its identifier, and checks and writes text the user enters.
 * CanCommitValue sets Error, which quotes the rejected text and adds the parameter's write
 * constraint. CommitValue stores the text and calls WriteValue; if it throws, the user is told and
 * the write ends as failed. Whenever a parameter is assigned, unassigned or refreshed, or its
 * status changes, ParameterValue is raised so bindings read it again.
 */
using System;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Identifier and IdentifierPosition are read from the shared descriptor, so setting Identifier
    /// changes the descriptor itself.
    /// </summary>
    public class StringViewModel : SingleParameterComponentViewModel, IBasicComponent
    {
        private readonly StringViewDescriptor _descriptor;

        public StringViewModel(StringViewDescriptor descriptor,
            IServiceProvider serviceProvider,
            bool propagateChanges)
            : base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
            Initialize();
        }

        public StringViewModel(StringViewDescriptor descriptor,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider)
            : base(descriptor,registry, pollingGroupProvider, serviceProvider)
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

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _descriptor.IdentifierPosition; }
        }

        public bool IsRowLayout
        {
            // Row layout is used whenever a ParameterGroupDescriptor is among the descriptor's
            // parents.
            get { return _descriptor.IsParentedBy(typeof (ParameterGroupDescriptor)); }
        }

        public bool CanCommitValue(object value)
        {
            // While the user isn't changing the value, any text passes unchecked and Error is left
            // unchanged.
            if (!IsUserChangingValue)
                return true;

            var textValue = new TextValue(value.ToString(), CultureInfo.CurrentCulture);

            if (!((IBasicParameter)Parameter).IsValidValue(textValue))
            {
                // For input abc the message begins "abc" in quotes, then two line breaks, then the
                // constraint text built with null arguments.
                Error = string.Format("\"{0}\" is either too long or contains invalid characters.\n\n", value) +
                    Parameter.GetWriteConstraintString(null, null);
                return false;
            }

            // Error is reset to the status text, so an earlier rejection message does not linger.
            Error = ParameterStatusTextImageMap.GetText(Status);
            return true;
        }

        public void CommitValue(object value)
        {
            try
            {
                var textValue = new TextValue(value.ToString(), CultureInfo.CurrentCulture);
                // Unlike the numeric view model, the text is stored unformatted before WriteValue
                // receives the same TextValue.
                SetValue(textValue.AsString());

                WriteValue(textValue);
            }
            catch (Exception exception)
            {
                // Any exception is shown if a UserInteraction exists, and WriteFinished(false)
                // marks the write as failed.
                var userInteraction = ((UIService)GetService(typeof(UIService))).UserInteraction;
                if (userInteraction != null)
				    userInteraction.InformUser("Edit failed", exception.Message);
                WriteFinished(false);
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // Converts the parameter's current value with ValueAsString and stores it through the
            // string overload before notifying bindings.
            SetValue(ValueAsString(parameter));
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // Assignment only raises ParameterValue, so the view rereads the value from the new
            // parameter.
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is StringDescriptor;
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            // The base handling runs first, then ParameterValue is raised again so the displayed
            // value matches the new status.
            SignalPropertyChanged(() => ParameterValue);
        }
    }
}
