/*
 * Shows an account-based security login panel in the wizard for one device and passes the entered
 * credentials, or null on Cancel, to the caller's callback. PromptForCredentials attaches the
 * button handlers and creates the login view model. Next is enabled only while the view model
 * reports that credentials are available. Either button delivers the result once and then disposes
 * the object, detaching every handler it attached.
 */
using System;
using System.Windows;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.Utility;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    public class PreconnectionSecurityLogin : IDisposable
    {
        private AccountSecurityLoginViewModel _securityLoginViewModel;
        private IWizardUI _wizardForm;
        private Action<AccountBasedSecurityCredentials> _credentialsSupplied;

        public PreconnectionSecurityLogin(string deviceId, IWizardUI wizardForm, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            DeviceId = deviceId;
            _wizardForm = wizardForm;
            _credentialsSupplied = credentialsSupplied;
        }

        /// <summary>
        /// Dispose can run more than once, because each field is checked for null and cleared after
        /// its handlers are removed.
        /// </summary>
        public void Dispose()
        {
            if (_wizardForm != null)
            {
                _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
                _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
                _wizardForm = null;
            }
            if (_securityLoginViewModel != null)
            {
                _securityLoginViewModel.CredentialsChanging -= CredentialsChanging; 
                _securityLoginViewModel.Dispose();
                _securityLoginViewModel = null;
            }
        }

        public string DeviceId { get; private set; }

        /// <summary>
        /// Must be called before any button handling, because it creates the view model and
        /// attaches the handlers that Dispose later removes.
        /// </summary>
        public void PromptForCredentials()
        {
            _securityLoginViewModel = new AccountSecurityLoginViewModel(DeviceId);

            _wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
            _wizardForm.NextButtonEnabled = false;

            _securityLoginViewModel.CredentialsChanging += CredentialsChanging;

            var elementHost = new ElementHost(new AccountSecurityLoginView(), _securityLoginViewModel);
            _wizardForm.SwitchPanel(elementHost, "Security Login", "Security login requested.");
        }

        private void _wizardForm_CancelButtonClicked(object sender, EventArgs e)
        {
            // A null argument tells the caller that the login was cancelled rather than completed.
            _credentialsSupplied(null);
            //This must be the last thing you do in this method because it cleans up everything to put this object in an invalid state. 
            Dispose();
        }

        private void CredentialsChanging(bool credentialsAvailable)
        {
            _wizardForm.NextButtonEnabled = credentialsAvailable;
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            // Next is disabled before the callback runs, so a second click cannot supply the
            // credentials twice.
            _wizardForm.NextButtonEnabled = false;
            _credentialsSupplied(_securityLoginViewModel.Credentials);
            //This must be the last thing you do in this method because it cleans up everything to put this object in an invalid state. 
            Dispose();
        }
    }
}
