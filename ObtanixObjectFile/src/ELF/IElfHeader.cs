/*
 * Gives the value at an address as a string for a data type.
 */
using Obtanix.ObjectFile.ELF.Dwarf;

namespace Obtanix.ObjectFile.ELF
{
    internal interface IElfHeader
    {
        string ValueAt(uint address, DataType dataType);
    }
}
