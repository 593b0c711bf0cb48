// The Servlink session carries the account login (AccountSecurityLogin) for the account security scheme.
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Request;

namespace Obtanix.Servlink
{
    public sealed partial class Session : ISecurityLoginTarget
    {
        public void LogIn(AccountBasedSecurityCredentials credentials, Action<int> loggedIn, Action<string> failed)
        {
            _connection.Send(new AccountSecurityLogin(credentials, request =>
            {
                if (request.DidSucceed)
                    loggedIn(((AccountSecurityLogin)request).Level);
                else
                    failed(request.IsSecurityLockout ? "The device locked out the login of " + credentials.Name + "."
                                                     : "The device refused the account " + credentials.Name + " or its password (result " + request.ResultCode + ").");
            }));
        }
    }
}
