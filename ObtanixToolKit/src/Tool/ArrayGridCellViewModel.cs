/*
 * Backs a single editable cell of an array grid, bound to one element of an array parameter chosen
 * by a fixed index. To read, it formats that element with the number format that the provider
 * returns at call time. To write, it sends a one-element value array starting at that index, and
 * when the write reports success it calls back to the owning grid. The cell's background comes
 * from the parameter status and a highlight flag. The grid sets that flag, the read-only state and
 * the highlight color refresh from outside, and the view sets focus.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class ArrayGridCellViewModel : NumericTextBoxViewModel
    {
        /// <summary>
        /// SetBackgroundState picks Disconnected when the status is not OK, and otherwise
        /// Highlighted or Connected according to the highlight flag.
        /// </summary>
        public enum BackgroundState
        {
            Connected,
            Disconnected,
            Highlighted
        }

        #region Fields and constructor

        /// <summary>
        /// Zero-based element index, used for every read, write, validation and constraint lookup
        /// this cell makes.
        /// </summary>
        private readonly uint _arrayIndex;
        /// <summary>
        /// Invoked only after a write that reports success; a failed write does not call it.
        /// </summary>
        private readonly Action _writeSucceeded;
        private readonly Func<NumberFormat> _numberFormatProvider;
        private bool _isReadOnly = false;
        private bool _isHighlighted = false;
        private BackgroundState _backgroundState = BackgroundState.Disconnected;

        public ArrayGridCellViewModel(uint arrayIndex,
                                            Object contextMenuViewModel,
                                            Node descriptor,
                                            Action writeSucceeded,
                                            ParameterDocumentUserRegistry registry,
                                            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                            Func<NumberFormat> numberFormatProvider,
                                            IServiceProvider serviceProvider
            )
            : base(
            descriptor,
            registry,
            pollingGroupProvider,
            numberFormatProvider,
            serviceProvider)
        {
            _arrayIndex = arrayIndex;
            ContextMenuViewModel = contextMenuViewModel;
            _writeSucceeded = writeSucceeded;
            _numberFormatProvider = numberFormatProvider;
            Initialize();
        }

        #endregion

        #region Properties

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                SignalPropertyChanged(() => IsReadOnly);
            }
        }

        public Object ContextMenuViewModel { get; private set; }

        /// <summary>
        /// Set from outside; the grid uses it to find the cell whose write constraint it reports.
        /// </summary>
        public bool HasFocus { get; set; }

        public BackgroundState Background
        {
            get { return _backgroundState; }
            set
            {
                _backgroundState = value;
                SignalPropertyChanged(() => Background);
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                SetBackgroundState();
            }
        }

        /// <summary>
        /// The cell stores no color itself. Recomputing the state raises the Background change even
        /// when the state stays the same, so a view bound to it re-evaluates with the grid's new
        /// color.
        /// </summary>
        public void HighlightColorChanged()
        {
            SetBackgroundState();
        }

        #endregion

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            return paramDocument.GetArrayParameter(ParameterName);
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return (parameter.Descriptor.DataTypeDescriptor is ArrayDescriptor);
        }

         protected override bool IsValidValue(TextValue textValue)
        {
            // Validates against this cell's own element, so each element's limits apply.
            return ArrayParameter.IsValidValue(_arrayIndex, textValue);
        }

        public void CommitValue(uint arrayIndex, string value)
        {
            try
            {
                var tv = new TextValue(value.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                var enumerator = (UIService) GetService(typeof (UIService));
                var userInteraction = enumerator.UserInteraction;
                // An empty value is refused only when a user interaction service exists to say so;
                // without one, the value goes on to SetValue. WriteFinished(false) ends the edit
                // without calling the success callback.
                if (userInteraction != null && string.IsNullOrEmpty(tv.AsString()))
                {
                    userInteraction.InformUser("Edit failed", TextLocalization.MessageComponentsCanNotBeEmpty);
                    WriteFinished(false);
                }
                else
                {
                    SetValue(tv.AsString());
                }
            }
            catch (Exception e)
            {
                // Any exception while parsing or setting the value is shown to the user when
                // possible and reported as a failed write.
                IUserInteraction userInteraction = ((UIService)GetService(typeof(UIService))).UserInteraction;
                if (userInteraction != null)
                    userInteraction.InformUser("Edit failed", e.Message);
                WriteFinished(false);
            }
        }


        private IArrayParameter ArrayParameter
        {
            get { return (IArrayParameter)Parameter; }
        }

        private void SetBackgroundState()
        {
            // For example, status OK with the flag set gives Highlighted, and any non-OK status
            // gives Disconnected regardless of the flag.
            Background = (Status != ParameterStatus.OK) ? BackgroundState.Disconnected : (_isHighlighted ? BackgroundState.Highlighted : BackgroundState.Connected);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // Unlike SetBackgroundState, this does not look at Status; it uses only the highlight
            // flag.
            Background = _isHighlighted ? BackgroundState.Highlighted : BackgroundState.Connected;
        }

        protected override void ParameterUnassigned()
        {
            Background = BackgroundState.Disconnected;
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // The format string comes from the provider on every call, so a changed number format
            // takes effect at the next read.
            SetValue(ArrayParameter.GetValue(_arrayIndex, _numberFormatProvider().ToString(), System.Globalization.CultureInfo.CurrentCulture));
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            return ArrayParameter.GetValue(_arrayIndex, _numberFormatProvider().ToString(), System.Globalization.CultureInfo.CurrentCulture);
        }

        protected override void WriteValueToParameter(TextValue value)
        {
            // Writes one value at this cell's index and passes WriteFinished as the completion
            // callback, so the grid's _writeSucceeded runs only after a successful write.
            ArrayParameter.WriteValues(_arrayIndex, new[] { value }, WriteFinished, null);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            if (e.PropertyName == "NumberFormat") {
                // Re-reads the element so that the shown text is reformatted in the new number
                // format.
                RefreshValue();
            }

        }

        protected override void WriteFinished(bool succeeded)
        {
            base.WriteFinished(succeeded);
            if (succeeded)
                _writeSucceeded();
        }


    }
}
