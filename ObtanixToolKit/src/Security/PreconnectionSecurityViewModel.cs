/*
 * Dialog view model for logging in before any connection exists, when only a device identifier is
 * known. It hosts a login scroll panel and collects account credentials from the panel's view
 * model without contacting the device. On LogIn it stores them in Credentials and sets
 * LoginFinishedOrCancelled to true, which raises PropertyChanged. Credential changes only prompt
 * WPF to re-query command availability, which reads CanLogIn. Dispose detaches the handler and
 * releases the panel view model.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Security
{
    public class PreconnectionSecurityViewModel : DialogViewModel, INotifyPropertyChanged, IDisposable
    {
        #region Fields
        private SecurityLoginScrollViewModel _securityLoginScrollViewModel;
        private Window _owner;
        private Nullable<Boolean> _loginFinishedOrCancelled;
        private FrameworkElement _securityLoginPanel;
        #endregion

        #region Constructor
        public PreconnectionSecurityViewModel(Window view, Window owner, string deviceId) : base(view, owner)
        {
            _owner = owner;
            _securityLoginScrollViewModel = new SecurityLoginScrollViewModel(deviceId);
            SecurityLoginPanel = new SecurityLoginScrollView();
            SecurityLoginPanel.DataContext = _securityLoginScrollViewModel;
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging += CredentialsChanging;
            _loginFinishedOrCancelled = null;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false once Dispose has cleared the panel view model.
        /// </summary>
        public Boolean CanLogIn()
        {
            return _securityLoginScrollViewModel != null &&
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CanLogin;
        }

        public void LogIn()
        {
            // The cast throws InvalidCastException unless the panel's view model is an
            // AccountSecurityLoginViewModel; Credentials is null when the name or password is
            // empty.
            Credentials = ((AccountSecurityLoginViewModel)_securityLoginScrollViewModel.SecurityLoginPanelViewModel).Credentials;
            LoginFinishedOrCancelled = true;
        }

        public Boolean CancelSave()
        {
            // Always allows closing; Credentials keeps whatever it held, which is null if LogIn
            // never ran.
            return true;
        }
        #endregion

        #region Properties
        public AccountBasedSecurityCredentials Credentials { get; private set; }
        public Nullable<Boolean> LoginFinishedOrCancelled
        {
            get
            {
                return _loginFinishedOrCancelled;
            }
            set
            {
                _loginFinishedOrCancelled = value;
                SignalPropertyChanged(() => LoginFinishedOrCancelled);
            }
        }
        public FrameworkElement SecurityLoginPanel
        {
            get
            {
                return _securityLoginPanel;
            }
            set
            {
                _securityLoginPanel = value;
                SignalPropertyChanged(() => SecurityLoginPanel);
            }
        }
        #endregion

        #region Event Handlers
        private void CredentialsChanging(Boolean credentialsAvailable)
        {
            // Makes WPF call CanExecute again, so command availability follows the new
            // credentials.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region NotifyPropertyChangedImplementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            if (_securityLoginScrollViewModel != null)
            {
                // Detached before disposing so that no further changes reach this object; clearing
                // the field makes a second Dispose do nothing.
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging -=
                    CredentialsChanging;
                _securityLoginScrollViewModel.Dispose();
                _securityLoginScrollViewModel = null;
            }
        }
        #endregion
    }
}
