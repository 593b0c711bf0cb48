/*
 * Reads the old Format class's stored format string and turns it into a NumberFormat. The first
 * letter, lowercased, picks the format kind, and any remaining characters give the number of
 * decimal places.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    [Serializable]
    class Version13FormatClassConverter : ISerializable
    {
        /// <summary>
        /// This default only applies to the parameterless constructor; deserialization overwrites
        /// it with the stored string.
        /// </summary>
        string _numberFormat = "g";

        public Version13FormatClassConverter()
        {
        }

        protected Version13FormatClassConverter(SerializationInfo info, StreamingContext context)
        {
            _numberFormat = info.GetString("_numberFormat");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        public NumberFormat NumberFormat
        {
            get { return new NumberFormat(GetNumberFormatType(_numberFormat), GetNumberDecimalPlaces(_numberFormat)); }
        }

        private NumberFormat.NumberFormats GetNumberFormatType(string numberFormat)
        {
            string formatChar = numberFormat.Substring(0, 1).ToLower();
            // Example: "F3" lowercases to "f", which is found at index 1, so the result is
            // NumberFormats value 1 with 3 decimal places. A letter not in the map gives Auto, and
            // a one-letter string like "e" gives 0 places.
            for (int i = 0; i < _numberFormatTypeMap.Length; i++)
            {
                if (formatChar.Equals(_numberFormatTypeMap[i]))
                {
                    return (NumberFormat.NumberFormats)i;
                }
            }

            return NumberFormat.NumberFormats.Auto;
        }

        private uint GetNumberDecimalPlaces(string numberFormat)
        {
            string decimalPlaces = numberFormat.Substring(1);
            if (decimalPlaces.Length > 0)
            {
                return uint.Parse(decimalPlaces);
            }

            return 0;
        }

        static string[] _numberFormatTypeMap = new string[3] { "g", "f", "e" };
    }
}
