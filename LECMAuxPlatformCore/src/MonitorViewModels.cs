// Monitor view models of the LECM Aux platform: rolling per-cylinder statistics of the cyclic metrics and the charts and tables over them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Models;
using ObdaFen.Common.Settings;

namespace LECMAuxPlatform.Core.Utilities
{
    public sealed class MetricStatistics
    {
        public MetricStatistics(IEnumerable<double> values)
        {
            Values = values.ToArray();
            Count = Values.Length;
            if (Count == 0)
                return;
            Last = Values[Count - 1];
            Min = Values.Min();
            Max = Values.Max();
            Mean = Values.Average();
            StandardDeviation = Count > 1 ? Math.Sqrt(Values.Sum(x => (x - Mean) * (x - Mean)) / (Count - 1)) : 0.0;
            COV = Mean != 0.0 ? 100.0 * StandardDeviation / Math.Abs(Mean) : 0.0;
        }

        public double[] Values { get; private set; }
        public int Count { get; private set; }
        public double Last { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public double Mean { get; private set; }
        public double StandardDeviation { get; private set; }
        /// <summary>Coefficient of variation in percent.</summary>
        public double COV { get; private set; }
    }

    public sealed class CylinderCombustionMetricsStatistics
    {
        public CylinderCombustionMetricsStatistics(int cylinder, IDictionary<CombustionMetric, MetricStatistics> metrics)
        {
            Cylinder = cylinder;
            Metrics = metrics;
        }

        public int Cylinder { get; private set; }
        public IDictionary<CombustionMetric, MetricStatistics> Metrics { get; private set; }
    }

    /// <summary>Windows of the latest NumberOfCyclesToAverage values, per cylinder and metric.</summary>
    public abstract class CylinderMetricStatisticsManager
    {
        private readonly Dictionary<Tuple<int, CombustionMetric>, Queue<double>> mWindows = new Dictionary<Tuple<int, CombustionMetric>, Queue<double>>();
        private int mNumberOfCyclesToAverage = 100;

        public int NumberOfCyclesToAverage
        {
            get { return mNumberOfCyclesToAverage; }
            set
            {
                mNumberOfCyclesToAverage = Math.Max(1, value);
                foreach (var window in mWindows.Values)
                    while (window.Count > mNumberOfCyclesToAverage)
                        window.Dequeue();
            }
        }

        /// <summary>The most values any one window holds.</summary>
        public int MaxCount { get { return mWindows.Count == 0 ? 0 : mWindows.Values.Max(x => x.Count); } }

        protected void Add(int cylinder, CombustionMetric metric, double? value)
        {
            if (value == null || double.IsNaN(value.Value))
                return;
            var key = Tuple.Create(cylinder, metric);
            Queue<double> window;
            if (!mWindows.TryGetValue(key, out window))
                mWindows[key] = window = new Queue<double>();
            window.Enqueue(value.Value);
            while (window.Count > mNumberOfCyclesToAverage)
                window.Dequeue();
        }

        public MetricStatistics GetStatistics(int cylinder, CombustionMetric metric)
        {
            Queue<double> window;
            return new MetricStatistics(mWindows.TryGetValue(Tuple.Create(cylinder, metric), out window) ? window : Enumerable.Empty<double>());
        }

        public void Reset() { mWindows.Clear(); }
    }

    public sealed class CylinderCombustionMetricStatisticsManager : CylinderMetricStatisticsManager
    {
        public void Update(RTCDCCylinderCyclicRegionDataInterface dataInterface)
        {
            foreach (CombustionMetric metric in Enum.GetValues(typeof(CombustionMetric)))
                Add(dataInterface.Cylinder, metric, dataInterface.GetMetric(metric));
        }

        public CylinderCombustionMetricsStatistics GetMetricsStatistics(int cylinder)
        {
            return new CylinderCombustionMetricsStatistics(cylinder, Enum.GetValues(typeof(CombustionMetric)).Cast<CombustionMetric>().ToDictionary(x => x, x => GetStatistics(cylinder, x)));
        }
    }

    /// <summary>Knock intensity per cylinder, kept under CombustionMetric.KnockIntensity.</summary>
    public sealed class CylinderKnockMetricStatisticsManager : CylinderMetricStatisticsManager
    {
        public void Update(KnockCylinderIntensityRegionDataInterface dataInterface)
        {
            foreach (var data in dataInterface.Data.Where(x => x.KnockIntensity.IsDataValid))
                Add(data.Cylinder, CombustionMetric.KnockIntensity, data.KnockIntensity.Value.ToDouble(null));
        }
    }
}

namespace LECMAuxPlatform.Core.ViewModels
{
    using LECMAuxPlatform.Core.Utilities;

    /// <summary>A chart of one metric across cylinders, read from a statistics manager.</summary>
    public abstract class CylinderMetricChartViewModel : ChartViewModelBase
    {
        private readonly SortedDictionary<int, double> mValues = new SortedDictionary<int, double>();

