using System;
using System.Collections.Generic;
using System.Linq;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// One MODULE of a description file: its measurements, characteristics, axis points, compute
    /// methods and tables, functions, record layouts and XCP transport settings.
    /// </summary>
    [Serializable]
    public class ASAPDevice : IDisposable
    {
        private const string NO_COMPU_METHOD = "NO_COMPU_METHOD";

        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public ModCom? ModCommon { get; set; }
        public ModPar ModParameters { get; set; }
        public XCPCommon XCPCommon { get; set; }
        private readonly List<XCPOnCAN> mXCPOnCANInstances = new List<XCPOnCAN>();
        private int mXCPOnCANSelected;

        /// <summary>The selected XCP_ON_CAN instance; the first one until XcpOnCANSelect picks another.</summary>
        public XCPOnCAN XCPOnCAN { get { return mXCPOnCANInstances.Count > 0 ? mXCPOnCANInstances[mXCPOnCANSelected] : null; } }
        public int XCPOnCANInstanceCount { get { return mXCPOnCANInstances.Count; } }
        public XCPOnTcpIp XCPOnTcpIp { get; private set; }
        public bool SupportsXCPOnCAN { get { return XCPOnCAN != null; } }
        public bool SupportsXCPOnTcpIp { get { return XCPOnTcpIp != null; } }

        public Dictionary<string, Measurement> Measurements { get; private set; }
        public Dictionary<string, Characteristic> Characteristics { get; private set; }
        public Dictionary<string, AxisPoints> AxisPoints { get; private set; }
        public Dictionary<string, CompuMethod> ComputeMethods { get; private set; }
        public Dictionary<string, CompuTab> ComputeTables { get; private set; }
        public Dictionary<string, CompuVerbalTab> ComputeVerbalTables { get; private set; }
        public Dictionary<string, Function> Functions { get; private set; }
        public Dictionary<string, RecordLayout> RecordLayouts { get; private set; }

        public bool HasMeasurements { get { return Measurements.Count > 0; } }
        public int MeasurementCount { get { return Measurements.Count; } }
        public bool HasCharacteristics { get { return Characteristics.Count > 0; } }
        public int CharacteristicCount { get { return Characteristics.Count; } }
        public bool HasAxisPoints { get { return AxisPoints.Count > 0; } }
        public int AxisPointsCount { get { return AxisPoints.Count; } }
        public bool HasComputeMethods { get { return ComputeMethods.Count > 0; } }
        public int ComputeMethodsCount { get { return ComputeMethods.Count; } }
        public bool HasComputeTables { get { return ComputeTables.Count > 0; } }
        public int ComputeTablesCount { get { return ComputeTables.Count; } }
        public bool HasComputeVerbalTables { get { return ComputeVerbalTables.Count > 0; } }
        public int ComputeVerbalTablesCount { get { return ComputeVerbalTables.Count; } }
        public bool HasFunctions { get { return Functions.Count > 0; } }
        public int FunctionsCount { get { return Functions.Count; } }
        public bool HasRecordLayouts { get { return RecordLayouts.Count > 0; } }
        public int RecordLayoutsCount { get { return RecordLayouts.Count; } }

        public ASAPDevice(string name, string longIdentifier)
        {
            Name = name;
            LongIdentifier = longIdentifier;
            Measurements = new Dictionary<string, Measurement>();
            Characteristics = new Dictionary<string, Characteristic>();
            AxisPoints = new Dictionary<string, AxisPoints>();
            ComputeMethods = new Dictionary<string, CompuMethod>();
            ComputeTables = new Dictionary<string, CompuTab>();
            ComputeVerbalTables = new Dictionary<string, CompuVerbalTab>();
            Functions = new Dictionary<string, Function>();
            RecordLayouts = new Dictionary<string, RecordLayout>();
        }

        // A name already present keeps its first entry.
        public void AddMeasurement(Measurement measurement) { if (!Measurements.ContainsKey(measurement.Name)) Measurements.Add(measurement.Name, measurement); }
        public void AddCharacteristic(Characteristic characteristic) { if (!Characteristics.ContainsKey(characteristic.Name)) Characteristics.Add(characteristic.Name, characteristic); }
        public void AddAxisPoint(AxisPoints points) { if (!AxisPoints.ContainsKey(points.Name)) AxisPoints.Add(points.Name, points); }
        public void AddComputeMethod(CompuMethod method) { if (!ComputeMethods.ContainsKey(method.Name)) ComputeMethods.Add(method.Name, method); }
        public void AddComputeTable(CompuTab table) { if (!ComputeTables.ContainsKey(table.Name)) ComputeTables.Add(table.Name, table); }
        public void AddComputeVerbalTable(CompuVerbalTab table) { if (!ComputeVerbalTables.ContainsKey(table.Name)) ComputeVerbalTables.Add(table.Name, table); }
        public void AddFunction(Function function) { if (!Functions.ContainsKey(function.Name)) Functions.Add(function.Name, function); }
        public void AddRecordLayout(RecordLayout layout) { if (!RecordLayouts.ContainsKey(layout.Name)) RecordLayouts.Add(layout.Name, layout); }
        public void AddXCPOnCAN(XCPOnCAN instance) { mXCPOnCANInstances.Add(instance); }
        public void XcpOnCANSelect(int index) { mXCPOnCANSelected = index; }
        public void AddXCPOnTcpIp(XCPOnTcpIp instance) { XCPOnTcpIp = instance; }

        public bool TryGetXCPVariable(string name, out IXCPVariable variable)
        {
            Measurement m;
            Characteristic c;
            AxisPoints a;
            if (Measurements.TryGetValue(name, out m)) { variable = m; return true; }
            if (Characteristics.TryGetValue(name, out c)) { variable = c; return true; }
            if (AxisPoints.TryGetValue(name, out a)) { variable = a; return true; }
            variable = null;
            return false;
        }

        /// <summary>
        /// Gives every measurement, characteristic and axis point the conversion of the compute
        /// method it names, characteristics and axis points their record layout and online
        /// address. Stops at the first failure and returns its message in error.
        /// </summary>
        public bool ResolveComputeMethods(out string error)
        {
            try
            {
                error = null;
                foreach (var measurement in Measurements.Values)
                    measurement.Format = Resolve(measurement, measurement.Format, "measurement");

                foreach (var characteristic in Characteristics.Values)
                {
                    RecordLayout rl;
                    if (string.IsNullOrEmpty(characteristic.Deposit) || !RecordLayouts.TryGetValue(characteristic.Deposit, out rl))
                        throw new Exception(string.Format("Could not find record layout (deposit) '{0}' referenced by characteristic '{1}'!", characteristic.Deposit, characteristic.Name));
                    characteristic.ResolveRecordLayout(rl);
                    characteristic.Format = Resolve(characteristic, characteristic.Format, "characteristic");
                    int remapped;
                    if (TryRemap(characteristic.Address, out remapped))
                        characteristic.RemapAddress(remapped);
                }

                foreach (var points in AxisPoints.Values)
                {
                    RecordLayout rl;
                    if (string.IsNullOrWhiteSpace(points.RecordLayoutReference) || !RecordLayouts.TryGetValue(points.RecordLayoutReference, out rl))
                        throw new Exception(string.Format("Could not find record layout '{0}' referenced by axis points '{1}'!", points.RecordLayoutReference, points.Name));
                    points.ResolveRecordLayout(rl);
                    points.Format = Resolve(points, points.Format, "axis points");
                    int remapped;
                    if (TryRemap(points.Address, out remapped))
                        points.RemapAddress(remapped);
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        private string Resolve(IXCPVariable variable, string format, string kind)
        {
            if (string.IsNullOrWhiteSpace(variable.Conversion))
                throw new Exception(string.Format("The {0} '{1}' is missing conversion reference!", kind, variable.Name));

            CompuMethod cm;
            if (!ComputeMethods.TryGetValue(variable.Conversion, out cm))
            {
                if (variable.Conversion.Equals(NO_COMPU_METHOD))
                    return format;
                throw new Exception(string.Format("Could not find compute method '{0}' referenced by {1} '{2}'!", variable.Conversion, kind, variable.Name));
            }

            switch (cm.ConversionType)
            {
                case CONVERSION_TYPE.RAT_FUNC:
                    if (!cm.Coefficients.HasValue)
                        throw new Exception(string.Format("Compute method '{0}' referenced by {1} '{2}' is missing coefficients!", cm.Name, kind, variable.Name));
                    variable.SetConversionHandler(cm.Coefficients.Value, ConvertFromCoefficients, ConvertBackFromCoefficients);
                    break;
                case CONVERSION_TYPE.TAB_VERB:
                    CompuVerbalTab cvt;
                    if (string.IsNullOrWhiteSpace(cm.CompuTabReference) || !ComputeVerbalTables.TryGetValue(cm.CompuTabReference, out cvt))
                        throw new Exception(string.Format("Compute method '{0}' referenced by {1} '{2}' is missing referenced verbal table '{3}'!", cm.Name, kind, variable.Name, cm.CompuTabReference));
                    variable.SetConversionHandler(cvt, ConvertFromVerbalTable);
                    break;
                case CONVERSION_TYPE.TAB_INTP:
                case CONVERSION_TYPE.TAB_NOINTP:
                    CompuTab ct;
                    if (string.IsNullOrWhiteSpace(cm.CompuTabReference) || !ComputeTables.TryGetValue(cm.CompuTabReference, out ct))
                        throw new Exception(string.Format("Compute method '{0}' referenced by {1} '{2}' is missing referenced table '{3}'!", cm.Name, kind, variable.Name, cm.CompuTabReference));
                    variable.SetConversionHandler(ct, ConvertFromTable);
                    break;
                case CONVERSION_TYPE.FORM:
                    throw new NotSupportedException(string.Format("Conversion type of FORM is not supported as referenced by compute method {0}.", cm.Name));
            }
            return cm.Format;
        }

        private bool TryRemap(int address, out int remapped)
        {
            remapped = address;
            if (ModParameters == null)
                return false;
            foreach (var segment in ModParameters.MemorySegments)
                if (segment.HasSegment && segment.Segment.RemapToOnlineAddress(address, out remapped))
                    return true;
            return false;
        }

        /// <summary>Inverse of the rational function for its linear shapes; other shapes give NaN.</summary>
        public static bool ConvertFromCoefficients(Coefficients coeff, double value, out double result)
        {
            if (coeff.IsLinearNumeratorOnly)
                result = (value - coeff.C) / coeff.B;
            else if (coeff.IsLinearGainOffsetOnly)
                result = (coeff.C - (coeff.F * value)) / ((coeff.E * value) - coeff.B);
            else
                result = double.NaN;
            return true;
        }

        public static bool ConvertBackFromCoefficients(Coefficients coeff, DATATYPE datatype, double value, out byte[] result, bool littleEndian = true)
        {
            double raw = ((coeff.A * value * value) + (coeff.B * value) + coeff.C) / ((coeff.D * value * value) + (coeff.E * value) + coeff.F);
            return XCPOnCANHelper.GetBytes(datatype, raw, littleEndian, out result);
        }

        /// <summary>The text paired with the value, else the table's default with key -1.</summary>
        public static bool ConvertFromVerbalTable(CompuVerbalTab table, int value, out KeyValuePair<int, string> result)
        {
            foreach (var pair in table.ValuePairs)
            {
                if (pair.Key == value)
                {
                    result = new KeyValuePair<int, string>(value, pair.Value);
                    return true;
                }
            }
            result = table.HasDefaultValue ? new KeyValuePair<int, string>(-1, table.DefaultValue) : new KeyValuePair<int, string>();
            return table.HasDefaultValue;
        }

        /// <summary>Looks the value up between neighbouring in-values; TAB_INTP interpolates linearly, TAB_NOINTP takes the lower pair.</summary>
        public static bool ConvertFromTable(CompuTab table, double value, out double result)
        {
            var x = table.InValues;
            var y = table.OutValues;
            int count = Math.Min(x.Count, y.Count);
            for (int i = 0; i < count - 1; i++)
            {
                if ((value >= x[i] && value <= x[i + 1]) || (value <= x[i] && value >= x[i + 1]))
                {
                    if (table.ConversionType == CONVERSION_TYPE.TAB_INTP && x[i + 1] != x[i])
                        result = y[i] + ((value - x[i]) * (y[i + 1] - y[i]) / (x[i + 1] - x[i]));
                    else
                        result = value == x[i + 1] ? y[i + 1] : y[i];
                    return true;
                }
            }
            if (count > 0 && value == x[count - 1])
            {
                result = y[count - 1];
                return true;
            }
            result = double.NaN;
            return false;
        }

        public void Dispose()
        {
            Measurements.Clear();
            Characteristics.Clear();
            AxisPoints.Clear();
            ComputeMethods.Clear();
            ComputeTables.Clear();
            ComputeVerbalTables.Clear();
            Functions.Clear();
            RecordLayouts.Clear();
        }
    }
}
