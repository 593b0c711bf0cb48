// Data recorders of the LECM Aux platform: records copied from the data interfaces, kept up to a capacity and exported to .mat or delimited files.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Extensions;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.Models;
using ObdaFen.Common.IO;
using ObdaFen.Common.Settings;

namespace LECMAuxPlatform.Core.Models
{
    /// <summary>Named scalar values and vectors of one recorded event.</summary>
    public abstract class DataRecord
    {
        public DataRecord() { Timestamp = DateTime.Now; }

        public DateTime Timestamp { get; private set; }
        public IDictionary<string, double> Values { get; } = new Dictionary<string, double>();
        public IDictionary<string, double[]> Vectors { get; } = new Dictionary<string, double[]>();

        /// <summary>Copies every valid item, a vector under Vectors and a scalar under Values.</summary>
        protected void CopyItems(IEnumerable<IDataItem> items, DataItemValueUpdateType type = DataItemValueUpdateType.Upload)
        {
            foreach (var item in items.Where(x => x.UpdateType == type && x.IsDataValid))
            {
                double[] values = item.ToDoubleArray();
                if (item.Value is ObdaFen.Protocols.Xcp.Commands.XCPNumericVectorValue)
                    Vectors[item.Name] = values;
                else
                    Values[item.Name] = values[0];
            }
        }
    }

    public sealed class RTCDCDataRecord : DataRecord
    {
        public RTCDCDataRecord(int cylinder) { Cylinder = cylinder; }

        public int Cylinder { get; private set; }

        public bool CopyDataFromInterface(LECMAuxModel model)
        {
            var data = model.RTCDCDataInterface.Model;
            if (!data.CycleNumber.IsDataValid)
                return false;
            Values["Cylinder"] = Cylinder;
            CopyItems(data.GetDataItems());
            return true;
        }
    }

    public sealed class KnockDataRecord : DataRecord
    {
        public KnockDataRecord(KnockWindowSelect window, KnockWindowSelect referenceWindow)
        {
            Window = window;
            ReferenceWindow = referenceWindow;
        }

        public KnockWindowSelect Window { get; private set; }
        public KnockWindowSelect ReferenceWindow { get; private set; }

        public bool CopyDataFromInterfaces(LECMAuxModel model)
        {
            if (!model.KnockDataInterface.Model.KnockWindowEventNumber.IsDataValid)
                return false;
            Values["KnockWindow"] = (int)Window;
            Values["KnockReferenceWindow"] = (int)ReferenceWindow;
            CopyItems(model.KnockDataInterface.Model.GetDataItems());
            CopyItems(model.KnockReferenceDataInterface.Model.GetDataItems());
            return true;
        }
    }

    public sealed class RTCDCCylinderCyclicRegionDataRecord : DataRecord
    {
        public bool CopyDataFromInterface(RTCDCCylinderCyclicRegionDataInterface dataInterface)
        {
            if (!dataInterface.Model.CycleNumber.IsDataValid)
                return false;
            Values["Cylinder"] = dataInterface.Cylinder;
            CopyItems(dataInterface.Model.GetDataItems());
            return true;
        }
    }

    public sealed class KnockCylinderIntensityRegionDataRecord : DataRecord
    {
        public bool CopyDataFromInterface(KnockCylinderIntensityRegionDataInterface dataInterface)
        {
            if (!dataInterface.Data.Any(x => x.KnockIntensity.IsDataValid))
                return false;
            foreach (var data in dataInterface.Data.Where(x => x.KnockIntensity.IsDataValid))
                Values[string.Format("KnockIntensityCyl{0}", data.Cylinder)] = data.KnockIntensity.Value.ToDouble(null);
            return true;
        }
    }

    /// <summary>RTCDC records read back from an exported .mat file: one pressure trace per record.</summary>
    public sealed class RTCDCDataRecordLog
    {
        public sealed class Entry
        {
            public Entry(IEnumerable<double> cylinderPressure) { CylinderPressure = cylinderPressure.Select(x => (float)x).ToArray(); }
            public float[] CylinderPressure { get; private set; }
        }

        private readonly List<Entry> mEntries;

        private RTCDCDataRecordLog(IEnumerable<Entry> entries) { mEntries = entries.ToList(); }

        public int Count { get { return mEntries.Count; } }
        public Entry this[int index] { get { return mEntries[index]; } }

        public static RTCDCDataRecordLog ReadFromFile(string fileName)
        {
            using (var reader = new MatFileReader(fileName))
            {
                var pressure = reader.ReadAndLoad().OfType<MatDoubleMatrix>().FirstOrDefault(x => x.Name == LECMAuxPlatform.Core.ViewModels.DataRecorderViewModel.PressureVectorName);
                if (pressure == null)
                    throw new InvalidDataException(string.Format("The file holds no '{0}' matrix.", LECMAuxPlatform.Core.ViewModels.DataRecorderViewModel.PressureVectorName));
                return new RTCDCDataRecordLog(Enumerable.Range(0, pressure.Rows).Select(i => new Entry(pressure.GetRow(i))));
            }
        }
    }

    public sealed class RecordManager
    {
        public RecordManager(LECMAuxModel model, params IDataRecorder[] recorders)
        {
            Model = model;
            Recorders = recorders;
        }

        public LECMAuxModel Model { get; private set; }
        public IEnumerable<IDataRecorder> Recorders { get; private set; }

