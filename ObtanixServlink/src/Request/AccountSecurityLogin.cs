/*
 * Sends an account name and password to the device and reads back the access level it grants; the
 * base Request writes the command byte first and then calls the argument hooks below.
 */
using System.Text;
using Obtanix.DataAccess.Security;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class AccountSecurityLogin : Request
    {
        public AccountSecurityLogin(AccountBasedSecurityCredentials credentials, FinishedDelegate finished) : base(finished)
        {
            Credentials = credentials;
        }

        public AccountBasedSecurityCredentials Credentials { get; private set; }

        public int Level { get; private set; }

        protected override byte Identifier
        {
            get
            {
                return AccountSecurityLogin;
            }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteString(Credentials.Name, Encoding.ASCII);
            // Name and password go out as two consecutive ASCII strings, name first.
            outStream.WriteString(Credentials.Password, Encoding.ASCII);
        }

        protected override void ReadReplyArguments(DataStream instream)
        {
            // The one-byte reply is widened to int; Level stays 0 unless a successful reply was
            // parsed.
            Level = instream.ReadUInt8();
        }
    }
}
