using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Obtanix.ObjectFile;
using Obtanix.Sid.Descriptors;

namespace ObtanixObjectFile.Tests
{
    // Writes each report as one line, so a test compares what the parser saw in order.
    class RecordingListener : IObjectFileParserListener
    {
        public readonly List<string> Calls = new List<string>();

        public void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues)
        {
            Calls.Add($"array {name} @{address:X} {type.DataTypeEncoding}{type.BitCount} [{string.Join(",", dimensionSizes)}] = {string.Join(",", initialValues)}");
        }

        public void OnDataItem(string name, uint address, IDataType type, string initialValue)
        {
            Calls.Add($"item {name} @{address:X} {type.DataTypeEncoding}{type.BitCount} = {initialValue}");
        }

        public void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue)
        {
            Calls.Add($"enum {name} : {enumName} @{address:X} = {initialValue}");
        }

        public void OnEnumerationDefinition(string name, ListDictionary enumerations)
        {
            Calls.Add($"enumdef {name} {{{string.Join(",", enumerations.Keys.Cast<string>().Select(k => k + "=" + enumerations[k]))}}}");
        }

        public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size)
        {
            Calls.Add($"string {name} @{address:X} size {size} = {string.Join(",", characterInitialValues)}");
        }

        public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address)
        {
            Calls.Add($"events @{address:X}");
        }
    }

    // A byte image of a file, written field by field in one byte order.
    class Image
    {
        private readonly List<byte> _bytes = new List<byte>();
        private readonly bool _bigEndian;

        public Image(bool bigEndian) { _bigEndian = bigEndian; }

        public int Length => _bytes.Count;
        public byte[] ToArray() => _bytes.ToArray();

        public Image U8(params int[] values) { foreach (var v in values) _bytes.Add((byte)v); return this; }
        public Image U16(int value) => Int(value, 2);
        public Image U32(long value) => Int(value, 4);
        public Image Str(string text) { foreach (var c in text) _bytes.Add((byte)c); _bytes.Add(0); return this; }
        public Image Name8(string text) { for (int i = 0; i < 8; i++) _bytes.Add(i < text.Length ? (byte)text[i] : (byte)0); return this; }
        public Image Pad(int size) { while (_bytes.Count < size) _bytes.Add(0); return this; }
        public Image Add(Image other) { _bytes.AddRange(other._bytes); return this; }

        private Image Int(long value, int size)
        {
            for (int i = 0; i < size; i++)
                _bytes.Add((byte)(value >> (8 * (_bigEndian ? size - 1 - i : i))));
            return this;
        }
    }
}
