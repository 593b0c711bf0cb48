// An array type: its element type and one subrange child per dimension.
using System.Collections.Generic;
using System.Text;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class ArrayTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private readonly ITypeCompilationEntry _elementType;
        private readonly List<int> _dimensionSizes = new List<int>();

        public ArrayTypeCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider,
            List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
        {
            int typeOffset = -1;
            foreach (var attribute in attributes)
            {
                if (attribute.NameCode == AbbreviationAttribute.NameCodes.DW_AT_type)
                    typeOffset = attribute.GetType(inStream);
                else
                    attribute.ConsumeAttributeValue(inStream);
            }
            foreach (var child in compEntryProvider.CreateChildren(inStream, compilationOffset, stringHeader))
            {
                var subrange = child as SubrangeCompilationEntry;
                if (subrange != null)
                    _dimensionSizes.Add(subrange.Size);
            }
            if (typeOffset != -1)
                _elementType = (ITypeCompilationEntry)GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader);
        }

        /// <summary>
        /// An array of event status structures reports their definition. Otherwise every element is
        /// reported as name[i][j]..., and a one-dimension array is also offered as a potential string.
        /// </summary>
        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            if (_elementType == null || _dimensionSizes.Count == 0)
                return;

            EventStatusDescriptor eventStatus = _elementType.BuildEventStatusDescriptor();
            if (eventStatus != null)
            {
                listener.OnEventsStatusDefinition(eventStatus, address);
                return;
            }

            int count = ElementCount;
            if (_dimensionSizes.Count == 1 && count > 0)
            {
                var charAddresses = new uint[count];
                for (int i = 0; i < count; i++)
                    charAddresses[i] = address + (uint)(i * _elementType.SizeInBytes);
                _elementType.BuildString(name, charAddresses, listener, elfHeader);
            }
            for (int i = 0; i < count; i++)
                _elementType.BuildVariable(name + IndexText(i), address + (uint)(i * _elementType.SizeInBytes), listener, elfHeader);
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            return null;
        }

        public EventStatusDescriptor BuildEventStatusDescriptor()
        {
            return null;
        }

        public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
        }

        public int SizeInBytes
        {
            get { return _elementType == null ? 0 : _elementType.SizeInBytes * ElementCount; }
        }

        private int ElementCount
        {
            get
            {
                int count = 1;
                foreach (var size in _dimensionSizes)
                    count *= size;
                return count;
            }
        }

        /// <summary>
        /// Row-major indices of the flat element number, e.g. element 5 of [2][3] is "[1][2]".
        /// </summary>
        private string IndexText(int flatIndex)
        {
            var indices = new int[_dimensionSizes.Count];
            for (int d = indices.Length - 1; d >= 0; d--)
            {
                indices[d] = flatIndex % _dimensionSizes[d];
                flatIndex /= _dimensionSizes[d];
            }
            var text = new StringBuilder();
            foreach (var index in indices)
                text.Append('[').Append(index).Append(']');
            return text.ToString();
        }
    }
}
