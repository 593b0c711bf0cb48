/*
 * Drives the Save Values status dialog for one device's parameter document. Construction starts
 * the save at once, passing four callbacks that move State between Saving, Disabled and Finished
 * and update the bound messages. If the device reports the command disabled but offers a way to
 * enable it, the dialog shows the disabled and confirmation texts and waits. The view's Continue
 * button then invokes ContinueWithEnableSaveValues by name. The view's OK button asks CanCloseByOk
 * by name, so the dialog closes as approved only after State has left Saving.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SaveValues
{
    internal class SaveValuesStatusViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region SaveValuesState

        public enum SaveValuesState
        {
            Saving,
            Disabled,
            Finished,
        }

        #endregion

        #region Constants for test

        /// <summary>
        /// Public so the texts can be compared from outside; FailureMessage and
        /// ConnectionLostMessage end in ": " because the failure text is appended to them.
        /// </summary>
        public const string SuccessMessage = "The device has successfully saved it's values.";
        public const string FailureMessage = "The device is unable to save values: ";
        public const string SavingMessage = "The device is currently saving values, please wait... ";
        public const string ConnectionLostMessage = "The status of the save values operation is unknown: "; 

        #endregion

        #region Private Fields


        private string _displayMessage;
        private string _disabledMessage;
        private string _confirmationMessage;
        private readonly string _proceedMessage = "Press 'Continue' to enable and execute...";
        /// <summary>
        /// Set only by PromptToEnableSave, so ContinueWithEnableSaveValues must not run before that
        /// callback has arrived.
        /// </summary>
        private Action _saveValuesEnablingAction;
        private IParameterDocument _parameterDocument;
        private ISynchronizeInvoke _syncObject;
        private SaveValuesState _state; 
        #endregion

        #region Constructors

        public SaveValuesStatusViewModel(System.Windows.Window view,
                                        System.Windows.Window owner,
                                        IParameterDocument parameterDocument,
                                        ISynchronizeInvoke syncObject)
			: base(view, owner)
		{
            State = SaveValuesState.Saving;
            DisplayMessage = SavingMessage;
            _parameterDocument      = parameterDocument;
            _syncObject = syncObject;
            // State and DisplayMessage are set before the save starts, so the dialog shows the
            // saving text until the first callback replaces it.
            _parameterDocument.SaveValues(new Action(this.SaveFinished), new Action<string>(this.SaveFailed),
                                                    new Action<string, string, Action>(this.PromptToEnableSave),
                                                    new Action<string>(this.SaveCommandDisabled), _syncObject);

        }

        #endregion

        #region Public Methods

        public void ContinueWithEnableSaveValues()
        {
            // Goes back to Saving before the enabling action runs, so OK is refused again until a
            // later finish or failure callback.
            State = SaveValuesState.Saving;
            DisplayMessage = SavingMessage;
            _saveValuesEnablingAction();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The message displayed to the user.
        /// </summary>
        public string DisplayMessage
        {
            get 
            {
                return _displayMessage;
            }
            private set 
            {
                _displayMessage = value;
                SignalPropertyChanged(() => DisplayMessage);
            }
        }

        /// <summary>
        /// The message indicating the disabled status.
        /// </summary>
        public string DisabledMessage
        {
            get 
            {
                return _disabledMessage;
            }
            private set 
            {
                _disabledMessage = value;
                SignalPropertyChanged(() => DisabledMessage);
                // DisabledMessageAvailable is derived from this field, so its change is signalled
                // as well.
                SignalPropertyChanged(() => DisabledMessageAvailable);
            }
        }
        public bool DisabledMessageAvailable
        {
            get
            {
                // Whitespace-only text counts as absent: "  " gives false.
                return !string.IsNullOrWhiteSpace(_disabledMessage);
            }
        }

        /// <summary>
        /// The message prompting the user to acknowledge batch values execution.
        /// </summary>
        public string ConfirmationMessage
        {
            get 
            {
                return _confirmationMessage;
            }
            private set 
            {
                _confirmationMessage = value;
                SignalPropertyChanged(() => ConfirmationMessage);
                SignalPropertyChanged(() => ConfirmationMessageAvailable);
            }
        }
        public bool ConfirmationMessageAvailable
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_confirmationMessage);
            }
        }

        /// <summary>
        /// The message indicating how to enable batch and continue.
        /// </summary>
        public string ProceedMessage
        {
            get { return _proceedMessage; }
        }

        public SaveValuesState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                SignalPropertyChanged(() => State);
            }
        }

        #endregion

        #region Close Conditions

        /// <summary>
        /// Called by name from the view's OK handler; it returns true in Disabled and Finished and
        /// false only while Saving.
        /// </summary>
        public bool CanCloseByOk()
        {
            return State != SaveValuesState.Saving;
        }

        #endregion

        #region Save Framework callbacks

        private void SaveFinished()
        {
            PromptForFinish(SuccessMessage);
        }

        private void SaveFailed(string failure)
        {
            // The prefix depends on whether the session is still connected when the failure
            // arrives. For example, failure "timeout" with the session connected gives "The device
            // is unable to save values: timeout".
            string messagePartial = _parameterDocument.Session.IsConnected ? SaveValuesStatusViewModel.FailureMessage : SaveValuesStatusViewModel.ConnectionLostMessage;
            PromptForFinish(messagePartial + failure);
        }

        private void SaveCommandDisabled(string errorMessage)
        {
            // A disabled command with no enabling option is shown as an ordinary failure; a null
            // or empty message is replaced by a fixed explanation.
            SaveFailed(string.IsNullOrEmpty(errorMessage) ? "The device is not permitting the execution of the Save Values command."
                                                           : errorMessage);
        }

        /// <summary>
        /// Stores the enabling action for ContinueWithEnableSaveValues and leaves the dialog in
        /// Disabled, where OK is allowed.
        /// </summary>
        private void PromptToEnableSave(string disabledMessage, string confirmationMessage, Action enablingAction)
        {
            DisabledMessage = disabledMessage;
            ConfirmationMessage = confirmationMessage;
            State = SaveValuesState.Disabled;
            _saveValuesEnablingAction = enablingAction;
        }

        #endregion

        private void PromptForFinish(string finishedMessage)
        {
            State = SaveValuesState.Finished;
            DisplayMessage = finishedMessage;

            // Asks WPF to re-query CanExecute on commands, so command states reflect the Finished
            // state without waiting for user input.
            CommandManager.InvalidateRequerySuggested();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            var changed = PropertyChanged;
            // Returns early when nothing is subscribed.
            if (changed == null) return;
            changed.Notify(property);
        }

        #endregion
    }
}
