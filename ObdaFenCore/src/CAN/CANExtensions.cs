using System;
using System.Globalization;
using System.Linq;

namespace ObdaFen.Core.CAN
{
    /// <summary>
    /// Text helpers for CAN frames: payload bytes as hex text and identifier parsing.
    /// </summary>
    public static class CANExtensions
    {
        public const uint MAX_STANDARD_IDENTIFIER = 0x7FF;
        public const uint MAX_EXTENDED_IDENTIFIER = 0x1FFFFFFF;

        /// <summary>The first dlc bytes of the payload as two-digit hex, e.g. "0A FF 01"; without spaces when spaced is false.</summary>
        public static string GetPayloadString(byte[] payload, int dlc, bool spaced)
        {
            if (payload == null)
                return string.Empty;
            return string.Join(spaced ? " " : string.Empty, payload.Take(Math.Max(0, Math.Min(dlc, payload.Length))).Select(b => b.ToString("X2")));
        }

        /// <summary>Parses an 11-bit identifier written in hex ("0x7DF") or decimal; throws FormatException otherwise.</summary>
        public static uint ParseStandardIdentifier(string text)
        {
            return ParseIdentifier(text, MAX_STANDARD_IDENTIFIER);
        }

        /// <summary>Parses a 29-bit identifier written in hex ("0x18FEF100") or decimal; throws FormatException otherwise.</summary>
        public static uint ParseExtendedIdentifier(string text)
        {
            return ParseIdentifier(text, MAX_EXTENDED_IDENTIFIER);
        }

        private static uint ParseIdentifier(string text, uint max)
        {
            uint value;
            string trimmed = (text ?? string.Empty).Trim();
            bool parsed = trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.TryParse(trimmed.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
                : uint.TryParse(trimmed, NumberStyles.None, CultureInfo.InvariantCulture, out value);
            if (!parsed)
                throw new FormatException(string.Format("'{0}' is not a CAN identifier.", text));
            if (value > max)
                throw new FormatException(string.Format("CAN identifier 0x{0:X} exceeds 0x{1:X}.", value, max));
            return value;
        }
    }
}
