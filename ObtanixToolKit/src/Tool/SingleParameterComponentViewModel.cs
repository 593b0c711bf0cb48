/*
 * Base view model for components bound to one device parameter. When a parameter document becomes
 * available, it resolves the parameter and checks it with the abstract compatibility test. It then
 * subscribes to value updates and joins or leaves a polling group depending on UpdateContinuously.
 * A ParameterStatus drives the displayed value, the error text and the tab stop. User edits
 * through ParameterValue set IsUserChangingValue, which blocks incoming updates until WriteValue
 * either writes the value or restores the device value; WriteFinished then returns to Connected or
 * reloads the value. ParametersUnavailable and SetInErrorState unsubscribe and leave Parameter
 * null.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using DataAccess;
    using Sid;
    using Sid.Descriptors;
    using Localize;
    using Trending;

    public abstract class SingleParameterComponentViewModel : ParameterDocumentUserViewModel, ICompatibleTypesFilterProvider, IDeviceAssociate
    {
        /// <summary>
        /// Subclass hooks: ParameterIsCompatible gates assignment, ParameterAssigned runs once a
        /// visible compatible parameter is found, and ParameterUnassigned runs on entering the
        /// unvalued state.
        /// </summary>
        protected abstract bool ParameterIsCompatible(IBasicOrArrayParameter parameter);
        protected abstract void ParameterAssigned(IBasicOrArrayParameter parameter);
        protected abstract void ParameterUnassigned();

        private ParameterStatus _parameterStatus;
        private IParameterPollingGroup _pollingGroup;
        /// <summary>
        /// Button caption for each failure status: three of the four map to Error, and
        /// ReadRestricted maps to Not Authorized.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<ParameterStatus, string> ParamStatusButtonTextMapping
            = new System.Collections.Generic.Dictionary<ParameterStatus, string>
            {
                {ParameterStatus.NoParameter, "Error"},
                {ParameterStatus.ReadRestricted, "Not Authorized"},
                {ParameterStatus.ValueError, "Error"},
                {ParameterStatus.IncompatibleParameterType, "Error"}
            };
        /// <summary>
        /// True between a user edit through ParameterValue and the next WriteValue or CancelValue;
        /// while set, ValueUpdated ignores device updates so typed text is not overwritten.
        /// </summary>
        protected bool IsUserChangingValue { get; set; }
        protected IBasicOrArrayParameter Parameter { get; private set; }

        private string _value;
        private string _error;

        public SingleParameterComponentViewModel(INotifyPropertyChanged descriptor, IServiceProvider serviceProvider, bool propagateChanges)
            :base(descriptor, serviceProvider, propagateChanges)
        {
            
        }

        public SingleParameterComponentViewModel(INotifyPropertyChanged descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            :base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {}

        protected override void Initialize()
        {
            // The unvalued state is established before base initialization runs.
            SetUnvaluedState();
            base.Initialize();
        }

        public string ParameterValue
        {
            get { return _value; }

            set
            {
                // Only this setter marks a change as coming from the user; internal refreshes call
                // SetValue directly and leave the flag alone.
                IsUserChangingValue = true;
                SetValue(value);
            }
        }

        public ParameterStatus Status
        {
            get { return _parameterStatus; }
            // Each status change runs OnStatusChanged before raising the change notification, so
            // subclasses react to the new status first.
            private set
            {
                _parameterStatus = value;
                OnStatusChanged(_parameterStatus);
                SignalPropertyChanged(() => Status);
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                SignalPropertyChanged(() => Error);
            }
        }

        [Category("Data")]
        [DisplayName("Parameter Name"), Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return (ParameterName)GetDescriptorPropertyValue(() => ParameterName); }
            set
            {
                TrySetDescriptorPropertyValue(() => ParameterName, value);
            }
        }

        [Category("Behavior")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [DisplayName("Update Continuously")]
        public virtual bool UpdateContinuously
        {
            get { return (bool)GetDescriptorPropertyValue(() => UpdateContinuously); }
            set
            {
                TrySetDescriptorPropertyValue(() => UpdateContinuously, value);
                SetupParameterPolling();
            }
        }

        public virtual bool ReadOnly
        {
            get
            {
                object value = GetDescriptorPropertyValue(() => ReadOnly);
                // A missing descriptor value reads as false instead of failing on the unbox.
                return value != null && (bool)value;
            }

            set
            {
                TrySetDescriptorPropertyValue(() => ReadOnly, value);
                // The tab stop follows writability: read-only components leave the tab order.
                TabStop = !value;
            }
        }

        public bool IsPartialValueValid(string value, CultureInfo cultureInfo)
        {
            // Parameter is dereferenced directly, so callers must ensure it is assigned, as the
            // indexer below does.
            return Parameter.IsValidPartialValue(new TextValue(value, cultureInfo));
        }

        protected virtual void OnStatusChanged(ParameterStatus newStatus)
        {}

        protected void WriteValue(TextValue value)
        {
            // Any of these means the edit cannot be written: not a user edit, no parameter, not
            // connected, or a write already running. The flag is cleared and ValueUpdated shows
            // the device value again where it can, discarding the typed text.
            if (!IsUserChangingValue || Parameter == null || Status != ParameterStatus.Connected || Parameter.IsWriting)
            {
                IsUserChangingValue = false;
                ValueUpdated(Parameter);
                return;
            }

            IsUserChangingValue = false;
            // The write-in-progress state removes the tab stop until WriteFinished reports back.
            SetWriteInProgressState();
            
            try
            {
                WriteValueToParameter(value);
            }
            catch(Exception writeException)
            {
                // A synchronous write failure is shown to the user, then handled as a failed write
                // so that the device value is restored.
                IUserInteraction userInteraction = ((UIService)GetService(typeof (UIService))).UserInteraction;
                if (userInteraction != null)
                    userInteraction.InformUser("Edit failed", writeException.Message);

                WriteFinished(false);
            }
        }

        /// <summary>
        /// Default write path: the parameter is treated as a basic parameter, and WriteFinished is
        /// passed as the completion callback with the success flag.
        /// </summary>
        protected virtual void WriteValueToParameter(TextValue value)
        {
            ((IBasicParameter) Parameter).WriteValue(value, WriteFinished, null);
        }

        public bool CanCancelValue()
        {
            return IsUserChangingValue && Parameter != null && Status == ParameterStatus.Connected;
        }

        public void CancelValue()
        {
            // Restores the text of the parameter's current value, then clears the flag; Parameter
            // must be assigned, as CanCancelValue checks.
            SetValue(ValueAsString(Parameter));
            IsUserChangingValue = false;
        }

        protected string GetOutOfRangeError(string value)
        {
            // For example, value 12 gives a message naming 12 followed by the subclass's
            // constraint text; with the base GetWriteConstraintString that text is empty.
            return "The value " + value + " is either invalid, incomplete, or out of range. \n\n" +
                   "Range: " + GetWriteConstraintString(Parameter);
        }

        protected virtual void WriteFinished(bool succeeded)
        {
            // A completion may arrive after the component was disposed; it is then ignored.
            if (IsDisposed)
                return;

            if (!succeeded)
            {
                // On failure ValueUpdated reloads the device value and, through it, resets the
                // status.
                ValueUpdated(Parameter);
                return;
            }

            // A successful write keeps the written text on screen and only returns the status to
            // Connected.
            SetConnectedState();
        }

        public string this[string propertyName]
        {
            // Only show error message if invalid character is being checked.
            get { return Parameter != null && propertyName == "ParameterValue" && !IsPartialValueValid(ParameterValue, CultureInfo.CurrentCulture) ? "Invalid character input." : null; }
        }

        public void ActivateWriteConstraint()
        {
            // Publishes this component's write constraint text to the service;
            // DeactivateWriteConstraint clears it with an empty string.
            IWriteConstraintChangeService wccs = (IWriteConstraintChangeService)GetService(typeof (IWriteConstraintChangeService));
            if (wccs != null && Parameter != null)
                wccs.WriteConstraintChanged(GetWriteConstraintString(Parameter));
        }

        public void DeactivateWriteConstraint()
        {
            IWriteConstraintChangeService wccs = (IWriteConstraintChangeService)GetService(typeof (IWriteConstraintChangeService));
            if (wccs != null)
                wccs.WriteConstraintChanged(string.Empty);
        }

        protected virtual string ValueAsString(IBasicOrArrayParameter parameter)
        {
            return parameter.TextValue.AsString();
        }

        public bool CanAddToTrend()
        {
            // Trending is allowed while values are readable: Connected or WriteRestricted.
            return Status == ParameterStatus.Connected || Status == ParameterStatus.WriteRestricted;
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // GetParameter is virtual, so subclasses can resolve the parameter differently; hidden
            // parameters are treated as absent.
            Parameter = GetParameter(paramDocument);

            if (Parameter == null || Parameter.IsHidden)
            {
                SetInErrorState(ParameterStatus.NoParameter);
                return;
            }

            if (!ParameterIsCompatible(Parameter))
            {
                SetInErrorState(ParameterStatus.IncompatibleParameterType);
                return;
            }

            // For a compatible parameter the subclass is notified first; the security path then
            // subscribes to updates and sets up polling.
            ParameterAssigned(Parameter);
            SecurityLevelChanged(pollingGroup);
        }

        public override void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (Parameter != null)
            {
                Parameter.ValueUpdated -= ValueUpdated;
                // The handler is removed and the polling group left before the reference is
                // dropped, so no further updates arrive for a parameter that is no longer
                // assigned.
                Parameter.RemoveFromPollingGroup(pollingGroup, this);
                Parameter = null;
            }

            _pollingGroup = null;
            SetUnvaluedState();
        }

        public override void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Ignored until a parameter is assigned. The polling group is stored for later
            // SetupParameterPolling calls, the displayed value is blanked by the virtual hook, and
            // polling is rebuilt. Invalidating the command manager makes WPF re-query CanExecute
            // on bound commands.
            if (Parameter == null) return;
            _pollingGroup = pollingGroup;
            SecurityLevelChanged();
            SetupParameterPolling();
            CommandManager.InvalidateRequerySuggested();
        }

        protected void AddToTrend(LocalizedString identifier, LocalizedString units, LocalizedEnumeration enumeration)
        {
            // Does nothing when no trend service is registered.
            ITrendService trendService = (ITrendService) GetService(typeof (ITrendService));
            if (trendService != null)
            {
                trendService.Add(
                    new ToolParameterName(DeviceName, ParameterName),
                    Parameter.Descriptor,
                    identifier,
                    units,
                    enumeration);
            }
        }

        protected bool CanModifyValue()
        {
            // Requires displayed text and a connected parameter that is neither write-restricted
            // nor busy writing.
            return !string.IsNullOrEmpty(ParameterValue) && Parameter != null && !Parameter.IsWriteRestricted &&
                    Status == ParameterStatus.Connected && !Parameter.IsWriting;
        }

        protected virtual IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            return paramDocument.Parameter(ParameterName);
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // The filter comes from the descriptor when the descriptor supports one; otherwise
                // null is returned.
                if (!(Descriptor is ICompatibleTypesFilterProvider))
                    return null;

                return ((ICompatibleTypesFilterProvider) Descriptor).CompatibleDescriptorFilter;
            }
        }

        protected virtual void SecurityLevelChanged()
        {
            // The default reaction to a security change blanks the displayed value until the next
            // update fills it in.
            SetValue(string.Empty);
        }

        protected virtual void SetValue(IBasicOrArrayParameter parameter)
        {
            SetValue(ValueAsString(parameter));
        }

        protected virtual string GetWriteConstraintString(IBasicOrArrayParameter parameter)
        {
            return string.Empty;
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // An UpdateContinuously change made on the descriptor directly also rebuilds polling,
            // just as the property setter does.
            if (e.PropertyName == "UpdateContinuously")
                SetupParameterPolling();
        }

        private void SetupParameterPolling()
        {
            if (Parameter == null) return;

            // Read-restricted parameters receive no updates: the status shows Not Authorized, and
            // the component leaves the polling group.
            if (Parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                Parameter.ValueUpdated -= ValueUpdated;
                Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                return;
            }

            // The handler is removed before it is added, so repeated calls never leave duplicate
            // subscriptions.
            Parameter.ValueUpdated -= ValueUpdated;
            Parameter.ValueUpdated += ValueUpdated;

            // Continuous mode joins the polling group; otherwise the component leaves the group
            // and requests a single update, so the value is read once.
            if (UpdateContinuously)
                Parameter.AddToPollingGroup(_pollingGroup, this);
            else
            {
                Parameter.RemoveFromPollingGroup(_pollingGroup, this);
                Parameter.UpdateValue();
            }

            // ReadOnly components are never shown as write-restricted.
            if (!ReadOnly && Parameter.IsWriteRestricted)
                SetWriteRestrictedState();
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates are dropped during a user edit or a write so they cannot overwrite pending
            // text; the argument is ignored and Parameter is read instead.
            if (IsUserChangingValue || Parameter == null || Parameter.IsWriting) return;

            // An unvalued parameter is an error, and SetInErrorState also unsubscribes and drops
            // the parameter.
            if (!Parameter.IsValued)
            {
                SetInErrorState(ParameterStatus.ValueError);
                return;
            }

            // The status is set before the value, so a FormatException from SetValue replaces it
            // with ValueError.
            if (!Parameter.IsReadRestricted)
            {
                if (!ReadOnly && Parameter.IsWriteRestricted)
                    SetWriteRestrictedState();
                else SetConnectedState();

                try { SetValue(Parameter); }
                catch (FormatException)
                {
                    SetInErrorState(ParameterStatus.ValueError);
                }
            }
        }

        protected void RefreshValue()
        {
            ValueUpdated(Parameter);
        }

        protected void SetValue(string newValue)
        {
            _value = newValue;
            SignalPropertyChanged(() => ParameterValue);
        }

        private void SetReadRestrictedState()
        {
            Status = ParameterStatus.ReadRestricted;
            // The literal text replaces the value so the field shows why it is empty.
            SetValue("Not Authorized");
            Error = ParameterStatusTextImageMap.GetText(Status);
            TabStop = false;
        }

        protected void SetWriteRestrictedState()
        {
            Status = ParameterStatus.WriteRestricted;
            Error = ParameterStatusTextImageMap.GetText(Status);
            TabStop = false;
        }

        /// <summary>
        /// Error states also detach from the parameter and leave the polling group when one is
        /// known, so recovery needs a new ParametersAvailable call.
        /// </summary>
        protected void SetInErrorState(ParameterStatus status)
        {
            Status = status;
            SetValue("Error");
            Error = ParameterStatusTextImageMap.GetText(Status);
            if (Parameter != null)
            {
                Parameter.ValueUpdated -= ValueUpdated;
                if (_pollingGroup != null)
                    Parameter.RemoveFromPollingGroup(_pollingGroup, this);
            }
            Parameter = null;
            TabStop = false;
        }

        private void SetUnvaluedState()
        {
            // This setter and the other state setters below return early when already in their
            // state, which avoids repeated notifications and repeated ParameterUnassigned calls.
            if (Status == ParameterStatus.Unvalued) return;

            Status = ParameterStatus.Unvalued;
            SetValue(string.Empty);
            Error = string.Empty;
            ParameterUnassigned();
            TabStop = false;
        }

        protected void SetConnectedState()
        {
            if (Status == ParameterStatus.Connected) return;

            Status = ParameterStatus.Connected;
            Error = string.Empty;
            // The tab stop is restored only for writable components; re-querying commands
            // refreshes the enabled state of edit-related buttons.
            TabStop = !ReadOnly;

            CommandManager.InvalidateRequerySuggested();
        }

        protected void SetWriteInProgressState()
        {
            if (Status == ParameterStatus.WriteInProgress) return;

            Status = ParameterStatus.WriteInProgress;
            Error = string.Empty;
            TabStop = false;
        }
    }
}
