/*
 * Holds an address and its extension as an immutable value, and marks it accessible whenever the
 * address is nonzero.
 */
namespace ObdaFen.Common.Data
{
    public struct DataSourceAddress
    {
        public bool IsAccessible { get; private set; }

        public uint Address { get; private set; }

        public uint AddressExtension { get; private set; }

        public DataSourceAddress(uint address, uint addressExtension = 0) : this()
        {
            this.Address = address;
            this.AddressExtension = addressExtension;
            this.IsAccessible = this.Address > 0 && this.AddressExtension >= 0;
        }
    }
}
