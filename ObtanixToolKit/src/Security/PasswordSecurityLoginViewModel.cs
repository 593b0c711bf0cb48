/*
 * Login panel view model for password-level security, where the user picks one of the device's
 * security levels and enters a password. The session's security object supplies the login
 * operation, which holds the chosen level and password. The property setters write into that
 * operation and then signal a credentials change, so CanLogin is re-checked. A failed attempt puts
 * a readable message in ErrorText before the base class reports the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Obtanix.DataAccess.Security;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Security
{
    internal class PasswordSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        #region Fields
        IPasswordLevelSecurityLoginOperation _loginOperation;
        string _errorText;
        #endregion

        #region Constructor
        public PasswordSecurityLoginViewModel(DataAccess.Device device) : base(device)
        {
            // The cast throws InvalidCastException if the session's security object does not
            // implement the factory interface.
            _loginOperation =
                ((IPasswordLevelSecurityLoginOperationFactory)device.Session.Security).CreateLoginOperation();

            // Sort security levels:
            SortedList sortedSecurityLevels = new SortedList(device.Session.SidDocument.SecurityDescriptor.SecurityLevels.Length);
            foreach (SecurityLevelDescriptor securityLevel in device.Session.SidDocument.SecurityDescriptor.SecurityLevels)
            {
                // SortedList.Add throws ArgumentException on a duplicate level number; the values
                // come out in ascending number order, so levels 3, 1, 2 become 1, 2, 3.
                sortedSecurityLevels.Add(securityLevel.Number, securityLevel);
            }
            SecurityLevels = sortedSecurityLevels.Values;

            IEnumerator enumerator = SecurityLevels.GetEnumerator();
            // The MoveNext result is not checked, so this relies on at least one level existing;
            // the lowest-numbered level becomes the initial selection.
            enumerator.MoveNext();
            SelectedLevel = (SecurityLevelDescriptor)enumerator.Current;
        }
        #endregion

        #region Properties
        public ICollection SecurityLevels { get; private set; }

        public SecurityLevelDescriptor SelectedLevel
        {
            get
            {
                return _loginOperation.Level;
            }
            // The level is stored before signalling, so CanLogin is evaluated with the new level.
            set
            {
                _loginOperation.Level = value;
                SignalCredentialsChanging();
            }
        }
        /// <summary>
        /// A level numbered 0 or below never allows login, so an initial selection of level 0
        /// leaves CanLogin false until a higher level is chosen.
        /// </summary>
        public override Boolean CanLogin =>
            Session.Security.CanLogin && (SelectedLevel != null) && (SelectedLevel.Number > 0);

        public String Password
        {
            get
            {
                return _loginOperation.Password;
            }
            set
            {
                _loginOperation.Password = value;
                SignalPropertyChanged(() => Password);
                SignalCredentialsChanging();
            }
        }

        public String ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                SignalPropertyChanged(() => ErrorText);
            }
        }
        #endregion

        #region Public Methods
        public override void LogIn()
        {
            base.LogIn();

            Device.Security.LogIn(_loginOperation, LoginSucceeded, LoginFailed);
        }
        #endregion

        #region Private Methods
        protected override void LoginFailed(String failure)
        {
            // Set before calling the base so the message is already in place when
            // LogInAttemptCompleted is raised.
            ErrorText = String.Format("Error logging in: {0}", failure);

            base.LoginFailed(failure);
        }
        #endregion
    }
}
