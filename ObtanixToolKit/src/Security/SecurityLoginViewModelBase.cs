/*
 * Shared base for login panel view models, holding the device, its session and a LoginState that
 * bindings can observe. When it is built from a session that supports security login, the security
 * object's StateChanged event drives Update. Update maps communication loss, login readiness or
 * neither onto the state. Derived classes move the state through entering credentials, logging in
 * and the result. CredentialsChanging subscribers learn whether login is possible, and
 * LogInAttemptCompleted reports each attempt's outcome.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Security
{
    public abstract class SecurityLoginViewModelBase : ISecurityLoginViewModel, IDisposable, INotifyPropertyChanged
    {
        #region Fields
        private readonly String _deviceId;

        private LoginState _state;
        private Action<Boolean> _credentialsChanging;
        #endregion

        #region Constructor
        /// <summary>
        /// Only the identifier is kept: Device and Session stay null and no security events are
        /// watched, so nothing may touch Security on this path.
        /// </summary>
        public SecurityLoginViewModelBase(String deviceId)
        {
            _deviceId = deviceId;
        }

        /// <summary>
        /// Chains to the session constructor first, so the security subscription is made before
        /// Device is set.
        /// </summary>
        public SecurityLoginViewModelBase(Device device) : this(device.Session)
        {
            Device = device;
            _deviceId = device.Identifier;
        }

        public SecurityLoginViewModelBase(ISession session)
        {
            Session = session;
            if (Session.SupportsSecurityLogIn)
            {
                // Update is not called here, so State keeps its default of
                // WaitingForSecurityInformation until security raises StateChanged.
                Security.StateChanged += Update;
            }
        }

        public virtual void Dispose()
        {
            if ((Session != null) && Session.SupportsSecurityLogIn)
            {
                Security.StateChanged -= Update;
            }
        }
        #endregion

        #region Public Methods
        #region NotifyPropertyChangedImplementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler.Notify(property);
        }
        #endregion

        public event Action<LoginState> StateChanged;
        public event Action<bool> LogInAttemptCompleted;

        public abstract Boolean CanLogin { get; }

        public event Action<Boolean> CredentialsChanging
        {
            add
            {
                _credentialsChanging += value;
                // A new subscriber is called at once with the current CanLogin, so it starts with
                // the correct value without waiting for an edit.
                value(CanLogin);
            }
            remove
            {
                _credentialsChanging -= value;
            }
        }

        public virtual void LogIn()
        {
            if (!CanLogin)
            {
                return;
            }
            // Derived LogIn methods call this first and then start their own operation.
            State = LoginState.LoggingIn;
        }

        public String Header
        {
            get
            {
                return string.Format("Device {0} is a secured device. Please log in.", _deviceId);
            }
        }
        #endregion

        #region Properties
        protected Device Device { get; }
        protected ISession Session { get; }
        #endregion

        #region Protected Methods
        protected void LoginSucceeded()
        {
            // State is set before the event so that LogInAttemptCompleted handlers see the final
            // state.
            State = LoginState.LoginSucceeded;
            SignalLoginAttemptCompleted(true);
        }

        protected virtual void LoginFailed(String failure)
        {
            State = LoginState.LoginFailed;
            SignalLoginAttemptCompleted(false);
        }

        protected void SignalCredentialsChanging()
        {
            // A lost connection is not hidden by typing; otherwise any edit, even after
            // LoginFailed, returns the state to EnteringCredentials.
            if (State != LoginState.CommunicationsLost)
            {
                State = LoginState.EnteringCredentials;
            }
            _credentialsChanging?.Invoke(CanLogin);
        }

        protected void SignalLoginAttemptCompleted(Boolean succeeded)
        {
            LogInAttemptCompleted?.Invoke(succeeded);
        }
        #endregion

        #region Private Methods
        protected void Update()
        {
            // The checks run in priority order, so communication loss wins even when security
            // would otherwise allow login.
            if (Security.CommunicationLost)
            {
                State = LoginState.CommunicationsLost;
            }
            else if (Security.CanLogin)
            {
                State = LoginState.ReadyForCredentials;
            }
            else
            {
                State = LoginState.WaitingForSecurityInformation;
            }
        }

        public LoginState State
        {
            get { return _state; }
            private set
            {
                // Repeated values are ignored, so PropertyChanged and then StateChanged fire only
                // on a real transition.
                if (_state == value) return;
                _state = value;
                SignalPropertyChanged(() => State);
                StateChanged?.Invoke(value);
            }
        }

        private ISecurity Security => Session.Security;
        #endregion

        public enum LoginState
        {
            /// <summary>
            /// As the first member, with value 0, this is the state a fresh instance starts in.
            /// </summary>
            WaitingForSecurityInformation,
            
            ReadyForCredentials,

            EnteringCredentials,

            LoggingIn,

            LoginFailed,

            LoginSucceeded,

            CommunicationsLost
        }
    }
}
