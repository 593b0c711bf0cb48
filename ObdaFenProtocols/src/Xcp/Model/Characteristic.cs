// A CHARACTERISTIC (calibration value, curve or map) of the A2L object model.
using System;
using ObdaFen.Core.XCP;
using ObdaFen.Protocols.Xcp.Interfaces;

namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public class Characteristic : IXCPVariable
    {
        private const string PATH_DELIMETER = "|";

        private XCPCharacteristicValueConverter mValueConverter;

        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CHARACTERISTIC_TYPE CharacteristicType { get; private set; }
        public int Address { get; private set; }
        public int? ECUAddress { get { return Address; } }
        public string Deposit { get; set; }
        public float MaxDifference { get; private set; }
        public string Conversion { get; private set; }
        public float LowerLimit { get; private set; }
        public float UpperLimit { get; private set; }
        public RecordLayout? RecordLayout { get; private set; }
        public FunctionValues FunctionValues { get { return RecordLayout.HasValue ? RecordLayout.Value.FunctionValues : null; } }

        public string DisplayIdentifier { get; set; }
        public string Format { get; set; }
        public BYTE_ORDER? ByteOrder { get; set; }
        public int? BitMask { get; set; }
        public FunctionList? FunctionList { get; set; }
        public int? Number { get; set; }
        public ExtendedLimits? ExtendedLimits { get; set; }
        public bool IsReadOnly { get; set; }
        public bool UsesGuardRails { get; set; }
        public MaxRefresh? MaxRefresh { get; set; }
        public DependentCharacteristic? DependentCharacteristic { get; set; }
        public VirtualCharacteristic? VirtualCharacteristic { get; set; }
        public string ComparisonQuantity { get; set; }
        public string ReferenceMemorySegment { get; set; }
        public int? ECUAddressExtension { get; set; }
        public CALIBRATION_ACCESS? CalibrationAccess { get; set; }
        public AxisDescription? XAxisDescription { get; set; }
        public AxisDescription? YAxisDescription { get; set; }
        public Annotation? Annotation { get; set; }
        public string Path { get; set; }

        public MatrixDim MatrixDim { get { return mValueConverter.Dimensions; } set { mValueConverter.Dimensions = value; } }
        public IXCPValueConverter Converter { get { return mValueConverter; } }
        public bool IsLittleEndian { get { return ByteOrder == BYTE_ORDER.MSB_LAST || ByteOrder == BYTE_ORDER.LITTLE_ENDIAN; } }
        public bool IsReadAccessible { get { return ECUAddress.HasValue && mValueConverter.CanConvertFromMemory; } }
        public bool IsWriteAccessible { get { return ECUAddress.HasValue && mValueConverter.CanConvertToMemory && !IsReadOnly; } }
        BYTE_ORDER IXCPVariable.ByteOrder { get { return ByteOrder.GetValueOrDefault(BYTE_ORDER.MSB_FIRST); } }

        public Characteristic(string name, string longIdentifier, CHARACTERISTIC_TYPE characteristicType, int address, string deposit,
            float maxDifference, string conversion, float lowerLimit, float upperLimit)
        {
            Name = name; LongIdentifier = longIdentifier; CharacteristicType = characteristicType; Address = address;
            Deposit = deposit; MaxDifference = maxDifference; Conversion = conversion; LowerLimit = lowerLimit; UpperLimit = upperLimit;
            mValueConverter = new XCPCharacteristicValueConverter(MatrixDim.Scalar);
        }

        public bool GetPath(out string[] path)
        {
            if (!string.IsNullOrWhiteSpace(Path))
            {
                path = Path.Split(new string[] { PATH_DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }
            path = null;
            return false;
        }

        public void ResolveComputeMethod(Coefficients coefficients, RecordLayout recordLayout)
        {
            RecordLayout = recordLayout;
            mValueConverter = new XCPCharacteristicValueConverter(recordLayout.FunctionValues, coefficients, AxisDimensions());
        }

        public void ResolveComputeMethod(CompuVerbalTab table, RecordLayout recordLayout)
        {
            RecordLayout = recordLayout;
            mValueConverter = new XCPCharacteristicValueConverter(recordLayout.FunctionValues, table, AxisDimensions());
        }

        // A CURVE or MAP holds one value per point of its axes (MaxAxisPoints of each AXIS_DESCR).
        private MatrixDim AxisDimensions()
        {
            return XAxisDescription.HasValue
                ? new MatrixDim(XAxisDescription.Value.MaxAxisPoints, YAxisDescription.HasValue ? YAxisDescription.Value.MaxAxisPoints : 1, 1)
                : mValueConverter.Dimensions;
        }

        public void RemapAddress(int address)
        {
            Address = address;
        }
    }
}
