// An 11-bit standard or 29-bit extended CAN identifier, equal by size and value.
using System;

namespace Obtanix.Can
{
    [Serializable]
    public sealed class CanIdentifier : IEquatable<CanIdentifier>
    {
        public enum SizeEnum
        {
            Standard,
            Extended
        }

        public CanIdentifier(SizeEnum size, uint value)
        {
            Size = size;
            Value = value;
        }

        public CanIdentifier(bool isExtended, uint value)
            : this(isExtended ? SizeEnum.Extended : SizeEnum.Standard, value)
        {
        }

        public SizeEnum Size { get; private set; }

        public uint Value { get; private set; }

        public bool Equals(CanIdentifier other)
        {
            return other != null && Size == other.Size && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CanIdentifier);
        }

        public override int GetHashCode()
        {
            return (int)Value ^ ((int)Size << 30);
        }

        public override string ToString()
        {
            return Size == SizeEnum.Extended ? string.Format("0x{0:X8}", Value) : string.Format("0x{0:X3}", Value);
        }
    }
}
