// Security of an XCP session; GET_STATUS tells whether programming is protected by seed and key.
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    internal class PasswordSecurity : SecurityBase
    {
        private readonly Session _session;

        public PasswordSecurity(Session session) : base(session, 0)
        {
            _session = session;
        }

        public override Obtanix.Sid.SecurityDescriptor.AuthenticationTypes AuthenticationType
        {
            get { return _session.SidDocument.SecurityDescriptor.XcpAuthenticationType; }
        }

        /// <summary>
        /// The open level serves until someone logs in.
        /// </summary>
        protected override bool RequiresCredentials { get { return false; } }

        public override void GetIsProgrammingProtected(Action<bool> finished, Action<string> failed)
        {
            var getStatus = new GetStatus(_session.SidDocument.XcpApplicationProtocolConfiguration);
            _session.Connection.Execute(new SingleCommandOperation(getStatus, operation =>
            {
                if (operation.DidSucceed)
                    finished(getStatus.ProgrammingProtectedBySeedKey);
                else
                    failed("Error reading the device status.");
            }));
        }
    }
}
