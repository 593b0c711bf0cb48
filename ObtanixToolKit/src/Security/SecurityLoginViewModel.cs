/*
 * Dialog view model for logging into a device whose session already exists. It hosts the login
 * scroll panel and forwards LogIn to the panel's view model. It finishes by setting
 * LoginFinishedOrCancelled to true, either after a successful attempt or when the session is
 * disposed. Session connect and reconnect events, credential changes and failed attempts make WPF
 * re-query commands, so CanLogIn is re-read; CanLogIn also requires a connected session.
 * Cancelling accepts the device's default authorization.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Security
{
    public class SecurityLoginViewModel : DialogViewModel, IDisposable, INotifyPropertyChanged
    {
        private SecurityLoginScrollViewModel _securityLoginScrollViewModel;
        private readonly Device _device;
        private Nullable<Boolean> _loginFinishedOrCancelled;

        public SecurityLoginViewModel(Window view, IUserInteraction userInteraction, Device device) : base(view, userInteraction, true)
        {
            _device = device;
            _securityLoginScrollViewModel = new SecurityLoginScrollViewModel(device);
            SecurityLoginPanel = new SecurityLoginScrollView();
            SecurityLoginPanel.DataContext = _securityLoginScrollViewModel;
            // The base constructor made this the view's data context before the panel existed.
            SignalPropertyChanged("SecurityLoginPanel");
            // Each subscription made here is removed in Dispose; the session subscriptions are
            // removed only if the device still has a session at that time.
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogInAttemptCompleted += LogInAttemptCompleted;
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging += CredentialsChanging;
            _device.Session.Connected += SessionConnected;
            _device.Session.Disposed += SessionDisposed;
            _device.Session.Reconnecting += SessionReconnecting;
        }

        public void Dispose()
        {
            // When the device no longer has a session, the handlers are not detached from the old
            // one.
            if (_device.Session != null)
            {
                _device.Session.Connected -= SessionConnected;
                _device.Session.Disposed -= SessionDisposed;
                _device.Session.Reconnecting -= SessionReconnecting;
            }
            if (_securityLoginScrollViewModel != null)
            {
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging -= CredentialsChanging;
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogInAttemptCompleted -= LogInAttemptCompleted;
                _securityLoginScrollViewModel.Dispose();
                // Clearing the field makes CanLogIn return false and makes a second Dispose skip
                // this block.
                _securityLoginScrollViewModel = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Nullable<Boolean> LoginFinishedOrCancelled
        {
            get
            {
                return _loginFinishedOrCancelled;
            }
            set
            {
                _loginFinishedOrCancelled = value;
                SignalPropertyChanged("LoginFinishedOrCancelled");
            }
        }

        public Boolean CanLogIn()
        {
            // Login also needs a session that reports IsConnected, so a dropped connection keeps
            // it unavailable until a connect event triggers a re-query.
            return _securityLoginScrollViewModel != null &&
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CanLogin &&
                _device.Session != null &&
                _device.Session.IsConnected;
        }

        public void LogIn()
        {
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogIn();
        }

        public Boolean CancelSave()
        {
            _device.Security.AcceptDefaultAuthorization();
            // Returning true always lets the window close once the default authorization has been
            // accepted.
            return true;
        }

        public FrameworkElement SecurityLoginPanel { get; private set; }

        #region Event Handlers
        private void SessionReconnecting(ISession session)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void SessionDisposed(ISession session)
        {
            // With the session gone there is nothing left to log into, so the dialog finishes.
            LoginFinishedOrCancelled = true;
        }

        private void CredentialsChanging(Boolean credentialsAvailable)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void LogInAttemptCompleted(Boolean succeeded)
        {
            if (succeeded)
            {
                LoginFinishedOrCancelled = true;
            }
            else
            {
                // After a failure the dialog stays open; the re-query lets the user retry once
                // CanLogIn allows it.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        protected void SignalPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
