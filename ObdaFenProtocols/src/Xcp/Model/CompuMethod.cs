// The computation methods (COMPU_METHOD, COEFFS, COMPU_TAB, COMPU_VTAB, FORMULA) of the A2L object model.
using System;
using System.Collections.Generic;

namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public struct CompuMethod
    {
        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CONVERSION_TYPE ConversionType { get; private set; }
        public string Format { get; private set; }
        public string Unit { get; private set; }
        public Formula? Formula { get; set; }
        public Coefficients Coefficients { get; set; }
        public string CompuTabReference { get; set; }
        public string UnitReference { get; set; }

        public CompuMethod(string name, string longIdentifier, CONVERSION_TYPE conversionType, string format, string unit) : this()
        {
            Name = name; LongIdentifier = longIdentifier; ConversionType = conversionType; Format = format; Unit = unit;
        }
    }

    [Serializable]
    public sealed class Coefficients
    {
        public float A { get; private set; }
        public float B { get; private set; }
        public float C { get; private set; }
        public float D { get; private set; }
        public float E { get; private set; }
        public float F { get; private set; }

        public Coefficients(float a, float b, float c, float d, float e, float f)
        {
            A = a; B = b; C = c; D = d; E = e; F = f;
        }

        public bool IsDenominatorEmpty { get { return D == 0 && E == 0 && (F == 0 || F == 1); } }
        public bool IsNumeratorEmpty { get { return A == 0 && B == 0 && C == 0; } }
        public bool IsNumeratorOnly { get { return !IsNumeratorEmpty && IsDenominatorEmpty; } }
        public bool IsBOnly { get { return A == 0 && B != 0 && C == 0 && IsDenominatorEmpty; } }
        public bool IsBPlusC { get { return A == 0 && B != 0 && C != 0 && IsDenominatorEmpty; } }
        public bool IsCOnly { get { return A == 0 && B == 0 && C != 0 && IsDenominatorEmpty; } }
        public bool IsEmptyConversion { get { return A == 0 && B == 1 && C == 0 && IsDenominatorEmpty; } }
        public bool IsLinearNumeratorOnly { get { return IsDenominatorEmpty && A == 0 && B != 0; } }
        public bool IsLinearGainOffsetOnly { get { return A == 0 && D == 0 && B != 0 && E != 0; } }
        public bool IsInversionGainOnly { get { return A == 0 && B == 1 && C == 0 && D == 0 && E == 0 && F != 0; } }
    }

    [Serializable]
    public struct CompuTab
    {
        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CONVERSION_TYPE ConversionType { get; private set; }
        public int NumberOfValuePairs { get; private set; }
        public List<float> InValues { get; private set; }
        public List<float> OutValues { get; private set; }
        public string DefaultValue { get; set; }
        public bool HasDefaultValue { get { return DefaultValue != null; } }

        public CompuTab(string name, string longIdentifier, CONVERSION_TYPE conversionType, int numberOfValuePairs, List<float> inValues, List<float> outValues) : this()
        {
            Name = name; LongIdentifier = longIdentifier; ConversionType = conversionType;
            NumberOfValuePairs = numberOfValuePairs; InValues = inValues; OutValues = outValues;
        }
    }

    [Serializable]
    public sealed class CompuVerbalTab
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
            Name = name; LongIdentifier = longIdentifier; ConversionType = conversionType;
            NumberOfValuePairs = numberOfValuePairs; ValuePairs = valuePairs;
        }
    }

    [Serializable]
    public struct Formula
    {
        public string Function { get; private set; }
        public string Inverse { get; set; }

        public Formula(string function) : this() { Function = function; }
    }
}
