/*
 * Base for COFF symbol builders; Handle ORs the access type shifted by 24, the servlink type
 * shifted by 16, and the address.
 */
namespace Obtanix.ObjectFile.Coff
{
    abstract class Builder
    {

        public abstract void Build(SymbolTableEntry entry, IObjectFileParserListener listener);
        public virtual void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
        }

        protected internal static uint Handle(uint servlinkType, uint address, uint accessType)
        {
            return (accessType << 24 | servlinkType << 16 | address);
        }

    }
}
