// The CANopen protocol settings of a CAN network: how long an SDO waits for its reply.
using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    [Serializable]
    public class CanOpenProtocolProperties : IProtocolProperties
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(1);

        public CanOpenProtocolProperties() : this(DefaultTimeout)
        {
        }

        public CanOpenProtocolProperties(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }

        public bool AreValid
        {
            get { return Timeout > TimeSpan.Zero; }
        }

        public bool SupportsLoadingApplication
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "CANopen";
        }
    }
}
