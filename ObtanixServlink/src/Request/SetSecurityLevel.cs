/*
 * Requests a security level from the device by sending the level and an authorization code. When
 * the device answers with the lockout result, the reply may carry a 4-byte seed, which is exposed
 * through Seed.
 */
using Obtanix.DataAccess.Security;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class SetSecurityLevel : Request
    {
        /// <summary>
        /// Builds a request at level 0xFF; a seed is read only from a lockout reply.
        /// </summary>
        public static SetSecurityLevel CreateRequestForSecuritySeed(FinishedDelegate finished) { return new SetSecurityLevel(new SecurityCredentials(SeedRequestLevel, ""), finished); }

        private const int SeedRequestLevel = 0xFF;

        private readonly SecurityCredentials _credentials;
        private byte[] _seed;

        public SetSecurityLevel(SecurityCredentials credentials, FinishedDelegate finished) : base(finished) { _credentials = credentials; }

        public SecurityCredentials Credentials { get { return _credentials; } }

        public byte[] Seed { get { return _seed; } }

        protected override byte Identifier { get { return SetSecurityLevelId; } }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The level is cut to one byte and followed by the code as a 4-byte signed value.
            outStream.WriteUInt8((byte)_credentials.Level);
            outStream.WriteInt32(_credentials.AuthorizationCode);
        }

        /// <summary>
        /// Arguments are read only for the lockout result and not for success, so a successful
        /// reply never sets Seed.
        /// </summary>
        protected override bool ReplyArgumentsExpected(int resultCode) { return resultCode == SecurityLockoutResult; }

        protected override void ReadReplyArguments(DataStream instream)
        {
            // The seed is optional: if no bytes are left, Seed stays null.
            if (instream.Length > instream.Position)
            {
                _seed = new byte[4];
                for (int i = 0; i < _seed.Length; ++i)
                    _seed[i] = instream.ReadUInt8();
            }
        }
    }
}
