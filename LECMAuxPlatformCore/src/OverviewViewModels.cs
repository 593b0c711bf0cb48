// Overview chart and metric view models of the LECM Aux platform: series the charts draw, filled from the control's data items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LECMAuxPlatform.Core.Extensions;
using LECMAuxPlatform.Core.Interfaces;
using ObdaFen.Common.Commands;
using ObdaFen.Common.Settings;

namespace LECMAuxPlatform.Core.ViewModels
{
    public sealed class XYSeries
    {
        public XYSeries(string name, IEnumerable<double> x, IEnumerable<double> y)
        {
            Name = name;
            X = x?.ToArray() ?? new double[0];
            Y = y?.ToArray() ?? new double[0];
        }

        public string Name { get; private set; }
        public double[] X { get; private set; }
        public double[] Y { get; private set; }
    }

    public sealed class GenericChartOptionsViewModel : ISupportsUserSettings
    {
        public bool ShowLegend { get; set; } = true;
        public bool ShowGridLines { get; set; } = true;
        public double LineThickness { get; set; } = 1.0;

        public UserSettings GetSettings(string name)
        {
            var settings = new UserSettings();
            settings.Write("ShowLegend", ShowLegend);
            settings.Write("ShowGridLines", ShowGridLines);
            settings.Write("LineThickness", LineThickness);
            return settings;
        }

        public void RestoreFromSettings(UserSettings settings)
        {
            if (settings.Exists("ShowLegend")) ShowLegend = settings.ReadBoolean("ShowLegend");
            if (settings.Exists("ShowGridLines")) ShowGridLines = settings.ReadBoolean("ShowGridLines");
            if (settings.Exists("LineThickness")) LineThickness = settings.ReadDouble("LineThickness");
        }
    }

    /// <summary>Base of the charts: named series by key, snapshots of the current series, change notices.</summary>
    public abstract class ChartViewModelBase : INotifyPropertyChanged, ISupportsSnapshot, ISupportsUserSettings
    {
        private readonly Dictionary<string, XYSeries> mSeries = new Dictionary<string, XYSeries>();
        private readonly Dictionary<string, XYSeries> mSnapshot = new Dictionary<string, XYSeries>();

        protected ChartViewModelBase(GenericChartOptionsViewModel options)
        {
            Options = options;
            SnapCommand = new RelayCommand(x => { foreach (var s in mSeries) mSnapshot[s.Key] = s.Value; UpdateProperty("Snapshot"); }, x => mSeries.Count > 0);
            ClearSnapCommand = new RelayCommand(x => { mSnapshot.Clear(); UpdateProperty("Snapshot"); });
        }

        public GenericChartOptionsViewModel Options { get; private set; }
        public IEnumerable<XYSeries> Series { get { return mSeries.Values.ToArray(); } }
        public IEnumerable<XYSeries> Snapshot { get { return mSnapshot.Values.ToArray(); } }
        public ICommand SnapCommand { get; private set; }
        public ICommand ClearSnapCommand { get; private set; }

        protected void SetSeries(string key, IEnumerable<double> x, IEnumerable<double> y)
        {
            if (x == null || y == null)
                return;
            int n = Math.Min(x.Count(), y.Count());
            mSeries[key] = new XYSeries(key, x.Take(n), y.Take(n));
            UpdateProperty("Series");
        }

        protected static IEnumerable<double> Doubles(float[] values) { return values?.Select(x => (double)x); }

        public virtual void Clear()
        {
            mSeries.Clear();
            UpdateProperty("Series");
        }

        public virtual UserSettings GetSettings(string name) { return new UserSettings(); }
        public virtual void RestoreFromSettings(UserSettings settings) { }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    /// <summary>Latest values by name; a null clears one.</summary>
    public abstract class MetricsViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, double?> mValues = new Dictionary<string, double?>();

        public double? this[string name] { get { double? v; return mValues.TryGetValue(name, out v) ? v : null; } }

