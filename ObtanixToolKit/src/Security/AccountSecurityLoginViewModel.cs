/*
 * Login panel view model for account-based security that keeps the user name and password directly
 * in an account login operation. Built from a device identifier alone, it only collects
 * credentials, which a caller reads through Credentials. Built from a device, it also performs the
 * login against that device's security. Each edit is reported through the base class so that login
 * availability is re-evaluated.
 */
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;

namespace Obtanix.ToolKit.Security
{
    internal class AccountSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private AccountBasedSecurityLoginOperation _loginOperation;

        /// <summary>
        /// No device or session is given here, so Device stays null and the operation is created
        /// without a session.
        /// </summary>
        public AccountSecurityLoginViewModel(String deviceId) : base(deviceId)
        {
            _loginOperation = new AccountBasedSecurityLoginOperation(new AccountBasedSecurityCredentials());
        }

        public AccountSecurityLoginViewModel(DataAccess.Device device) : base(device)
        {
            _loginOperation = new AccountBasedSecurityLoginOperation(device.Session,
                new AccountBasedSecurityCredentials());
        }

        internal AccountBasedSecurityCredentials Credentials
        {
            get
            {
                // Both fields must be non-empty; a name with an empty password yields null, which
                // also keeps CanLogin false.
                if (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password))
                {
                    return null;
                }
                return new AccountBasedSecurityCredentials(Username, Password);
            }
        }

        public override Boolean CanLogin =>
            ((Device == null) && (Credentials != null)) ||
            ((Device != null) && (Device.Security.CanLogin) && (Credentials != null));

        public override void LogIn()
        {
            // Without a device, logging in does nothing here; the credentials are only collected.
            if (Device != null)
            {
                base.LogIn();

                _loginOperation.Password = Password;
                _loginOperation.Name = Username;

                Device.Security.LogIn(_loginOperation, LoginSucceeded, LoginFailed);
            }
        }

        public String Password
        {
            get { return _loginOperation.Password; }
            set
            {
                _loginOperation.Password = value;
                SignalCredentialsChanging();
            }
        }

        public String Username
        {
            get { return _loginOperation.Name; }
            set
            {
                _loginOperation.Name = value;
                SignalCredentialsChanging();
            }
        }
    }
}
