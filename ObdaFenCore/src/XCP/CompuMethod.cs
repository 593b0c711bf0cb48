using System;

namespace ObdaFen.Core.XCP
{
    /// <summary>COMPU_METHOD of the description file: how raw values of a variable convert to physical ones.</summary>
    [Serializable]
    public class CompuMethod
    {
        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CONVERSION_TYPE ConversionType { get; private set; }
        public string Format { get; private set; }
        public string Unit { get; private set; }
        public Formula Formula { get; set; }
        public Coefficients? Coefficients { get; set; }
        public string CompuTabReference { get; set; }
        public string UnitReference { get; set; }

        public CompuMethod(string name, string longIdentifier, CONVERSION_TYPE conversionType, string format, string unit)
        {
            Name = name;
            LongIdentifier = longIdentifier;
            ConversionType = conversionType;
            Format = format;
            Unit = unit;
        }
    }
}