        protected CylinderMetricChartViewModel(GenericChartOptionsViewModel options, CylinderMetricStatisticsManager manager, CombustionMetric metric) : base(options)
        {
            Manager = manager;
            Metric = metric;
        }

        public CylinderMetricStatisticsManager Manager { get; private set; }
        public CombustionMetric Metric { get; set; }
        public IDictionary<int, double> Values { get { return mValues; } }

        protected void SetValue(int cylinder, double value)
        {
            mValues[cylinder] = value;
            SetSeries(Metric.ToString(), mValues.Keys.Select(x => (double)x), mValues.Values);
        }

        public override void Clear()
        {
            mValues.Clear();
            base.Clear();
        }

        public override UserSettings GetSettings(string name)
        {
            var settings = new UserSettings();
            settings.Write("Metric", Metric.ToString());
            return settings;
        }

        public override void RestoreFromSettings(UserSettings settings)
        {
            if (settings.Exists("Metric"))
                Metric = settings.ReadEnum<CombustionMetric>("Metric");
            Clear();
        }
    }

    /// <summary>The mean of the window per cylinder.</summary>
    public class CylinderMetricBarChartViewModel : CylinderMetricChartViewModel
    {
        public CylinderMetricBarChartViewModel(GenericChartOptionsViewModel options, CylinderMetricStatisticsManager manager, CombustionMetric metric) : base(options, manager, metric) { }

        public void Update(int cylinder)
        {
            var statistics = Manager.GetStatistics(cylinder, Metric);
            if (statistics.Count > 0)
                SetValue(cylinder, statistics.Mean);
        }
    }

    /// <summary>Each value of a cylinder against its update count.</summary>
    public class CylinderMetricLineChartViewModel : CylinderMetricChartViewModel
    {
        public const int MaxPoints = 1000;
        private readonly Dictionary<int, List<double>> mLines = new Dictionary<int, List<double>>();

        public CylinderMetricLineChartViewModel(GenericChartOptionsViewModel options, CylinderMetricStatisticsManager manager, CombustionMetric metric) : base(options, manager, metric) { }

        public void Update(int cylinder)
        {
            var statistics = Manager.GetStatistics(cylinder, Metric);
            if (statistics.Count == 0)
                return;
            List<double> line;
            if (!mLines.TryGetValue(cylinder, out line))
                mLines[cylinder] = line = new List<double>();
            line.Add(statistics.Last);
            if (line.Count > MaxPoints)
                line.RemoveAt(0);
            SetSeries(string.Format("Cylinder {0}", cylinder), Enumerable.Range(0, line.Count).Select(x => (double)x), line);
        }

        public override void Clear()
        {
            mLines.Clear();
            base.Clear();
        }
    }

    /// <summary>The window's values of one cylinder counted in BinCount equal bins between their minimum and maximum.</summary>
    public class CylinderMetricHistogramChartViewModel : CylinderMetricChartViewModel
    {
        public CylinderMetricHistogramChartViewModel(GenericChartOptionsViewModel options, CombustionMetric metric) : base(options, null, metric) { }

        public int BinCount { get; set; } = 20;

        public static int[] Histogram(double[] values, int binCount, out double min, out double width)
        {
            int[] bins = new int[binCount];
            min = values.Length > 0 ? values.Min() : 0.0;
            double max = values.Length > 0 ? values.Max() : 0.0;
            width = max > min ? (max - min) / binCount : 1.0;
            foreach (double value in values)
                bins[Math.Min(binCount - 1, (int)((value - min) / width))]++;
            return bins;
        }

        public void Update(int cylinder, CylinderMetricStatisticsManager manager)
        {
            double min, width;
            int[] bins = Histogram(manager.GetStatistics(cylinder, Metric).Values, BinCount, out min, out width);
            SetSeries(string.Format("Cylinder {0}", cylinder), Enumerable.Range(0, bins.Length).Select(i => min + (i + 0.5) * width), bins.Select(x => (double)x));
        }
    }

    public sealed class CylinderCombustionMetricBarChartViewModel : CylinderMetricBarChartViewModel
    {
        public CylinderCombustionMetricBarChartViewModel(GenericChartOptionsViewModel options, CylinderCombustionMetricStatisticsManager manager) : base(options, manager, CombustionMetric.PeakPressure) { }
    }

    /// <summary>Each cylinder's mean less the mean over all cylinders.</summary>
    public sealed class CylinderCombustionMetricDeviationChartViewModel : CylinderMetricChartViewModel
    {
        private readonly Dictionary<int, double> mMeans = new Dictionary<int, double>();

        public CylinderCombustionMetricDeviationChartViewModel(GenericChartOptionsViewModel options, CylinderCombustionMetricStatisticsManager manager) : base(options, manager, CombustionMetric.IMEPNet) { }

        public void Update(int cylinder)
        {
            var statistics = Manager.GetStatistics(cylinder, Metric);
            if (statistics.Count == 0)
                return;
            mMeans[cylinder] = statistics.Mean;
            double engineMean = mMeans.Values.Average();
            foreach (var mean in mMeans.ToArray())
                SetValue(mean.Key, mean.Value - engineMean);
        }

