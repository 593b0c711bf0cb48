/*
 * Drives the change-password dialog. It creates a ChangePasswordOperation whose ready and error
 * callbacks update ErrorMessage and make WPF re-query commands. It checks the new password against
 * the last login password and its confirmation, starts the change, and on callback updates the
 * security object and sets FinishedOrCancelled. Dispose releases the operation, after which every
 * command check reports false.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using Obtanix.VxService.Operations;
using Obtanix.ToolKit.WpfUtility;
using System.ComponentModel;
using System.Windows.Input;
using Obtanix.Utility.Security;
using Obtanix.Tcp.Security.Authentication;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Security;
using Obtanix.Tcp;
using System.Security.Principal;
using Obtanix.Servlink.Security;
using Obtanix.ToolKit.Tool;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using ISession = Obtanix.DataAccess.ISession;

namespace Obtanix.ToolKit.Security
{
    class ChangePasswordViewModel : DialogViewModel, INotifyPropertyChanged
    {
        public enum ChangePasswordState
        {
            WaitingForReadyState,
            EnteringPassword,
            ChangingPassword,
            ChangePasswordFailed,
            ChangePasswordSucceeded,
            CommunicationsLost,
        }

        private AccountBasedSecurity _security;
        private string _password;
        private string _passwordConfirmation;
        private ChangePasswordOperation _changePasswordOp;
        private string _errorMessage;
        private bool? _finishedOrCancelled;

        public event PropertyChangedEventHandler PropertyChanged;


        #region Constructor
        /// <summary>
        /// The starting message stays until the ready callback clears it; the view binds to this
        /// instance only after the operation exists.
        /// </summary>
        public ChangePasswordViewModel(Window view, Window owner, INetwork network, ISession session, AccountBasedSecurity security, ISynchronizeInvoke synchronizingObject)
            : base(view, owner)
        {
            ErrorMessage = "Waiting for change password service.";
            _security = security;
            _changePasswordOp = new ChangePasswordOperation(network, session,ChangePasswordOpReady,PasswordOpError , synchronizingObject);
            
            view.DataContext = this;
        }
        #endregion

        /// <summary>
        /// A second call returns at once, because disposal is recorded by nulling the operation.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            _changePasswordOp.Dispose();
            _changePasswordOp = null;

        }

        private bool IsDisposed
        {
            get { return _changePasswordOp == null; }
        }


        public string NewPassword
        {
            get { return _password; }
            set { _password = value; SignalPropertyChanged(() => NewPassword); }
        }

        public string PasswordConfirmation
        {
            get { return _passwordConfirmation; }
            set { _passwordConfirmation = value; SignalPropertyChanged(() => PasswordConfirmation); }
        }
        

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; SignalPropertyChanged(() => ErrorMessage); }
        }

        public bool? FinishedOrCancelled
        {
            get { return _finishedOrCancelled; }
            set { _finishedOrCancelled = value; SignalPropertyChanged(() => FinishedOrCancelled); }
        }

        #region Commands
        /// <summary>
        /// Bindings re-read this when the ready and error callbacks raise its change notification.
        /// </summary>
        public bool CanEnterPassword
        {
            get { return (!IsDisposed && _changePasswordOp.IsReady); }
        }

        /// <summary>
        /// Only requires both fields to be non-empty; matching and validity are checked when
        /// CommitPassword runs.
        /// </summary>
        public bool CanCommitPassword()
        {
            return !IsDisposed && _changePasswordOp.IsReady && !String.IsNullOrEmpty(NewPassword) && !String.IsNullOrEmpty(PasswordConfirmation);
        }
        /// <summary>
        /// Stops with ErrorMessage set if validation fails; otherwise starts the change, and
        /// SignalPasswordChanged runs when the operation calls back.
        /// </summary>
        public void CommitPassword()
        {

            if (!CheckPasswordValidity())
            {
                return;
            }
            _changePasswordOp.BeginExecute(NewPassword, SignalPasswordChanged);         
        }

        /// <summary>
        /// IsPasswordValid checks the new password against the last login password. A mismatch with
        /// the confirmation then replaces its error text and forces false, and the resulting text
        /// is always written to ErrorMessage.
        /// </summary>
        private bool CheckPasswordValidity()
        {
            string error = String.Empty;
            // The cast throws InvalidCastException if the last login credentials are not
            // AccountBasedSecurityCredentials.
            bool valid = ChangePasswordOperation.IsPasswordValid(((AccountBasedSecurityCredentials)_security.LastLoginCredentials).Password, NewPassword, out error);

            if (NewPassword != PasswordConfirmation)
            {
                error = "Password must match confirmation.";
                valid = false;
            }
            ErrorMessage = error;
            return valid;

        }

        /// <summary>
        /// Records the new password on the security object before FinishedOrCancelled is set to
        /// true.
        /// </summary>
        private void SignalPasswordChanged()
        {
            _security.ChangePassword(NewPassword);
            FinishedOrCancelled = true;
        }

        /// <summary>
        /// Shows the operation's message and makes bindings and WPF commands re-evaluate, since
        /// readiness may have changed.
        /// </summary>
        private void PasswordOpError(string message)
        {
            ErrorMessage = message;
            SignalPropertyChanged(() => CanEnterPassword);
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Clears the waiting text and makes WPF ask commands' CanExecute again now that IsReady
        /// can be true.
        /// </summary>
        private void ChangePasswordOpReady()
        {

            ErrorMessage = null;
            SignalPropertyChanged(() => CanEnterPassword);
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        /// <summary>
        /// Passes the property expression to Notify only when at least one handler is attached.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }
    }
}