        public UserSettings GetSettings()
        {
            var settings = new UserSettings();
            int i = 0;
            foreach (var recorder in Recorders)
                settings.Write(string.Format("Recorder{0}Capacity", i++), recorder.Capacity);
            return settings;
        }

        public void Restore(UserSettings settings)
        {
            int i = 0;
            foreach (var recorder in Recorders)
            {
                string name = string.Format("Recorder{0}Capacity", i++);
                if (settings.Exists(name))
                    recorder.Capacity = settings.ReadInt(name);
            }
        }
    }
}

namespace LECMAuxPlatform.Core.ViewModels
{
    /// <summary>Keeps the latest Capacity records appended while running; exports them column by column.</summary>
    public abstract class DataRecorderViewModel : IDataRecorder, INotifyPropertyChanged
    {
        public const string PressureVectorName = "RTCDCFullCycleCylinderPressureVector";
        private readonly LinkedList<DataRecord> mRecords = new LinkedList<DataRecord>();
        private DataRecorderState mState = DataRecorderState.Stop;
        private int mCapacity = 1000;

        protected DataRecorderViewModel()
        {
            StartCommand = new ObdaFen.Common.Commands.RelayCommand(x => State = DataRecorderState.Run, x => State != DataRecorderState.Run);
            StopCommand = new ObdaFen.Common.Commands.RelayCommand(x => State = DataRecorderState.Stop, x => State == DataRecorderState.Run);
        }

        public System.Windows.Input.ICommand StartCommand { get; private set; }
        public System.Windows.Input.ICommand StopCommand { get; private set; }

        public DataRecorderState State
        {
            get { return mState; }
            set { mState = value; UpdateProperty("State"); UpdateProperty("IsRecordingEnabled"); }
        }

        public bool IsRecordingEnabled { get { return mState == DataRecorderState.Run; } }

        public int Capacity
        {
            get { return mCapacity; }
            set
            {
                mCapacity = Math.Max(1, value);
                lock (mRecords)
                    while (mRecords.Count > mCapacity)
                        mRecords.RemoveFirst();
                UpdateProperty("Capacity");
                UpdateProperty("Count");
            }
        }

        public int Count { get { lock (mRecords) return mRecords.Count; } }
        public IEnumerable<DataRecord> Records { get { lock (mRecords) return mRecords.ToArray(); } }

        public void Append(DataRecord record)
        {
            lock (mRecords)
            {
                mRecords.AddLast(record);
                while (mRecords.Count > mCapacity)
                    mRecords.RemoveFirst();
            }
            UpdateProperty("Count");
        }

        public void Reset()
        {
            lock (mRecords)
                mRecords.Clear();
            UpdateProperty("Count");
        }

        private static string[] Columns(DataRecord[] records) { return records.SelectMany(x => x.Values.Keys).Distinct().ToArray(); }

        private static double Cell(DataRecord record, string column)
        {
            double value;
            return record.Values.TryGetValue(column, out value) ? value : double.NaN;
        }

        /// <summary>One column per scalar, one row per record per vector, and the model's crank angle vector when it has one.</summary>
        public void ExportToMatFile(string fileName, LECMAuxModel model)
        {
            DataRecord[] records = Records.ToArray();
            var arrays = new List<MatArray>();
            foreach (string column in Columns(records))
                arrays.Add(new MatDoubleMatrix(column, records.Select(x => Cell(x, column))));
            foreach (string vector in records.SelectMany(x => x.Vectors.Keys).Distinct())
            {
                int length = records.Max(x => x.Vectors.ContainsKey(vector) ? x.Vectors[vector].Length : 0);
                var matrix = new double[records.Length, length];
                for (int r = 0; r < records.Length; r++)
                    for (int c = 0; c < length; c++)
                        matrix[r, c] = records[r].Vectors.ContainsKey(vector) && c < records[r].Vectors[vector].Length ? records[r].Vectors[vector][c] : double.NaN;
                arrays.Add(new MatDoubleMatrix(vector, matrix));
            }
            float[] crankAngle = model?.RTCDCDataInterface.FullCycleCrankAngleVector;
            if (crankAngle != null)
                arrays.Add(new MatDoubleMatrix("CrankAngle", crankAngle.Select(x => (double)x)));
            using (var writer = new MatFileWriter(fileName))
                writer.Write(arrays);
        }

        public void ExportToDelimitedFile(string fileName, LECMAuxModel model, string delimiter)
        {
            DataRecord[] records = Records.ToArray();
            string[] columns = Columns(records);
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(string.Join(delimiter, new[] { "Timestamp" }.Concat(columns)));
                foreach (var record in records)
                    writer.WriteLine(string.Join(delimiter, new[] { record.Timestamp.ToString("o") }.Concat(columns.Select(c => Cell(record, c).ToString(System.Globalization.CultureInfo.InvariantCulture)))));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    public sealed class RTCDCDataRecorderViewModel : DataRecorderViewModel { }
    public sealed class KnockDataRecorderViewModel : DataRecorderViewModel { }
    public sealed class MonitorDataRecorderViewModel : DataRecorderViewModel { }

    public sealed class RecordManagerWindowViewModel
    {
        public RecordManagerWindowViewModel(RecordManager manager) { Manager = manager; }
        public RecordManager Manager { get; private set; }
    }
}

namespace LECMAuxPlatform.Core.Views
{
    /// <summary>The record manager's window (RecordManagerWindowView.xaml); its data context is the record manager view model.</summary>
    public partial class RecordManagerWindowView : System.Windows.Window
    {
        public RecordManagerWindowView(ViewModels.RecordManagerWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
