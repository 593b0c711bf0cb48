/*
 * Shows a security login page in the wizard and reports back through a callback once login has
 * succeeded or the user moves on without logging in. The login view model is built either from a
 * device or from a login operation factory, depending on the constructor used. While the page is
 * shown, the panel's events drive whether Next is enabled. Next either starts a login attempt or,
 * when no login is possible, finishes. Finishing disposes the object before the callback runs, so
 * its handlers are detached from the wizard.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Call BeginLogIn to show the page. The object then finishes itself through LogInFinished, or
    /// the owner disposes it.
    /// </summary>
    public class SecurityLogin : IDisposable
    {
        private Device _device;
        private IProgrammingSecurityLoginOperationFactory _securityLoginOperationFactory;
        private SecurityLoginScrollViewModel _securityLoginScrollViewModel;
        private IWizardUI _wizardForm;
        private readonly Action _loginFinished;

        public SecurityLogin(Device device, IWizardUI wizardForm, Action loginFinished)
        {
            _device = device;
            _wizardForm = wizardForm;
            _loginFinished = loginFinished;
        }

        public SecurityLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory, IWizardUI wizardForm, Action loginFinished)
        {
            _securityLoginOperationFactory = securityLoginOperationFactory;
            _wizardForm = wizardForm;
            _loginFinished = loginFinished;
        }

        #region IDisposable Members

        /// <summary>
        /// Fields are set to null after detaching, so a second call, such as the owner disposing
        /// after LogInFinished has already done so, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_wizardForm != null)
            {
                _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
                _wizardForm = null;
            }

            if (_securityLoginScrollViewModel != null)
            {
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogInAttemptCompleted -= LoginAttemptCompleted;
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging -= CredentialsChanging;
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.StateChanged -= StateChanged;
                _securityLoginScrollViewModel.Dispose();
                _securityLoginScrollViewModel = null;
            }
        }

        #endregion

        public void BeginLogIn()
        {
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;

            // A device given to the first constructor takes precedence; otherwise the factory from
            // the second constructor is used.
            if(_device != null)
            {
                _securityLoginScrollViewModel = new SecurityLoginScrollViewModel(_device);
            }
            else
            {
                _securityLoginScrollViewModel = new SecurityLoginScrollViewModel(_securityLoginOperationFactory);
            }
            
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogInAttemptCompleted += LoginAttemptCompleted;
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.CredentialsChanging += CredentialsChanging;
            _securityLoginScrollViewModel.SecurityLoginPanelViewModel.StateChanged += StateChanged;
            ElementHost elementHost = new ElementHost(new SecurityLoginScrollView(), _securityLoginScrollViewModel);
            _wizardForm.SwitchPanel(elementHost, "Security Login", "Security login requested.");
        }

        private void CredentialsChanging(bool validCredentials)
        {
            _wizardForm.NextButtonEnabled = validCredentials;
        }

        /// <summary>
        /// A failed attempt leaves the page open so the user can retry with other credentials.
        /// </summary>
        private void LoginAttemptCompleted(bool succeeded)
        {
            if (succeeded)
            {
                LogInFinished();
            }
        }

        /// <summary>
        /// Next is disabled while communications are lost, while a login is in progress, and after
        /// a login has succeeded; any other state enables it.
        /// </summary>
        private void StateChanged(SecurityLoginViewModelBase.LoginState loginState)
        {
            _wizardForm.NextButtonEnabled = (loginState != SecurityLoginViewModelBase.LoginState.CommunicationsLost &&
                (loginState != SecurityLoginViewModelBase.LoginState.LoggingIn) &&
                (loginState != SecurityLoginViewModelBase.LoginState.LoginSucceeded));
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            // Guards a click that arrives after disposal has cleared the view model.
            if(_securityLoginScrollViewModel == null)
            {
                return;
            }

            // When the panel cannot log in, Next works as skip and finishes without an attempt.
            if (_securityLoginScrollViewModel.SecurityLoginPanelViewModel.CanLogin)
            {
                _securityLoginScrollViewModel.SecurityLoginPanelViewModel.LogIn();
            }
            else
            {
                LogInFinished();
            }
        }

        /// <summary>
        /// Disposes first so that wizard and panel handlers are detached before the callback moves
        /// the wizard to its next step.
        /// </summary>
        private void LogInFinished()
        {
            Dispose();
            _loginFinished();
        }
    }
}
