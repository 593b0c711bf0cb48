using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    /// <summary>COMPU_TAB of the description file: pairs of raw (in) and physical (out) values.</summary>
    [Serializable]
    public class CompuTab
    {
        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CONVERSION_TYPE ConversionType { get; private set; }
        public int NumberOfValuePairs { get; private set; }
        public List<float> InValues { get; private set; }
        public List<float> OutValues { get; private set; }
        public string DefaultValue { get; set; }
        public bool HasDefaultValue { get { return !string.IsNullOrEmpty(DefaultValue); } }

        public CompuTab(string name, string longIdentifier, CONVERSION_TYPE conversionType, int numberOfValuePairs, List<float> inValues, List<float> outValues)
        {
            Name = name;
            LongIdentifier = longIdentifier;
            ConversionType = conversionType;
            NumberOfValuePairs = numberOfValuePairs;
            InValues = inValues;
            OutValues = outValues;
        }
    }
}
