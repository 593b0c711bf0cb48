/*
 * Implements a press-and-hold button that drives a device momentary function through a state
 * machine. Presses, releases, completed writes and pulse-timer ticks are events. Each event looks
 * up an action in a table indexed by current state and event, and the actions write the function's
 * invoke or default value and move to the next state. While the function is active, the timer
 * rewrites the invoke value at 90 % of the device timeout. ParametersAvailable must resolve the
 * function descriptor before the parameter is fetched, and any exception from an action resets the
 * machine to waiting.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Timers;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class MomentaryButtonViewModel : SingleParameterComponentViewModel
    {
        public MomentaryButtonViewModel(MomentaryButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, ISynchronizeInvoke synchronizer) : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
            _synchronizer = synchronizer;
            // Elapsed is raised through the synchronizer rather than on a thread-pool thread.
            _pulseTimer.SynchronizingObject = _synchronizer;
            _pulseTimer.Elapsed += _pulseTimer_Elapsed;

            // Rows indexed by state, then columns in order:  User Invoke, User Stop, Timer Elapsed, Value Written.
            _stateTable = new Action[,]
            {
                // State = WaitForUserInvoked.
                {InvokeFunction, NoAction, NoAction, NoAction},
                // State = Invoking.
                {NoAction, GoToInvoking_UserStopped, NoAction, GoToFunctionActive},
                // State = FunctionActive.
                {NoAction, StopFunction, InvokeFunction, NoAction},
                // State = Invoking_UserStopped.
                {GoToInvoking, NoAction, NoAction, StopFunction},
                // State = Stopping.
                {GoToStopping_UserInvoked, NoAction, NoAction, GoToWaitForUserInvoked},
                // State = Stopping_UserInvoked.
                {NoAction, GoToStopping, NoAction, InvokeFunction},
            };

            Initialize();
        }

        public LocalizedString ButtonText
        {
            get
            {
                return _descriptor.ButtonText;
            }
        }

        public SerializableColor TextColor
        {
            get
            {
                return _descriptor.TextColor;
            }
        }

        public SerializableColor ButtonColor
        {
            get
            {
                return _descriptor.ButtonColor;
            }
        }

        public SerializableFontSize FontSize
        {
            get
            {
                return _descriptor.FontSize;
            }
        }

        public SerializableImage Image
        {
            get
            {
                if (_descriptor.Image != null)
                {
                    return new SerializableImage(_descriptor.Image);
                }
                return null;
            }
        }

        public SerializableImage GreyscaleImage
        {
            get
            {
                if (_descriptor.Image != null)
                {
                    // A new greyscale copy is built on every read.
                    return new SerializableImage(_descriptor.Image).AsGreyscale;
                }
                return null;
            }
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameterDocument = paramDocument;
            // The cast yields null both when the named function is absent and when it is not a
            // momentary function, and both cases take the error path.
            _functionDescriptor = paramDocument.FunctionDescriptor(_descriptor.ParameterName) as MomentaryFunctionDescriptor;

            if (_functionDescriptor == null)
            {
                Error = "The function is not available from the device's application program.";
                SetInErrorState(ParameterStatus.Disconnected);
                // Returning before the base call means no parameter is fetched, which matters
                // because GetParameter dereferences _functionDescriptor.
                return;
            }

            // The pulse period is 90 % of the device timeout. For example, a timeout of 2 s gives
            // a period of 1800 ms. A period below 1 ms is raised to 1 ms, the smallest the timer
            // accepts.
            _pulseTimer.Interval = Math.Max(1, (int)(_functionDescriptor.TimeoutTime * 1000 * kTimeoutFactor));

            base.ParametersAvailable(paramDocument, pollingGroup);
        }

        public override void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (Parameter != null)
            {
                // Cancels any invoke or default write still in flight before the machine is reset.
                Parameter.AbortWriteRequest();
            }

            _currentState = State.WaitForUserInvoked;
            base.ParametersUnavailable(pollingGroup);
        }

        public override void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (Parameter == null)
            {
                return;
            }

            if (Parameter.IsWriteRestricted)
            {
                SetWriteRestrictedState();
            }
            else
            {
                // Regaining write access always restarts from waiting, whatever state the machine
                // was in.
                _currentState = State.WaitForUserInvoked;
                SetConnectedState();
            }
        }

        public override bool ReadOnly
        {
            // Always writeable; the setter rejects any attempt to make the button read-only.
            get
            {
                return false;
            }
            set
            {
                throw new InvalidOperationException("Momentary function button cannot be set to readonly.");
            }
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
            _parameterDocument = null;
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            // Binds to the invoke parameter of the named function, so ParametersAvailable must
            // have set _functionDescriptor first.
            return paramDocument.FunctionParameter(_descriptor.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name);
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            IDataTypeDescriptor descriptor = parameter.Descriptor.DataTypeDescriptor;
            // A read-only parameter is rejected even when its type fits, because every action
            // writes to it.
            return parameter.IsWriteable && ((descriptor is BooleanDescriptor) || (descriptor is IntegerDescriptor));
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            if (e.PropertyName.Equals("Image"))
            {
                SignalPropertyChanged(() => GreyscaleImage);
            }
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        #region Action methods.

        private void NoAction()
        {
        }

        private void InvokeFunction()
        {
            // The timer is stopped before writing so no tick arrives during Invoking;
            // GoToFunctionActive restarts it once the write completes.
            _pulseTimer.Stop();
            WriteValue(_functionDescriptor.InvokeValue);
            // The state changes only after WriteValue returns, so a throwing write leaves the
            // reset to DispatchEvent.
            _currentState = State.Invoking;
        }

        private void StopFunction()
        {
            _pulseTimer.Stop();
            // A still-pending invoke write is aborted before the default value is written.
            Parameter.AbortWriteRequest();
            WriteValue(_functionDescriptor.DefaultValue);
            _currentState = State.Stopping;
        }

        /// <summary>
        /// A throwing write shows an error and is rethrown, so the caller does not set the next state.
        /// </summary>
        private void WriteValue(string value)
        {
            // Completion arrives through InvokeParameterWriteFinished, which feeds the
            // ValueWritten event into the table; the cast requires the parameter to implement
            // IBasicParameter.
            try
            {
                ((IBasicParameter)Parameter).WriteValue(new TextValue(value), InvokeParameterWriteFinished, null);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occurred while writing function invoke value for " + Parameter.Name + "\n" + ex);
                // The user sees this message and then the general message from DispatchEvent as
                // well.
                _userInteraction.DisplayError(null, "Another write is pending.");
                throw;
            }
        }

        private void GoToFunctionActive()
        {
            _currentState = State.FunctionActive;
            // The timer starts only after the invoke write is confirmed.
            _pulseTimer.Start();
        }

        private void GoToInvoking_UserStopped()
        {
            _currentState = State.Invoking_UserStopped;
        }

        private void GoToInvoking()
        {
            _currentState = State.Invoking;
        }

        private void GoToStopping_UserInvoked()
        {
            _currentState = State.Stopping_UserInvoked;
        }

        private void GoToStopping()
        {
            _currentState = State.Stopping;
        }

        private void GoToWaitForUserInvoked()
        {
            _currentState = State.WaitForUserInvoked;
        }

        #endregion

        #region Event methods.

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "WPF handles removing this object.")]
        public void StartPressAction()
        {
            // On a press, WaitForUserInvoked invokes the function, Stopping queues the press, and
            // Invoking_UserStopped cancels a queued release.
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserInvoke]);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "WPF handles removing this object.")]
        public void StopPressAction()
        {
            // On a release, FunctionActive stops the function, Invoking queues the release, and
            // Stopping_UserInvoked cancels a queued press.
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserStop]);
        }

        private void InvokeParameterWriteFinished(bool succeeded)
        {
            // A write may complete after disposal, and such late callbacks are ignored.
            if (IsDisposed)
            {
                return;
            }

            if (!succeeded)
            {
                _userInteraction.DisplayError(null, "Value could not be written to the device.");
                // A failed write bypasses the table and resets straight to waiting.
                _currentState = State.WaitForUserInvoked;
                return;
            }

            DispatchEvent(_stateTable[(int)_currentState, (int)Event.ValueWritten]);
        }

        /// <summary>
        /// This is raised on the synchronizer's thread through the timer's SynchronizingObject.
        /// </summary>
        private void _pulseTimer_Elapsed(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.TimerElapsed]);
        }

        /// <summary>
        /// Single entry point for every table action. Any exception is logged and reported, and the
        /// machine is reset to waiting so the next press starts afresh.
        /// </summary>
        private void DispatchEvent(Action methodDelegate)
        {
            try
            {
                methodDelegate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                _userInteraction.DisplayError(null, "An error occurred while executing this function.  See the diagnostic log for more information.");
                _currentState = State.WaitForUserInvoked;
            }
        }

        #endregion

        private void SignalValueChanged()
        {
            SignalPropertyChanged(() => Image);
            SignalPropertyChanged(() => GreyscaleImage);
        }

        /// <summary>
        /// The order must match the rows of _stateTable, because each state's integer value is used
        /// as the row index.
        /// </summary>
        private enum State
        {
            WaitForUserInvoked,
            Invoking,
            FunctionActive,
            Invoking_UserStopped,
            Stopping,
            Stopping_UserInvoked
        }

        /// <summary>
        /// The order must match the columns of _stateTable, because each event's integer value is
        /// used as the column index.
        /// </summary>
        private enum Event
        {
            UserInvoke,
            UserStop,
            TimerElapsed,
            ValueWritten
        }

        /// <summary>
        /// Worked trace of a hold: a press in WaitForUserInvoked writes the invoke value and enters
        /// Invoking. The write's completion enters FunctionActive and starts the timer, and each
        /// tick re-invokes, passing through Invoking and back. A release in FunctionActive writes
        /// the default value and enters Stopping, whose completion returns to WaitForUserInvoked. A
        /// release during Invoking is held as Invoking_UserStopped and acted on when the write
        /// completes.
        /// </summary>
        private readonly System.Action[,] _stateTable;

        //// The amount of time in between the screen-touch-down and screen-touch-up events should be less than the timeout interval, otherwise momentary function will time out.
        //// It is easier to handle this with a timer rather than messing with the Touch class events.  Given this, the otherwise arbitrary value, 0.9, used as the kTimeoutFactor has been chosen.
        private const double kTimeoutFactor = 0.9;

        /// <summary>
        /// System.Timers.Timer keeps AutoReset at its default of true, so it ticks repeatedly until
        /// an action stops it.
        /// </summary>
        private readonly Timer _pulseTimer = new Timer();

        private ToolParameterName _toolFunctionName = new ToolParameterName(null, ParameterName.NullParameterName);

        private readonly MomentaryButtonDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        private readonly ISynchronizeInvoke _synchronizer;

        private MomentaryFunctionDescriptor _functionDescriptor = null;
        private IParameterDocument _parameterDocument = null;

        // Initial state is 'WaitForUserInvoked'.
        private State _currentState = State.WaitForUserInvoked;
    }
}