        public override void Clear()
        {
            mMeans.Clear();
            base.Clear();
        }
    }

    public sealed class CylinderCombustionMetricLineChartViewModel : CylinderMetricLineChartViewModel
    {
        public CylinderCombustionMetricLineChartViewModel(GenericChartOptionsViewModel options, CylinderCombustionMetricStatisticsManager manager) : base(options, manager, CombustionMetric.PeakPressure) { }
    }

    /// <summary>Minimum, mean and maximum of the window per cylinder.</summary>
    public sealed class CylinderCombustionMetricBoxChartViewModel : CylinderMetricChartViewModel
    {
        public CylinderCombustionMetricBoxChartViewModel(GenericChartOptionsViewModel options, CylinderCombustionMetricStatisticsManager manager) : base(options, manager, CombustionMetric.PeakPressure) { }

        public IDictionary<int, MetricStatistics> Boxes { get; } = new SortedDictionary<int, MetricStatistics>();

        public void Update(int cylinder)
        {
            var statistics = Manager.GetStatistics(cylinder, Metric);
            if (statistics.Count == 0)
                return;
            Boxes[cylinder] = statistics;
            SetValue(cylinder, statistics.Mean);
        }

        public override void Clear()
        {
            Boxes.Clear();
            base.Clear();
        }
    }

    public sealed class CylinderCombustionMetricHistogramChartViewModel : CylinderMetricHistogramChartViewModel
    {
        public CylinderCombustionMetricHistogramChartViewModel(GenericChartOptionsViewModel options) : base(options, CombustionMetric.PeakPressure) { }
    }

    public sealed class CylinderKnockMetricBarChartViewModel : CylinderMetricBarChartViewModel
    {
        public CylinderKnockMetricBarChartViewModel(GenericChartOptionsViewModel options, CylinderKnockMetricStatisticsManager manager) : base(options, manager, CombustionMetric.KnockIntensity) { }
    }

    public sealed class CylinderKnockMetricLineChartViewModel : CylinderMetricLineChartViewModel
    {
        public CylinderKnockMetricLineChartViewModel(GenericChartOptionsViewModel options, CylinderKnockMetricStatisticsManager manager) : base(options, manager, CombustionMetric.KnockIntensity) { }
    }

    public sealed class CylinderKnockMetricHistogramChartViewModel : CylinderMetricHistogramChartViewModel
    {
        public CylinderKnockMetricHistogramChartViewModel(GenericChartOptionsViewModel options) : base(options, CombustionMetric.KnockIntensity) { }
    }

    /// <summary>The pressure sensor status of each cylinder as the control reports it.</summary>
    /// <remarks>Each table is read as a new copy, like a chart's Series, so a change notice refreshes what is bound to it.</remarks>
    public sealed class CylinderHealthStatusTableViewModel : INotifyPropertyChanged
    {
        private readonly IDictionary<int, string> mSensorStatus = new SortedDictionary<int, string>();

        public IDictionary<int, string> SensorStatus { get { return new SortedDictionary<int, string>(mSensorStatus); } }

        public void UpdateSensorStatus(int cylinder, IConvertible status) { mSensorStatus[cylinder] = status.ToString(null); UpdateProperty("SensorStatus"); }
        public void ResetSensorStatus(int cylinder) { mSensorStatus.Remove(cylinder); UpdateProperty("SensorStatus"); }
        public void Clear() { mSensorStatus.Clear(); UpdateProperty("SensorStatus"); }

        public event PropertyChangedEventHandler PropertyChanged;
        private void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    public sealed class CylinderCombustionMetricTableViewModel : INotifyPropertyChanged
    {
        private readonly IDictionary<int, CylinderCombustionMetricsStatistics> mRows = new SortedDictionary<int, CylinderCombustionMetricsStatistics>();
        private readonly IDictionary<int, string> mPressureSensorStatus = new SortedDictionary<int, string>();

        public IDictionary<int, CylinderCombustionMetricsStatistics> Rows { get { return new SortedDictionary<int, CylinderCombustionMetricsStatistics>(mRows); } }
        public IDictionary<int, string> PressureSensorStatus { get { return new SortedDictionary<int, string>(mPressureSensorStatus); } }

        public void UpdateCylinderMetrics(CylinderCombustionMetricsStatistics statistics) { mRows[statistics.Cylinder] = statistics; UpdateProperty("Rows"); }
        public void UpdateCylinderPressureSensorStatus(int cylinder, IConvertible status) { mPressureSensorStatus[cylinder] = status.ToString(null); UpdateProperty("PressureSensorStatus"); }
        public void ResetPressureSensorStatus(int cylinder) { mPressureSensorStatus.Remove(cylinder); UpdateProperty("PressureSensorStatus"); }

        public void Clear()
        {
            mRows.Clear();
            mPressureSensorStatus.Clear();
            UpdateProperty("Rows");
            UpdateProperty("PressureSensorStatus");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }
}
