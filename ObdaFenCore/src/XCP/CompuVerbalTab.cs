using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    /// <summary>COMPU_VTAB of the description file: raw values paired with texts.</summary>
    [Serializable]
    public class CompuVerbalTab
    {
        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CONVERSION_TYPE ConversionType { get; private set; }
        public int NumberOfValuePairs { get; private set; }
        public List<KeyValuePair<float, string>> ValuePairs { get; private set; }
        public string DefaultValue { get; set; }
        public bool HasDefaultValue { get { return DefaultValue != null; } }

        public CompuVerbalTab(string name, string longIdentifier, CONVERSION_TYPE conversionType, int numberOfValuePairs, List<KeyValuePair<float, string>> valuePairs)
        {
            Name = name;
            LongIdentifier = longIdentifier;
            ConversionType = conversionType;
            NumberOfValuePairs = numberOfValuePairs;
            ValuePairs = valuePairs;
        }
    }
}
