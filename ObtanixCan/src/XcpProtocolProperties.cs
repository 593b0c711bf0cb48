// The XCP protocol settings of a CAN network: the devices known by their command and response identifiers.
using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    [Serializable]
    public class XcpProtocolProperties : IProtocolProperties
    {
        [Serializable]
        public class DeviceIdentifier
        {
            public DeviceIdentifier(CanIdentifier commandId, CanIdentifier responseId, string alias)
            {
                CommandId = commandId;
                ResponseId = responseId;
                Alias = alias;
            }

            public CanIdentifier CommandId { get; private set; }

            public CanIdentifier ResponseId { get; private set; }

            public string Alias { get; set; }
        }

        public XcpProtocolProperties()
        {
            LastUsedDeviceIdentifiers = new DeviceIdentifier[0];
            LastConnectedDeviceIdentifiers = new DeviceIdentifier[0];
        }

        /// <summary>
        /// Every device the user has entered.
        /// </summary>
        public DeviceIdentifier[] LastUsedDeviceIdentifiers { get; set; }

        /// <summary>
        /// The devices a connect opens sessions with.
        /// </summary>
        public DeviceIdentifier[] LastConnectedDeviceIdentifiers { get; set; }

        public bool AreValid
        {
            get { return LastConnectedDeviceIdentifiers != null && LastConnectedDeviceIdentifiers.Length > 0; }
        }

        public bool SupportsLoadingApplication
        {
            get { return true; }
        }

        public override string ToString()
        {
            return "XCP";
        }
    }
}
