/*
 * Reports incompatibility, state changes and build failures to the host, and asks it for
 * credentials, a network and a session; each answer, and the go-ahead after a platform mismatch,
 * comes back through a passed delegate.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.Firmware
{
    public interface IUpdateLoaderFactoryServiceProvider
    {
        void UpdateFileIncompatible();

        void GetSessionCredentials(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied);

        void PlatformIdMismatch(Action continueBuild);

        void StateChanged(string stateDescription);

        void BuildFailure(string failure);

        void GetNetwork(Action<INetwork, ISession> setNetwork);

        void GetNetworkAndSession(Action<INetwork, ISession> setNetworkAndSession);
    }
}