        protected void Set(string name, double? value)
        {
            mValues[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public void Clear()
        {
            mValues.Clear();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public sealed class CombustionMetricsViewModel : MetricsViewModelBase
    {
        public void UpdateCylinder(uint? v) { Set("Cylinder", v); }
        public void UpdateCycleNumber(uint? v) { Set("CycleNumber", v); }
        public void UpdateSOC(double? v) { Set("SOC", v); }
        public void UpdateCA10(double? v) { Set("CA10", v); }
        public void UpdateCAx1(double? v) { Set("CAx1", v); }
        public void UpdateCA50(double? v) { Set("CA50", v); }
        public void UpdateCAx2(double? v) { Set("CAx2", v); }
        public void UpdateCA90(double? v) { Set("CA90", v); }
        public void UpdateBurnDuration(double? v) { Set("BurnDuration", v); }
        public void UpdateHRRMax(double? v) { Set("HRRMax", v); }
        public void UpdateHRRMaxCrankAngle(double? v) { Set("HRRMaxCrankAngle", v); }
        public void UpdateIMEPGross(double? v) { Set("IMEPGross", v); }
        public void UpdateIMEPNet(double? v) { Set("IMEPNet", v); }
        public void UpdatePeakPressure(double? v) { Set("PeakPressure", v); }
        public void UpdatePeakPressureCrankAngle(double? v) { Set("PeakPressureCrankAngle", v); }
        public void UpdatePMEP(double? v) { Set("PMEP", v); }
        public void UpdateRateOfPressureRise(double? v) { Set("RateOfPressureRise", v); }
        public void UpdateCompressionGamma(double? v) { Set("CompressionGamma", v); }
        public void UpdateExpansionGamma(double? v) { Set("ExpansionGamma", v); }
        public void UpdateKnockIntensity(double? v) { Set("KnockIntensity", v); }
        public void UpdateKnockMaxPressure(double? v) { Set("KnockMaxPressure", v); }
        public void UpdateKnockMaxRipple(double? v) { Set("KnockMaxRipple", v); }
        public void UpdateKnockRippleSum(double? v) { Set("KnockRippleSum", v); }
        public void UpdateCombustionIntensity(double? v) { Set("CombustionIntensity", v); }
        public void UpdateHRSlopeChange(double? v) { Set("HRSlopeChange", v); }
        public void UpdateAverageSpeed(double? v) { Set("AverageSpeed", v); }
    }

    public sealed class KnockWindowMetricsViewModel : MetricsViewModelBase
    {
        public void UpdateEventNumber(uint? v) { Set("EventNumber", v); }
        public void UpdateNumberOfSamples(int? v) { Set("NumberOfSamples", v); }
        public void UpdateCylinder(int? v) { Set("Cylinder", v); }
        public void UpdateSensor(int? v) { Set("Sensor", v); }
        public void UpdateStartAngle(double? v) { Set("StartAngle", v); }
        public void UpdateStopAngle(double? v) { Set("StopAngle", v); }
        public void UpdateSamplingFrequency(int? v) { Set("SamplingFrequency", v); }
        public void UpdateIntegral(double? v) { Set("Integral", v); }
        public void UpdateMean(double? v) { Set("Mean", v); }
        public void UpdatePeak(double? v) { Set("Peak", v); }
        public void UpdateKnockRatio(double? v) { Set("KnockRatio", v); }
        public void UpdateKnockSaturation(double? v) { Set("KnockSaturation", v); }
    }

    public sealed class PVDiagramChartViewModel : ChartViewModelBase
    {
        public PVDiagramChartViewModel(GenericChartOptionsViewModel options, CombustionMetricsViewModel metrics) : base(options) { Metrics = metrics; }

        public CombustionMetricsViewModel Metrics { get; private set; }
        public int[] GammaPins { get; private set; }

        public void Update(float[] volume, IDataItem pressure) { SetSeries("Pressure", Doubles(volume), pressure.ToDoubleArray()); }

        /// <summary>The compression and combustion gamma pins, as indexes into the pressure-volume trace.</summary>
        public void UpdateGamma(int compression1, int compression2, int combustion1, int combustion2)
        {
            GammaPins = new[] { compression1, compression2, combustion1, combustion2 };
            UpdateProperty("GammaPins");
        }
    }

    public sealed class PressureTraceChartViewModel : ChartViewModelBase
    {
        public PressureTraceChartViewModel(GenericChartOptionsViewModel options, MotoredPressureVsCrankAngleChartViewModel motored, CombustionMetricsViewModel metrics) : base(options)
        {
            Motored = motored;
            Metrics = metrics;
        }

        public MotoredPressureVsCrankAngleChartViewModel Motored { get; private set; }
        public CombustionMetricsViewModel Metrics { get; private set; }
        public double? MAP { get; private set; }
        public double? SOC { get; private set; }

        public void Update(float[] crankAngle, IDataItem pressure) { SetSeries("Pressure", Doubles(crankAngle), pressure.ToDoubleArray()); }
        public void UpdateMAP(double? value) { MAP = value; UpdateProperty("MAP"); }
        public void UpdateSOC(double? value) { SOC = value; UpdateProperty("SOC"); }
    }

    public sealed class VolumeVsCrankAngleChartViewModel : ChartViewModelBase
    {
        public VolumeVsCrankAngleChartViewModel(GenericChartOptionsViewModel options) : base(options) { }
        public void Update(float[] crankAngle, float[] volume) { SetSeries("Volume", Doubles(crankAngle), Doubles(volume)); }
    }

    public sealed class MotoredPressureVsCrankAngleChartViewModel : ChartViewModelBase
    {
        public MotoredPressureVsCrankAngleChartViewModel(GenericChartOptionsViewModel options) : base(options) { }

        public double? MotoredPegAngle { get; private set; }

        public void Update(float[] crankAngle, IDataItem pressure) { SetSeries("MotoredPressure", Doubles(crankAngle), pressure.ToDoubleArray()); }
        public void UpdateMotoredPegAngle(double? value) { MotoredPegAngle = value; UpdateProperty("MotoredPegAngle"); }
    }

    public sealed class ThermodynamicsVsCrankAngleChartViewModel : ChartViewModelBase
    {
        private float[] mCrankAngle;

        public ThermodynamicsVsCrankAngleChartViewModel(GenericChartOptionsViewModel options, CombustionMetricsViewModel metrics) : base(options) { Metrics = metrics; }

        public CombustionMetricsViewModel Metrics { get; private set; }

        public void UpdateCrankAngle(float[] crankAngle) { mCrankAngle = crankAngle; }
        public void UpdateHR(IDataItem values) { SetSeries("HR", Doubles(mCrankAngle), values.ToDoubleArray()); }
        public void UpdateIHR(IDataItem values) { SetSeries("IHR", Doubles(mCrankAngle), values.ToDoubleArray()); }
        public void UpdateNHR(IDataItem values) { SetSeries("NHR", Doubles(mCrankAngle), values.ToDoubleArray()); }
    }

    /// <summary>Each metric against the cycle number, keeping the latest MaxPoints cycles; only the selected metrics are drawn.</summary>
    public sealed class CombustionMetricsTrendChartViewModel : ChartViewModelBase
    {
        public const int MaxPoints = 1000;
        private readonly Dictionary<string, List<KeyValuePair<double, double>>> mTrends = new Dictionary<string, List<KeyValuePair<double, double>>>();

        public CombustionMetricsTrendChartViewModel(GenericChartOptionsViewModel options) : base(options)
        {
            SelectedMetrics = new HashSet<string>();
            ClearAllCommand = new RelayCommand(x => { mTrends.Clear(); Clear(); });
        }

        public HashSet<string> SelectedMetrics { get; private set; }
        public ICommand ClearAllCommand { get; private set; }

        private void Add(string metric, uint cycle, double value)
        {
            List<KeyValuePair<double, double>> trend;
            if (!mTrends.TryGetValue(metric, out trend))
                mTrends[metric] = trend = new List<KeyValuePair<double, double>>();
            trend.Add(new KeyValuePair<double, double>(cycle, value));
            if (trend.Count > MaxPoints)
                trend.RemoveAt(0);
            SetSeries(metric, trend.Select(x => x.Key), trend.Select(x => x.Value));
        }

        public void UpdateSOC(uint x, double y) { Add("SOC", x, y); }
        public void UpdateCA10(uint x, double y) { Add("CA10", x, y); }
        public void UpdateCAx1(uint x, double y) { Add("CAx1", x, y); }
        public void UpdateCA50(uint x, double y) { Add("CA50", x, y); }
        public void UpdateCAx2(uint x, double y) { Add("CAx2", x, y); }
        public void UpdateCA90(uint x, double y) { Add("CA90", x, y); }
        public void UpdateBurnDuration(uint x, double y) { Add("BurnDuration", x, y); }
        public void UpdatePeakPressureCrankAngle(uint x, double y) { Add("PeakPressureCrankAngle", x, y); }
        public void UpdatePeakPressure(uint x, double y) { Add("PeakPressure", x, y); }
        public void UpdatePeggedPressure(uint x, double y) { Add("PeggedPressure", x, y); }
        public void UpdateRateOfPressureRise(uint x, double y) { Add("RateOfPressureRise", x, y); }
        public void UpdatePMEP(uint x, double y) { Add("PMEP", x, y); }
        public void UpdateIMEPNet(uint x, double y) { Add("IMEPNet", x, y); }
        public void UpdateIMEPGross(uint x, double y) { Add("IMEPGross", x, y); }
        public void UpdateHRRMax(uint x, double y) { Add("HRRMax", x, y); }
        public void UpdateHRRMaxCrankAngle(uint x, double y) { Add("HRRMaxCrankAngle", x, y); }
        public void UpdateCumlativeHR(uint x, double y) { Add("CumulativeHR", x, y); }
        public void UpdateMisfireStatus(uint x, double y) { Add("MisfireStatus", x, y); }
        public void UpdateLatefireStatus(uint x, double y) { Add("LatefireStatus", x, y); }
        public void UpdateCompressionGamma(uint x, double y) { Add("CompressionGamma", x, y); }
        public void UpdateExpansionGamma(uint x, double y) { Add("ExpansionGamma", x, y); }
        public void UpdateKnockIntensity(uint x, double y) { Add("KnockIntensity", x, y); }
        public void UpdateKnockMaxPressure(uint x, double y) { Add("KnockMaxPressure", x, y); }
        public void UpdateKnockMaxRipple(uint x, double y) { Add("KnockMaxRipple", x, y); }
        public void UpdateKnockRippleSum(uint x, double y) { Add("KnockRippleSum", x, y); }
        public void UpdateCombustionIntensity(uint x, double y) { Add("CombustionIntensity", x, y); }
        public void UpdateAverageSpeed(uint x, double y) { Add("AverageSpeed", x, y); }

        public override UserSettings GetSettings(string name)
        {
            var settings = new UserSettings();
            // The list overload: Write<T> would store the set's type name.
            settings.Write("SelectedMetrics", (IEnumerable<string>)SelectedMetrics.ToList());
            return settings;
        }

        public override void RestoreFromSettings(UserSettings settings)
        {
            if (settings.Exists("SelectedMetrics"))
                SelectedMetrics = new HashSet<string>(settings.ReadStringArray("SelectedMetrics"));
            UpdateProperty("SelectedMetrics");
        }
    }

    /// <summary>The latest HistoryLength pressure traces, newest last.</summary>
    public sealed class CombustionPressureHistoricalChartViewModel : ChartViewModelBase
    {
        public const int HistoryLength = 10;
        private readonly Queue<XYSeries> mHistory = new Queue<XYSeries>();

        public CombustionPressureHistoricalChartViewModel(GenericChartOptionsViewModel options) : base(options) { }

        public IEnumerable<XYSeries> History { get { return mHistory.ToArray(); } }

        public void Update(float[] crankAngle, IDataItem pressure, CombustionMetricsViewModel metrics)
        {
            mHistory.Enqueue(new XYSeries(string.Format("Cycle {0}", metrics["CycleNumber"]), Doubles(crankAngle), pressure.ToDoubleArray()));
            while (mHistory.Count > HistoryLength)
                mHistory.Dequeue();
            UpdateProperty("History");
        }

        public override void Clear()
        {
            mHistory.Clear();
            base.Clear();
            UpdateProperty("History");
        }
    }

    public sealed class KnockSignalVsSampleChartViewModel : ChartViewModelBase
    {
        public KnockSignalVsSampleChartViewModel(GenericChartOptionsViewModel options, KnockWindowMetricsViewModel metrics) : base(options) { Metrics = metrics; }

        public KnockWindowMetricsViewModel Metrics { get; private set; }
        public int? SamplingFrequencyHz { get; set; }
        public double? StartAngle { get; set; }
        public double? ReferenceStartAngle { get; set; }
        public double? SpeedRPM { get; set; }

        /// <summary>
        /// Sample i lies at start + i * 6 * rpm / fs degrees of crank angle (a crankshaft turns 6 * rpm
        /// degrees a second); without speed, frequency or start the samples are numbered instead.
        /// </summary>
        public double[] GetAxis(int count, double? start)
        {
            if (SamplingFrequencyHz > 0 && SpeedRPM != null && start != null)
                return Enumerable.Range(0, count).Select(i => start.Value + i * 6.0 * SpeedRPM.Value / SamplingFrequencyHz.Value).ToArray();
            return Enumerable.Range(0, count).Select(i => (double)i).ToArray();
        }

        public void Update(IDataItem signal)
        {
            double[] y = signal.ToDoubleArray();
            if (y != null) SetSeries("Signal", GetAxis(y.Length, StartAngle), y);
        }

        public void UpdateReference(IDataItem signal)
        {
            double[] y = signal.ToDoubleArray();
            if (y != null) SetSeries("Reference", GetAxis(y.Length, ReferenceStartAngle), y);
        }
    }

    public sealed class KnockFFTVsFrequencyChartViewModel : ChartViewModelBase
    {
        private readonly double[] mBands = new double[5];

        public KnockFFTVsFrequencyChartViewModel(GenericChartOptionsViewModel options, KnockWindowMetricsViewModel metrics, TheoreticalKnockSpectrumBandsFormulaViewModel theoretical) : base(options)
        {
            Metrics = metrics;
            Theoretical = theoretical;
        }

        public KnockWindowMetricsViewModel Metrics { get; private set; }
        public TheoreticalKnockSpectrumBandsFormulaViewModel Theoretical { get; private set; }

        /// <summary>The first frequency of the spectrum view the control computes, in Hz.</summary>
        public float FFTStartFrequency { get; set; }
        public int NumberOfKnockSpectrumBands { get; private set; }
        public IEnumerable<double> SpectrumBands { get { return mBands.Take(NumberOfKnockSpectrumBands).ToArray(); } }

        public void UpdateNumberKnockSpectrumBands(int count)
        {
            NumberOfKnockSpectrumBands = Math.Max(0, Math.Min(count, mBands.Length));
            UpdateProperty("SpectrumBands");
        }

        public void UpdateSpectrumBand(int band, IDataItem frequency)
        {
            if (band >= 1 && band <= mBands.Length && frequency.IsDataValid)
                mBands[band - 1] = frequency.Value.ToDouble(null);
            UpdateProperty("SpectrumBands");
        }

        public void UpdateKnockFFT(IDataItem frequencies, IDataItem fft) { SetSeries("FFT", frequencies.ToDoubleArray(), fft.ToDoubleArray()); }
        public void UpdateReferenceFFT(IDataItem frequencies, IDataItem fft) { SetSeries("ReferenceFFT", frequencies.ToDoubleArray(), fft.ToDoubleArray()); }
    }

    /// <summary>
    /// Theoretical resonance frequencies of a cylinder (Draper): f = c * rho / (pi * B), with the speed of
    /// sound c = sqrt(gamma * R * T) of the burnt gas and rho the Bessel roots of the acoustic modes.
    /// </summary>
    public sealed class TheoreticalKnockSpectrumBandsFormulaViewModel : INotifyPropertyChanged
    {
        private static readonly KeyValuePair<string, double>[] Modes =
        {
            new KeyValuePair<string, double>("(1,0)", 1.841), new KeyValuePair<string, double>("(2,0)", 3.054),
            new KeyValuePair<string, double>("(0,1)", 3.832), new KeyValuePair<string, double>("(3,0)", 4.201),
            new KeyValuePair<string, double>("(1,1)", 5.332)
        };

        public double BoreMillimeters { get; set; } = 100.0;
        public double TemperatureKelvin { get; set; } = 2500.0;
        public double Gamma { get; set; } = 1.3;
        public double GasConstant { get; set; } = 287.0;

        public double SpeedOfSound { get { return Math.Sqrt(Gamma * GasConstant * TemperatureKelvin); } }

        public IEnumerable<KeyValuePair<string, double>> Frequencies
        {
            get { return Modes.Select(m => new KeyValuePair<string, double>(m.Key, SpeedOfSound * m.Value / (Math.PI * BoreMillimeters / 1000.0))).ToArray(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>Steps through a cylinder sequence such as "1,3,4,2", starting over after the last.</summary>
    public sealed class SequencerRibbonViewModel : INotifyPropertyChanged
    {
        private string mSequenceString = string.Empty;
        private int[] mSequence = new int[0];
        private int mPosition = -1;

        public bool IsEnabled { get; set; }

        public string SequenceString
        {
            get { return mSequenceString; }
            set
            {
                mSequenceString = value ?? string.Empty;
                int n;
                mSequence = mSequenceString.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Where(x => int.TryParse(x, out n) && n > 0).Select(int.Parse).ToArray();
                mPosition = -1;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SequenceString"));
            }
        }

        public int Current { get { return mPosition >= 0 && mPosition < mSequence.Length ? mSequence[mPosition] : 0; } }

        public void Next()
        {
            if (mSequence.Length > 0)
                mPosition = (mPosition + 1) % mSequence.Length;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Current"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
