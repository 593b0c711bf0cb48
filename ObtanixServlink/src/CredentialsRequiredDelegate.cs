/*
 * Callback signature that asks for account credentials for a device; the caller answers through
 * the supplied action.
 */
using Obtanix.DataAccess.Security;

namespace Obtanix.Servlink
{
    public delegate void CredentialsRequiredDelegate(string deviceId, System.Action<AccountBasedSecurityCredentials> CredentialsSupplied);
}
