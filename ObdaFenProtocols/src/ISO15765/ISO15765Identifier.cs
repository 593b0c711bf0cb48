namespace ObdaFen.Protocols.ISO15765
{
    #region Enumeration ISO15765IdentifierAddressMode
    /// <summary>
    /// Defines the address mode of the ISO15765-4 compliant message.
    /// </summary>
    public enum ISO15765IdentifierAddressMode
    {
        NormalPhysical, NormalFunctional, MixedPhysical, MixedFunctional, NotDefined
    }
    #endregion


    /// <summary>
    /// Helper class for parsing ISO15765 compliant CAN Arbitration Ids (CAN IDs).
    /// </summary>
    public sealed class ISO15765Identifier
    {
        #region Public Static Methods
        /// <summary>
        /// Gets the ISO15765 Identifier mode.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static ISO15765IdentifierAddressMode GetISO15765IdentifierAddressMode(ISO15765Identifier identifier)
        {
            // The reserved and data page bits must both be clear for any ISO 15765 mode. Only then
            // is PF consulted.
            if (identifier.IsReservedBitSet || identifier.IsDataPageBitSet)
            {
                return ISO15765IdentifierAddressMode.NotDefined;
            }
            else
            {
                // PF is bits 16 to 23. Data page is bit 24, reserved is bit 25 and priority is
                // bits 26 to 28.
                switch (identifier.ProtocolFormat)
                {
                    // Example: 0x18DA10F1 has priority 6, both flag bits clear and PF 0xDA, so it
                    // is normal physical with PS 0x10 and source 0xF1.
                    case 0xDA:
                        return ISO15765IdentifierAddressMode.NormalPhysical;

                    case 0xDB:
                        return ISO15765IdentifierAddressMode.NormalFunctional;

                    case 0xCE:
                        return ISO15765IdentifierAddressMode.MixedPhysical;

                    case 0xCD:
                        return ISO15765IdentifierAddressMode.MixedFunctional;

                    default:
                        return ISO15765IdentifierAddressMode.NotDefined;
                }
            }
        }
        #endregion
        #region Public Propertie

        /// <summary>
        /// Gets or sets the raw CAN ID
        /// </summary>
        public int Identifier { get; set; }


        /// <summary>
        /// Gets the address mode class for this identifier.
        /// </summary>
        public ISO15765IdentifierAddressMode AddressMode => GetISO15765IdentifierAddressMode(this);


        /// <summary>
        /// Gets the 3-bit Priority parameter that defines the importance of a message. The
        /// smaller values the higher priority.
        /// </summary>
        public int Priority => (Identifier & 0x1C000000) >> 26;


        /// <summary>
        /// Gets the reserved bit flag.
        /// </summary>
        public bool IsReservedBitSet => (Identifier & 0x2000000) != 0;


        /// <summary>
        /// The data page bit flag.
        /// </summary>
        public bool IsDataPageBitSet => (Identifier & 0x1000000) != 0;

        /// <summary>
        /// Gets the PF (protocol format) value. When the PF is between 0 and 239
        /// then the field is interpreted as destination-specific, othewise for
        /// PF values between 240 and 255, the field is periodic.
        /// </summary>
        public int ProtocolFormat => (Identifier & 0xFF0000) >> 16;


        /// <summary>
        /// Gets the PS (protocol specific) value. The semantics of this field depend
        /// on the value of PF. 
        /// </summary>
        public int ProtocolSpecific => (Identifier & 0x00FF00) >> 8;


        /// <summary>
        /// Gets the source address.
        /// </summary>
        public int SourceAddress => (Identifier & 0x0000FF);


        /// <summary>
        /// Gets the destination address. The destination address field is valid for PDU1
        /// messages only (For PDU2 messages, the PS (protocol specific) value is a group
        /// extension.
        /// </summary>
        public int DestinationAddress => ProtocolSpecific;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates an ISO15765Identifier instance from a raw CAN ID.
        /// </summary>
        /// <param name="identifier"></param>
        public ISO15765Identifier(int identifier)
        {
            // Identifier stays settable and no derived property is cached, so each one reads the
            // current value.
            Identifier = identifier;
        }
        #endregion
    }
}
