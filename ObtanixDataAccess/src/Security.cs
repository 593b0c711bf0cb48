// Security of a session: the access level granted by the last login, and the login operations.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// Credentials of a password-level login: the level asked for and its numeric password
    /// (authorization code); a password that is not a number gives code 0.
    /// </summary>
    [Serializable]
    public class SecurityCredentials
    {
        public SecurityCredentials(int securityLevel, string password)
        {
            Level = securityLevel;
            Password = password;
        }

        public int Level { get; private set; }
        public string Password { get; private set; }

        public int AuthorizationCode
        {
            get
            {
                int code;
                return int.TryParse(Password, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out code) ? code : 0;
            }
        }
    }

    /// <summary>
    /// Credentials of an account login.
    /// </summary>
    [Serializable]
    public class AccountBasedSecurityCredentials
    {
        public AccountBasedSecurityCredentials()
            : this(string.Empty, string.Empty)
        {
        }

        public AccountBasedSecurityCredentials(string name, string password)
        {
            Name = name;
            Password = password;
        }

        public string Name { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A session that can carry the account login exchange; it reports the level the device granted
    /// or why it refused.
    /// </summary>
    public interface ISecurityLoginTarget
    {
        void LogIn(AccountBasedSecurityCredentials credentials, Action<int> loggedIn, Action<string> failed);
    }

    /// <summary>
    /// Logs an account in through the session.
    /// </summary>
    public class AccountBasedSecurityLoginOperation : ISecurityLoginOperation
    {
        private readonly ISession _session;
        private readonly AccountBasedSecurityCredentials _credentials;

        public AccountBasedSecurityLoginOperation(AccountBasedSecurityCredentials credentials)
            : this(null, credentials)
        {
        }

        public AccountBasedSecurityLoginOperation(ISession session, object credentials)
        {
            _session = session;
            _credentials = credentials as AccountBasedSecurityCredentials ?? new AccountBasedSecurityCredentials();
        }

        public object Credentials { get { return _credentials; } }

        public string Name
        {
            get { return _credentials.Name; }
            set { _credentials.Name = value; }
        }

        public string Password
        {
            get { return _credentials.Password; }
            set { _credentials.Password = value; }
        }

        public void Start(Action<int> loggedIn, Action<string> failed)
        {
            var target = _session as ISecurityLoginTarget;
            if (target == null)
                failed("Account login is not supported by " + _session);
            else
                target.LogIn(_credentials, loggedIn, failed);
        }
    }

    public interface IPasswordLevelSecurityLoginOperation : ISecurityLoginOperation
    {
        SecurityLevelDescriptor Level { get; set; }
        string Password { get; set; }
    }

    public interface IPasswordLevelSecurityLoginOperationFactory
    {
        IPasswordLevelSecurityLoginOperation CreateLoginOperation();
    }

    /// <summary>
    /// Logs in at a level with its password through the scheme's login.
    /// </summary>
    internal sealed class PasswordLevelSecurityLoginOperation : IPasswordLevelSecurityLoginOperation
    {
        private readonly Action<SecurityCredentials, Action<int>, Action<string>> _logIn;

        public PasswordLevelSecurityLoginOperation(Action<SecurityCredentials, Action<int>, Action<string>> logIn)
        {
            _logIn = logIn;
            Password = string.Empty;
        }

        public SecurityLevelDescriptor Level { get; set; }
        public string Password { get; set; }
        public object Credentials { get { return new SecurityCredentials(Level == null ? 0 : Level.Number, Password); } }

        public void Start(Action<int> loggedIn, Action<string> failed)
        {
            _logIn((SecurityCredentials)Credentials, loggedIn, failed);
        }
    }

    /// <summary>
    /// One login exchange with a device. It reports the level granted, or why it failed.
    /// </summary>
    public interface ISecurityLoginOperation
    {
        object Credentials { get; }
        void Start(Action<int> loggedIn, Action<string> failed);
    }

    public interface ISecurity
    {
        event Action<ISecurity> SecurityLevelChanged;
        event Action<ISecurity> AutoAuthenticated;
        event Action<ISecurity> CredentialsRequested;
        event Action StateChanged;
        bool CommunicationLost { get; }
        Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType { get; }
        void Authenticate();
        void AcceptDefaultAuthorization();
        int SecurityLevel { get; }
        bool IsLoggedInWithCredentials { get; }
        bool RequiresCredentials { get; }
        bool CanLogin { get; }
        object LastLoginCredentials { get; }
        bool AuthorizedAt(int level);
        void LogIn(ISecurityLoginOperation loginOperation, Action loggedIn, Action<string> failed);
        void LogOut();
        bool IsValidCredentials(object credentials);
        void LogIn(Dictionary<DeviceIdAndSidSpecification, object> credentialsBySpecification, Action loggedIn, Action<string> failed);
    }

    /// <summary>
    /// Level bookkeeping shared by the security schemes: a level is granted at or below the level of
    /// the last successful login. One login runs at a time.
    /// </summary>
    public abstract class SecurityBase : ISecurity
    {
        private readonly int _defaultLevel;
        private ISecurityLoginOperation _runningLogin;

        protected SecurityBase(ISession session, int defaultLevel)
        {
            Session = session;
            _defaultLevel = defaultLevel;
            SecurityLevel = defaultLevel;
        }

        public event Action<ISecurity> SecurityLevelChanged;
        public event Action<ISecurity> AutoAuthenticated;
        public event Action<ISecurity> CredentialsRequested;

        /// <summary>
        /// Raised when the level or the login state (a login running or not) changes.
        /// </summary>
        public event Action StateChanged;

        public bool CommunicationLost { get { return Session == null || !Session.IsConnected; } }

        public abstract Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType { get; }

        /// <summary>
        /// Whether the device grants nothing useful until someone logs in.
        /// </summary>
        protected abstract bool RequiresCredentials { get; }

        bool ISecurity.RequiresCredentials { get { return RequiresCredentials; } }

        public ISession Session { get; private set; }
        public int SecurityLevel { get; private set; }
        public object LastLoginCredentials { get; private set; }
        public bool IsLoggedInWithCredentials { get { return LastLoginCredentials != null; } }
        public bool CanLogin { get { return _runningLogin == null && Session != null && Session.IsConnected; } }

        public bool AuthorizedAt(int level)
        {
            return level <= SecurityLevel;
        }

        public void LogIn(ISecurityLoginOperation loginOperation, Action loggedIn, Action<string> failed)
        {
            if (_runningLogin != null)
            {
                if (failed != null) failed("A login is already in progress.");
                return;
            }
            _runningLogin = loginOperation;
            OnStateChanged();
            loginOperation.Start(level =>
            {
                _runningLogin = null;
                LastLoginCredentials = loginOperation.Credentials;
                SetLevel(level);
                OnStateChanged();
                if (loggedIn != null) loggedIn();
            }, reason =>
            {
                _runningLogin = null;
                OnStateChanged();
                if (failed != null) failed(reason);
            });
        }

        /// <summary>
        /// Credentials this scheme logs in with: an account for account security, a level and password for a password scheme.
        /// </summary>
        public bool IsValidCredentials(object credentials)
        {
            if (AuthenticationType == Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.Accounts)
                return credentials is AccountBasedSecurityCredentials;
            return credentials is SecurityCredentials && this is IPasswordLevelSecurityLoginOperationFactory;
        }

        /// <summary>
        /// Logs in with the credentials kept for this device's identifier and SID specification.
        /// </summary>
        public void LogIn(Dictionary<DeviceIdAndSidSpecification, object> credentialsBySpecification, Action loggedIn, Action<string> failed)
        {
            object credentials;
            var key = new DeviceIdAndSidSpecification(Session.DeviceId, Session.SidDocument.Specification);
            if (!credentialsBySpecification.TryGetValue(key, out credentials) || !IsValidCredentials(credentials))
            {
                if (failed != null) failed("No valid credentials for this device.");
                return;
            }
            var level = credentials as SecurityCredentials;
            if (level == null)
            {
                LogIn(new AccountBasedSecurityLoginOperation(Session, credentials), loggedIn, failed);
                return;
            }
            var operation = ((IPasswordLevelSecurityLoginOperationFactory)this).CreateLoginOperation();
            operation.Level = new SecurityLevelDescriptor(level.Level, string.Empty);
            operation.Password = level.Password;
            LogIn(operation, loggedIn, failed);
        }

        /// <summary>
        /// Called when a device's document opens: reports either that the default access will do or
        /// that credentials are needed; a password-level scheme (password or data access) asks for them too, and whoever is asked
        /// may go on at the default level instead (AcceptDefaultAuthorization).
        /// </summary>
        public void Authenticate()
        {
            if ((RequiresCredentials || this is IPasswordLevelSecurityLoginOperationFactory) && !IsLoggedInWithCredentials)
            {
                if (CredentialsRequested != null) CredentialsRequested(this);
            }
            else if (AutoAuthenticated != null)
            {
                AutoAuthenticated(this);
            }
        }

        /// <summary>
        /// Goes on with the access granted without login.
        /// </summary>
        public void AcceptDefaultAuthorization()
        {
            SetLevel(SecurityLevel);
            if (AutoAuthenticated != null) AutoAuthenticated(this);
        }

        public void LogOut()
        {
            LastLoginCredentials = null;
            SetLevel(_defaultLevel);
        }

        /// <summary>
        /// Reports whether programming the device needs a login first; a scheme without programming protection says no.
        /// </summary>
        public virtual void GetIsProgrammingProtected(Action<bool> finished, Action<string> failed)
        {
            finished(false);
        }

        private void SetLevel(int level)
        {
            bool changed = level != SecurityLevel;
            SecurityLevel = level;
            if (changed && SecurityLevelChanged != null) SecurityLevelChanged(this);
        }

        private void OnStateChanged()
        {
            if (StateChanged != null) StateChanged();
        }
    }

    /// <summary>
    /// Account security: nothing is granted until an account logs in.
    /// </summary>
    public class AccountBasedSecurity : SecurityBase
    {
        public AccountBasedSecurity(ISession session) : base(session, 0)
        {
        }

        public override Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.Accounts; }
        }

        protected override bool RequiresCredentials { get { return true; } }

        /// <summary>
        /// Keeps the new password of the logged-in account once the device has taken it.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            var credentials = LastLoginCredentials as AccountBasedSecurityCredentials;
            if (credentials != null) credentials.Password = newPassword;
        }
    }

    /// <summary>
    /// Password-level security held in the device's data items (SID security descriptor); level 0
    /// is open without login, higher levels need a password login: the password is written to the
    /// password data item and the level data item read back.
    /// </summary>
    public class DASecurity : SecurityBase, IPasswordLevelSecurityLoginOperationFactory
    {
        public DASecurity(ISession session, ISynchronizeInvoke synchronizingObject) : base(session, 0)
        {
            SynchronizingObject = synchronizingObject;
        }

        public ISynchronizeInvoke SynchronizingObject { get; private set; }

        public override Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return Obtanix.Sid.SecurityDescriptor.AuthenticationTypes.DataAccess; }
        }

        protected override bool RequiresCredentials { get { return false; } }

        /// <summary>
        /// The document whose parameters carry the login on the session; the device sets it when it opens the document.
        /// </summary>
        public IParameterDocument ParameterDocument { get; set; }

        public IPasswordLevelSecurityLoginOperation CreateLoginOperation()
        {
            return new PasswordLevelSecurityLoginOperation(LogIn);
        }

        /// <summary>
        /// A level read back below the one asked for is a refusal.
        /// </summary>
        private void LogIn(SecurityCredentials credentials, Action<int> loggedIn, Action<string> failed)
        {
            var descriptor = Session.SidDocument.SecurityDescriptor.ServlinkDASecurityDescriptor;
            if (ParameterDocument == null || descriptor == null)
            {
                failed("The device's security data items are not available.");
                return;
            }
            IBasicParameter password = ParameterDocument.Parameter(descriptor.PasswordDescriptor);
            IBasicParameter level = ParameterDocument.Parameter(descriptor.LevelDescriptor);
            var value = new TextValue(credentials.Password);
            if (!password.IsValidValue(value))
            {
                failed("The password is not a valid value of " + password.Name + ".");
                return;
            }
            password.WriteValue(value, written =>
            {
                if (!written)
                {
                    failed("The device did not take the password.");
                    return;
                }
                Action<IUpdateValue> levelRead = null;
                levelRead = parameter =>
                {
                    level.ValueUpdated -= levelRead;
                    if (!level.IsValued)
                        failed("The device's security level could not be read.");
                    else if (level.TextValue.AsInt() < credentials.Level)
                        failed("The device refused the password for level " + credentials.Level + ".");
                    else
                        loggedIn(level.TextValue.AsInt());
                };
                level.SubscribeValueUpdatedNoImmediateCallback(levelRead);
                level.UpdateValue();
            });
        }
    }

    /// <summary>
    /// Makes the security login operations of a device being programmed.
    /// </summary>
    public interface IProgrammingSecurityLoginOperationFactory
    {
        IProgrammingSecurityLoginOperation SecurityLoginOperation { get; }
    }

    /// <summary>
    /// The login that unlocks programming; it finishes by calling one of the two callbacks.
    /// </summary>
    public interface IProgrammingSecurityLoginOperation
    {
        void Login(Action loggedIn, Action<string> failed);
    }
}
