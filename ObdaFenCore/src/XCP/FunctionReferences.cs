// The name lists of a FUNCTION block (DEF_CHARACTERISTIC, REF_CHARACTERISTIC, IN/OUT/LOC_MEASUREMENT, SUB_FUNCTION).
using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    [Serializable]
    public struct DefCharacteristic
    {
        public List<string> Identifiers { get; private set; }
        public DefCharacteristic(List<string> identifiers) : this() { Identifiers = identifiers; }
    }

    [Serializable]
    public struct RefCharacteristic
    {
        public List<string> Identifiers { get; private set; }
        public RefCharacteristic(List<string> identifiers) : this() { Identifiers = identifiers; }
    }

    [Serializable]
    public struct InMeasurement
    {
        public List<string> Identifiers { get; private set; }
        public InMeasurement(List<string> identifiers) : this() { Identifiers = identifiers; }
    }

    [Serializable]
    public struct OutMeasurement
    {
        public List<string> Identifiers { get; private set; }
        public OutMeasurement(List<string> identifiers) : this() { Identifiers = identifiers; }
    }

    [Serializable]
    public struct LocMeasurement
    {
        public List<string> Identifiers { get; private set; }
        public LocMeasurement(List<string> identifiers) : this() { Identifiers = identifiers; }
    }

    [Serializable]
    public struct SubFunction
    {
        public List<string> Identifiers { get; private set; }
        public SubFunction(List<string> identifiers) : this() { Identifiers = identifiers; }
    }
}
