using System;

namespace Obtanix.Can.Kvaser
{
    /// <summary>Pretty-printing and decoding Kvaser message flags.</summary>
    public class MessageFlags : IEquatable<MessageFlags>
    {
        /// <summary>Creates a new <see cref="MessageFlags"/>.</summary>
        /// <param name="flags">The numeric Kvaser flags, as passed to 
        /// <see cref="canlibCLSNET.Canlib.canRead"/>.</param>
        public MessageFlags(int flags)
        {
            _flags = flags;
        }

        /// <summary>True if any bad flags were set.</summary>
        public bool HasErrors
        {
            get { return IsFlagSet(ErrorFlagsMask); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as MessageFlags;
            return other != null && Equals(other);
        }

        public bool Equals(MessageFlags other)
        {
            return _flags == other._flags;
        }

        public override int GetHashCode()
        {
            return _flags;
        }

        public override string ToString()
        {
            var flagNames = new System.Collections.Generic.List<string>();
            // Bit values as used by this class; 0x0200 and 0x0400 both report as overrun.
            if (IsFlagSet(0x0020)) flagNames.Add("Error Frame");
            if (IsFlagSet(0x0010)) flagNames.Add("Bus wiring fault");
            if (IsFlagSet(0x0200 | 0x0400)) flagNames.Add("HW/SW buffer overrun");
            if (IsFlagSet(0x0800)) flagNames.Add("Stuff error");
            if (IsFlagSet(0x1000)) flagNames.Add("Form error");
            if (IsFlagSet(0x2000)) flagNames.Add("Crc error");
            if (IsFlagSet(0x4000)) flagNames.Add("Sent dom, read rec");
            if (IsFlagSet(0x8000)) flagNames.Add("Sent rec, read dom");

            return string.Format("flags = 0x{0:x} [{1}]", _flags, string.Join(" | ", flagNames));
        }

        private bool IsFlagSet(uint mask)
        {
            return (_flags & mask) != 0;
        }

        //
        // Essential flags
        //

        // These bits contain error flags and can be translated to Wnnnn by the function canTranslateError. 
        // See the error codes in canlib.h of the form canERR_xxx and the convenience subset canERR_xx. 
        const int ErrorFlagsMask = 0xff30;

        /// <summary>True if this message is using an extended (29 bit) format; false if
        /// it is a standard (11 bit) format.</summary>
        /// <remarks>depends on the type of chip (or equivalent)</remarks>
        public bool IsExtendedFormat
        {
            get { return IsFlagSet(0x0004); }
        }

        private int _flags;
    }
}
