// Demo-mode pressure waveforms of the LECM Aux platform: cylinder pressure traces in bar, scaled to the ADC counts the control's demo mode replays.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LECMAuxPlatform.Core.Resources;

namespace LECMAuxPlatform.Core.Models
{
    /// <summary>ADC counts = Offset + bar * Gain, held within 0..MaxCounts.</summary>
    public sealed class PressureWaveformScaling
    {
        public double Gain { get; set; } = 4095.0 / 200.0;
        public double Offset { get; set; } = 0.0;
        public double MaxCounts { get; set; } = 4095.0;

        public double ToADC(double bar) { return Math.Max(0.0, Math.Min(MaxCounts, Math.Round(Offset + bar * Gain))); }
    }

    /// <summary>Uniform noise of +/- Amplitude bar added between StartAngle and StopAngle.</summary>
    public sealed class PressureWaveformNoise
    {
        private readonly Random mRandom = new Random();

        public double StartAngle { get; set; } = -360.0;
        public double StopAngle { get; set; } = 360.0;
        public double Amplitude { get; set; } = 1.0;

        public double GetNextNoiseSample() { return (mRandom.NextDouble() * 2.0 - 1.0) * Amplitude; }
    }

    public sealed class PressureWaveform : INotifyPropertyChanged
    {
        private List<double> mBar = new List<double>();
        private double[] mADC = new double[0];
        private double[] mCrankAngle;

        public PressureWaveform(string name) : this(name, string.Empty) { }

        public PressureWaveform(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsReadOnly { get; set; }
        public IEnumerable<double> Bar { get { return mBar; } }
        public double[] ADC { get { return mADC; } }
        public IEnumerable<double> CrankAngle { get { return mCrankAngle ?? new double[0]; } }

        /// <summary>Points with both a crank angle and a pressure.</summary>
        public int Count { get { return Math.Min(mBar.Count, mCrankAngle?.Length ?? 0); } }

        /// <summary>A waveform without pressures gets 0 bar at each crank angle.</summary>
        public void SetCrankAngle(IEnumerable<double> crankAngle)
        {
            mCrankAngle = crankAngle?.ToArray();
            if (mBar.Count == 0 && mCrankAngle != null)
                mBar = mCrankAngle.Select(x => 0.0).ToList();
            UpdateProperty("CrankAngle");
            UpdateProperty("Count");
        }

        public void UpdateBar(IEnumerable<double> bar, PressureWaveformScaling scaling)
        {
            mBar = bar.ToList();
            mADC = mBar.Select(scaling.ToADC).ToArray();
            UpdateProperty("Bar");
            UpdateProperty("Count");
        }

        public void UpdateBar(int index, double bar, PressureWaveformScaling scaling)
        {
            mBar[index] = bar;
            if (mADC.Length != mBar.Count)
                mADC = mBar.Select(scaling.ToADC).ToArray();
            mADC[index] = scaling.ToADC(bar);
            UpdateProperty("Bar");
        }

        /// <summary>The waveforms shipped with the platform: name, description and pressures in bar.</summary>
        public static IEnumerable<Tuple<string, string, double[]>> LoadFromResources()
        {
            using (Stream stream = LECMAuxResourceManager.GetResourceStream(ResourceItems.DefaultPressureWaveforms_xml))
                return Load(XDocument.Load(stream));
        }

        public static IEnumerable<Tuple<string, string, double[]>> LoadFromFiles(IEnumerable<string> fileNames)
        {
            return fileNames.SelectMany(x => Load(XDocument.Load(x))).ToArray();
        }

        public static void SaveToXml(string fileName, IEnumerable<PressureWaveform> waveforms)
        {
            new XDocument(new XElement("PressureWaveforms", waveforms.Select(w => new XElement("PressureWaveform",
                new XAttribute("Name", w.Name ?? string.Empty),
                new XAttribute("Description", w.Description ?? string.Empty),
                new XElement("Bar", string.Join(" ", w.Bar.Select(x => x.ToString("R", System.Globalization.CultureInfo.InvariantCulture)))))))).Save(fileName);
        }

        private static IEnumerable<Tuple<string, string, double[]>> Load(XDocument document)
        {
            return document.Root.Elements("PressureWaveform").Select(x => Tuple.Create(
                (string)x.Attribute("Name"),
                (string)x.Attribute("Description") ?? string.Empty,
                ((string)x.Element("Bar") ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray())).ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }
}

namespace LECMAuxPlatform.Core.ViewModels
{
    using LECMAuxPlatform.Core.Models;

    public sealed class PressureWaveformScalingRibbonViewModel
    {
        public PressureWaveformScalingRibbonViewModel(PressureWaveformScaling scaling) { Scaling = scaling; }
        public PressureWaveformScaling Scaling { get; private set; }
    }

    public sealed class PressureWaveformListViewModel
    {
        public PressureWaveformListViewModel(PressureWaveform waveform) { Waveform = waveform; }
        public PressureWaveform Waveform { get; private set; }
    }

    public sealed class PressureWaveformChartViewModel
    {
        public PressureWaveformChartViewModel(PressureWaveform waveform) { Waveform = waveform; }
        public PressureWaveform Waveform { get; private set; }
    }

    /// <summary>Rows of crank angle, bar and ADC counts; with the filter on, only rows between the filter angles.</summary>
    public sealed class PressureWaveformTableViewModel : INotifyPropertyChanged
    {
        private bool mEnableFilter;

        public PressureWaveformTableViewModel(PressureWaveform waveform, PressureWaveformScaling scaling)
        {
            Waveform = waveform;
            Scaling = scaling;
            FilterStartAngle = -360.0;
            FilterStopAngle = 360.0;
        }

        public PressureWaveform Waveform { get; private set; }
        public PressureWaveformScaling Scaling { get; private set; }
        public double FilterStartAngle { get; set; }
        public double FilterStopAngle { get; set; }

        public bool EnableFilter
        {
            get { return mEnableFilter; }
            set
            {
                mEnableFilter = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rows"));
            }
        }

        public IEnumerable<Tuple<double, double, double>> Rows
        {
            get
            {
                return Enumerable.Range(0, Waveform.Count)
                    .Select(i => Tuple.Create(Waveform.CrankAngle.ElementAt(i), Waveform.Bar.ElementAt(i), Waveform.ADC.ElementAtOrDefault(i)))
                    .Where(x => !mEnableFilter || (x.Item1 >= FilterStartAngle && x.Item1 <= FilterStopAngle)).ToArray();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
