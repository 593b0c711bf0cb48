// The record layout (RECORD_LAYOUT) of the A2L object model that the parser fills and the value converters read.
using System;
using System.Runtime.Serialization;
using ObdaFen.Protocols.Xcp.Interfaces;

namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public sealed class FunctionValues
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public INDEX_MODE IndexMode { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public FunctionValues(int position, DATATYPE datatype, INDEX_MODE indexmode, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; IndexMode = indexmode; AddressType = addresstype;
        }
    }

    [Serializable]
    public struct AxisPointsX : IAxisPointsXYZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisPointsX(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; IndexOrder = indexorder; AddressType = addresstype;
        }

        public AxisPointsX(SerializationInfo info, StreamingContext context)
            : this(info.GetInt32("Position"), (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE)),
                   (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER)), (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE)))
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Position", Position);
            info.AddValue("Datatype", Datatype);
            info.AddValue("IndexOrder", IndexOrder);
            info.AddValue("AddressType", AddressType);
        }
    }

    [Serializable]
    public struct AxisRescalePointsX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public int MaxNumberOfRescalePairs { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisRescalePointsX(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; MaxNumberOfRescalePairs = maxnumberofrescalepairs; IndexOrder = indexorder; AddressType = addresstype;
        }
    }

    [Serializable]
    public struct FixNumberAxisPointsX
    {
        public int NumberOfAxisPoints { get; private set; }

        public FixNumberAxisPointsX(int numberofaxispoints) { NumberOfAxisPoints = numberofaxispoints; }
    }

    [Serializable]
    public struct AxisPointsY : IAxisPointsXYZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisPointsY(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; IndexOrder = indexorder; AddressType = addresstype;
        }

        public AxisPointsY(SerializationInfo info, StreamingContext context)
            : this(info.GetInt32("Position"), (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE)),
                   (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER)), (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE)))
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Position", Position);
            info.AddValue("Datatype", Datatype);
            info.AddValue("IndexOrder", IndexOrder);
            info.AddValue("AddressType", AddressType);
        }
    }

    [Serializable]
    public struct AxisRescalePointsY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public int MaxNumberOfRescalePairs { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisRescalePointsY(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; MaxNumberOfRescalePairs = maxnumberofrescalepairs; IndexOrder = indexorder; AddressType = addresstype;
        }
    }

    [Serializable]
    public struct FixNumberAxisPointsY
    {
        public int NumberOfAxisPoints { get; private set; }

        public FixNumberAxisPointsY(int numberofaxispoints) { NumberOfAxisPoints = numberofaxispoints; }
    }

    [Serializable]
    public struct AxisPointsZ : IAxisPointsXYZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisPointsZ(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; IndexOrder = indexorder; AddressType = addresstype;
        }

        public AxisPointsZ(SerializationInfo info, StreamingContext context)
            : this(info.GetInt32("Position"), (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE)),
                   (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER)), (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE)))
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Position", Position);
            info.AddValue("Datatype", Datatype);
            info.AddValue("IndexOrder", IndexOrder);
            info.AddValue("AddressType", AddressType);
        }
    }

    [Serializable]
    public struct AxisRescalePointsZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }
        public int MaxNumberOfRescalePairs { get; private set; }
        public INDEX_ORDER IndexOrder { get; private set; }
        public ADDRESS_TYPE AddressType { get; private set; }

        public AxisRescalePointsZ(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
        {
            Position = position; Datatype = datatype; MaxNumberOfRescalePairs = maxnumberofrescalepairs; IndexOrder = indexorder; AddressType = addresstype;
        }
    }

    [Serializable]
    public struct FixNumberAxisPointsZ
    {
        public int NumberOfAxisPoints { get; private set; }

        public FixNumberAxisPointsZ(int numberofaxispoints) { NumberOfAxisPoints = numberofaxispoints; }
    }

    [Serializable]
    public struct Identification
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public Identification(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberAxisPointsX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberAxisPointsX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberAxisPointsY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberAxisPointsY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberAxisPointsZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberAxisPointsZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberRescaleX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberRescaleX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberRescaleY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberRescaleY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct NumberRescaleZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public NumberRescaleZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct SourceAddressX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public SourceAddressX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct SourceAddressY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public SourceAddressY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct SourceAddressZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public SourceAddressZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct ShiftOperationX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public ShiftOperationX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct ShiftOperationY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public ShiftOperationY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct ShiftOperationZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public ShiftOperationZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct OffsetOperationX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public OffsetOperationX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct OffsetOperationY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public OffsetOperationY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct OffsetOperationZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public OffsetOperationZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct DistanceOperationX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public DistanceOperationX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct DistanceOperationY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public DistanceOperationY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct DistanceOperationZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public DistanceOperationZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct RIPAddressW
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public RIPAddressW(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct RIPAddressX
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public RIPAddressX(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct RIPAddressY
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public RIPAddressY(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct RIPAddressZ
    {
        public int Position { get; private set; }
        public DATATYPE Datatype { get; private set; }

        public RIPAddressZ(int position, DATATYPE datatype) { Position = position; Datatype = datatype; }
    }

    [Serializable]
    public struct Reserved
    {
        public int Position { get; private set; }
        public DATASIZE DataSize { get; private set; }

        public Reserved(int position, DATASIZE datasize) { Position = position; DataSize = datasize; }
    }

    [Serializable]
    public struct RecordLayout
    {
        public string Name { get; private set; }
        public FunctionValues FunctionValues { get; set; }
        public Identification? Identification { get; set; }
        public AxisPointsX? AxisPointsX { get; set; }
        public AxisPointsY? AxisPointsY { get; set; }
        public AxisPointsZ? AxisPointsZ { get; set; }
        public AxisRescalePointsX? AxisRescalePointsX { get; set; }
        public AxisRescalePointsY? AxisRescalePointsY { get; set; }
        public AxisRescalePointsZ? AxisRescalePointsZ { get; set; }
        public NumberAxisPointsX? NumberAxisPointsX { get; set; }
        public NumberAxisPointsY? NumberAxisPointsY { get; set; }
        public NumberAxisPointsZ? NumberAxisPointsZ { get; set; }
        public NumberRescaleX? NumberRescaleX { get; set; }
        public NumberRescaleY? NumberRescaleY { get; set; }
        public NumberRescaleZ? NumberRescaleZ { get; set; }
        public FixNumberAxisPointsX? FixNumberAxisPointsX { get; set; }
        public FixNumberAxisPointsY? FixNumberAxisPointsY { get; set; }
        public FixNumberAxisPointsZ? FixNumberAxisPointsZ { get; set; }
        public SourceAddressX? SourceAddressX { get; set; }
        public SourceAddressY? SourceAddressY { get; set; }
        public SourceAddressZ? SourceAddressZ { get; set; }
        public RIPAddressX? RIPAddressX { get; set; }
        public RIPAddressY? RIPAddressY { get; set; }
        public RIPAddressZ? RIPAddressZ { get; set; }
        public RIPAddressW? RIPAddressW { get; set; }
        public ShiftOperationX? ShiftOperationX { get; set; }
        public ShiftOperationY? ShiftOperationY { get; set; }
        public ShiftOperationZ? ShiftOperationZ { get; set; }
        public OffsetOperationX? OffsetOperationX { get; set; }
        public OffsetOperationY? OffsetOperationY { get; set; }
        public OffsetOperationZ? OffsetOperationZ { get; set; }
        public DistanceOperationX? DistanceOperationX { get; set; }
        public DistanceOperationY? DistanceOperationY { get; set; }
        public DistanceOperationZ? DistanceOperationZ { get; set; }
        public Reserved? Reserved { get; set; }
        public int AlignmentByte { get; set; }
        public int AlignmentWord { get; set; }
        public int AlignmentLong { get; set; }
        public int AlignmentFloat32IEEE { get; set; }
        public int AlignmentFloat64IEEE { get; set; }

        public RecordLayout(string name) : this() { Name = name; }
    }
}
