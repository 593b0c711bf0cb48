using ObdaFen.Protocols.Dbc;

namespace ObdaFen.Protocols.J1939
{
    /// <summary>
    /// J1939 extension methods class.
    /// </summary>
    public static class J1939Extensions
    {
        /// <summary>
        /// Gets the maximum value of a particular <see cref="J1939PduFormat"/>.
        /// </summary>
        /// <param name="format">The <see cref="J1939PduFormat"/>.</param>
        /// <returns>Returns the maximum value of a particular <see cref="J1939PduFormat"/>.</returns>
        public static int PduFormatMaxValue(this J1939PduFormat format)
        {
            // PduTwo covers 0x00 to 0xEF and every other format covers 0xF0 to 0xFF, so the two
            // ranges meet without overlapping.
            switch (format)
            {
                case J1939PduFormat.PDU1:
                    return 0xEF;
                default:
                    return 0xFF;
            }
        }

        /// <summary>
        /// Gets the minimum value of a particular <see cref="J1939PduFormat"/>.
        /// </summary>
        /// <param name="format">The <see cref="J1939PduFormat"/>.</param>
        /// <returns>Returns the minimum value of a particular <see cref="J1939PduFormat"/>.</returns>
        public static int PduFormatMinValue(this J1939PduFormat format)
        {
            switch (format)
            {
                case J1939PduFormat.PDU1:
                    return 0x00;
                default:
                    return 0xF0;
            }
        }

        /// <summary>
        /// Converts a DBC message to a J1939 message.
        /// </summary>
        /// <param name="message">The <see cref="DbcMessage"/>.</param>
        /// <param name="identifier">The <see cref="int"/> identifier.</param>
        /// <returns>Returns the J1939 message.</returns>
        public static J1939Message ToJ1939Message(this DbcMessage message, int identifier)
        {
            var j1939Message = new J1939Message(message.Name, new J1939Identifier(identifier));

            foreach (var signal in message.Signals)
            {
                // SPN is -1 when the attribute is missing or has no integer value.
                var spn = signal.ContainsAttribute("SPN") ? signal.GetAttribute("SPN").ValueAsInt.GetValueOrDefault(-1) : -1;
                // Start bit becomes a 1-based byte and a 1-based bit within it: start bit 13 gives
                // byte 2, bit 6. Units are null when the signal has no such attribute.
                j1939Message.AppendSignal(new J1939Signal(j1939Message, signal.Name, spn, signal.StartBit/8 + 1, signal.StartBit % 8 + 1, signal.BitLength, signal.Minimum, signal.Maximum, signal.Gain, signal.Offset, signal.Comment, signal.GetAttributeOfTypeOrDefault<string>("Units", null)));
            }

            return j1939Message;         
        }
    }
}
