// Programming login of a Servlink device: the caller works the key out from the seed the device sent, and the
// login sends it with SetSecurityLevel at the programming level.
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Request;

namespace Obtanix.Servlink
{
    public sealed class ProgrammingSecurityLoginOperationFactory : IProgrammingSecurityLoginOperationFactory
    {
        private readonly ISession _session;
        private readonly int _level;

        internal ProgrammingSecurityLoginOperationFactory(ISession session, int level, byte[] seed)
        {
            _session = session;
            _level = level;
            Seed = seed;
            SecurityLoginOperation = new LoginOperation(this);
        }

        public byte[] Seed { get; private set; }

        public string Key { get; set; }

        public IProgrammingSecurityLoginOperation SecurityLoginOperation { get; private set; }

        private sealed class LoginOperation : IProgrammingSecurityLoginOperation
        {
            private readonly ProgrammingSecurityLoginOperationFactory _factory;

            public LoginOperation(ProgrammingSecurityLoginOperationFactory factory)
            {
                _factory = factory;
            }

            public void Login(Action loggedIn, Action<string> failed)
            {
                _factory._session.Connection.Send(new SetSecurityLevel(new SecurityCredentials(_factory._level, _factory.Key), request =>
                {
                    if (request.DidSucceed)
                        loggedIn();
                    else
                        failed("The device did not accept the programming key.");
                }));
            }
        }
    }
}
