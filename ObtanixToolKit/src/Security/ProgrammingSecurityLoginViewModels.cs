using System;
using System.Linq;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Servlink programming login: the device's seed is shown and the user enters the key worked out from it.
    /// </summary>
    internal class SeedKeySecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private readonly Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory _factory;

        public SeedKeySecurityLoginViewModel(Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory factory) : base("being programmed")
        {
            _factory = factory;
        }

        public String Seed
        {
            get { return _factory.Seed == null ? string.Empty : string.Join(" ", _factory.Seed.Select(b => b.ToString("X2"))); }
        }

        public String Key
        {
            get { return _factory.Key; }
            set
            {
                _factory.Key = value;
                SignalCredentialsChanging();
            }
        }

        public override Boolean CanLogin => !String.IsNullOrEmpty(Key);

        public override void LogIn()
        {
            if (!CanLogin)
                return;
            base.LogIn();
            _factory.SecurityLoginOperation.Login(LoginSucceeded, LoginFailed);
        }
    }

    /// <summary>
    /// XCP programming login: the key comes from the SID's seed and key library, which may also want a password.
    /// </summary>
    internal class XcpProgrammingSecurityLoginViewModel : SecurityLoginViewModelBase
    {
        private readonly Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory _factory;

        public XcpProgrammingSecurityLoginViewModel(Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory factory) : base("being programmed")
        {
            _factory = factory;
            RequiresPassword = factory.RequiresPassword;
        }

        public Boolean RequiresPassword { get; private set; }

        public String Password
        {
            get { return _factory.Password; }
            set
            {
                _factory.Password = value;
                SignalCredentialsChanging();
            }
        }

        public override Boolean CanLogin => !RequiresPassword || !String.IsNullOrEmpty(Password);

        public override void LogIn()
        {
            if (!CanLogin)
                return;
            base.LogIn();
            if (!RequiresPassword)
                _factory.Password = null;
            _factory.SecurityLoginOperation.Login(LoginSucceeded, LoginFailed);
        }
    }

    /// <summary>
    /// Data access security logs in at a level with its password, as password security does.
    /// </summary>
    internal class DASecurityLoginViewModel : PasswordSecurityLoginViewModel
    {
        public DASecurityLoginViewModel(DataAccess.Device device) : base(device)
        {
        }
    }

    public class DASecurityLoginView : PasswordSecurityLoginView
    {
    }
}
