using System;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Password-level security carried by Servlink messages: a login sends the level and its
    /// authorization code with SetSecurityLevel, and the device grants the level or refuses.
    /// </summary>
    internal sealed class MessageBasedSecurity : SecurityBase, IPasswordLevelSecurityLoginOperationFactory
    {
        private readonly ISession _session;

        public MessageBasedSecurity(ISession session) : base(session, 0)
        {
            _session = session;
        }

        public override SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return SecurityDescriptor.AuthenticationTypes.Password; }
        }

        protected override bool RequiresCredentials { get { return false; } }

        public IPasswordLevelSecurityLoginOperation CreateLoginOperation()
        {
            return new LoginOperation(_session);
        }

        private sealed class LoginOperation : IPasswordLevelSecurityLoginOperation
        {
            private readonly ISession _session;

            public LoginOperation(ISession session)
            {
                _session = session;
                Password = string.Empty;
            }

            public SecurityLevelDescriptor Level { get; set; }
            public string Password { get; set; }
            public object Credentials { get { return new SecurityCredentials(Level == null ? 0 : Level.Number, Password); } }

            public void Start(Action<int> loggedIn, Action<string> failed)
            {
                var credentials = (SecurityCredentials)Credentials;
                _session.Connection.Send(new SetSecurityLevel(credentials, request =>
                {
                    if (request.DidSucceed)
                        loggedIn(credentials.Level);
                    else
                        failed(request.IsSecurityLockout ? "The device refused the password for level " + credentials.Level + "."
                                                         : "The device did not accept the login.");
                }));
            }
        }
    }
}
