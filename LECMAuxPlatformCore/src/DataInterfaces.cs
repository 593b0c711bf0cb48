// Data interfaces of the LECM Aux platform: named data items bound by name to the XCP variables of the selected ASAP device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Extensions;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.ViewModels;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Interfaces;

namespace LECMAuxPlatform.Core.Models
{
    public sealed class DataItem : IDataItem
    {
        private IConvertible mValue;

        public DataItem(string name, DataItemValueUpdateType updateType = DataItemValueUpdateType.Upload)
        {
            Name = name;
            UpdateType = updateType;
        }

        public string Name { get; private set; }
        public IXCPVariable Variable { get; private set; }
        public DataItemValueUpdateType UpdateType { get; private set; }
        public bool IsDataValid { get; private set; }
        public IConvertible Value { get { return mValue; } }

        /// <summary>
        /// 015's converters give every scalar as a double; an unconverted one is kept in its variable's
        /// own type (float for FLOAT32_IEEE, uint for ULONG …), and a float one stays a float after its
        /// conversion too: the types its readers unbox.
        /// </summary>
        public void UpdateValue(IConvertible value)
        {
            IXCPValueConverter converter = Variable?.Converter;
            if (value is double && (converter?.Type == TypeCode.Single || (converter as XCPMeasurementValueConverter)?.ConversionType == CONVERSION_TYPE.NONE || (converter as XCPCharacteristicValueConverter)?.ConversionType == CONVERSION_TYPE.NONE))
                value = (IConvertible)Convert.ChangeType(value, converter.Type);
            mValue = value;
            IsDataValid = value != null;
        }

        public void ResetValue()
        {
            mValue = null;
            IsDataValid = false;
        }

        public bool Bind(ASAPDevice device)
        {
            ResetValue();
            Variable = null;
            if (device == null)
                return false;
            if (device.Measurements != null && device.Measurements.TryGetValue(Name, out Measurement measurement))
                Variable = measurement;
            else if (device.Characteristics != null && device.Characteristics.TryGetValue(Name, out Characteristic characteristic))
                Variable = characteristic as IXCPVariable;
            return Variable != null;
        }
    }

    /// <summary>
    /// Every public IDataItem property of a derived model is created from its own name; names given as
    /// download items are control values written to the control and are not part of an event upload.
    /// </summary>
    public abstract class DataInterfaceModel
    {
        private readonly List<DataItem> mItems = new List<DataItem>();

        protected DataInterfaceModel(string prefix, params string[] downloadItems)
        {
            foreach (PropertyInfo property in GetType().GetProperties().Where(x => x.PropertyType == typeof(IDataItem) && x.CanWrite))
            {
                var item = new DataItem(prefix + property.Name, downloadItems.Contains(property.Name) ? DataItemValueUpdateType.Download : DataItemValueUpdateType.Upload);
                property.SetValue(this, item);
                mItems.Add(item);
            }
        }

        public IEnumerable<IDataItem> GetDataItems() { return mItems; }

        public void ResetData()
        {
            foreach (var item in mItems)
                item.ResetValue();
        }

        internal bool Bind(ASAPDevice device)
        {
            bool all = true;
            foreach (var item in mItems)
                all &= item.Bind(device);
            return all;
        }
    }

    public abstract class DataInterface<TModel> where TModel : DataInterfaceModel
    {
        private DataInterfaceStatus mStatus = DataInterfaceStatus.NotSupported;

        protected DataInterface(TModel model) { Model = model; }

        public TModel Model { get; private set; }

        public DataInterfaceStatus DataInterfaceStatus
        {
            get { return mStatus; }
            private set
            {
                mStatus = value;
                DataInterfaceStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler DataInterfaceStatusChanged;
        public event EventHandler NewDataAvailable;
        public event EventHandler DataReset;

        public virtual void Bind(ASAPDevice device)
        {
            DataInterfaceStatus = Model.Bind(device) ? DataInterfaceStatus.Supported : DataInterfaceStatus.NotSupported;
        }

        public void RaiseNewDataAvailable() { NewDataAvailable?.Invoke(this, EventArgs.Empty); }

        public void Reset()
        {
            Model.ResetData();
            DataReset?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class EngineConfigurationDataModel : DataInterfaceModel
    {
        public EngineConfigurationDataModel() : base("") { }
        public IDataItem NumberOfCylinders { get; set; }
    }

    public sealed class EngineConfigurationDataInterface : DataInterface<EngineConfigurationDataModel>
    {
        public EngineConfigurationDataInterface() : base(new EngineConfigurationDataModel()) { }

        /// <summary>Cylinders 1..N, N read from the control; none while the count is unknown.</summary>
        public IEnumerable<CylinderViewModel> SupportedCylinders
        {
            get
            {
                int count = Model.NumberOfCylinders.IsDataValid ? Model.NumberOfCylinders.Value.ToInt32(null) : 0;
                if (mCylinders.Count != count)
                    mCylinders = Enumerable.Range(1, Math.Max(count, 0)).Select(x => new CylinderViewModel(x, true)).ToList();
                return mCylinders;
            }
        }

        private List<CylinderViewModel> mCylinders = new List<CylinderViewModel>();
    }

    public sealed class EncoderDataModel : DataInterfaceModel
    {
        public EncoderDataModel() : base("Encoder") { }
        public IDataItem AverageSpeed { get; set; }
    }

    public sealed class EncoderDataInterface : DataInterface<EncoderDataModel>
    {
        public EncoderDataInterface() : base(new EncoderDataModel()) { }
    }

    public sealed class RTCDCDataModel : DataInterfaceModel
    {
        public RTCDCDataModel() : base("RTCDC", nameof(VisualizationState), nameof(ResetCycleCounter), nameof(CylinderSelect), nameof(CombustionMetricConditonal), nameof(CombustionMetricConditonalValue)) { }
        public IDataItem VisualizationState { get; set; }
        public IDataItem ResetCycleCounter { get; set; }
        public IDataItem CylinderSelect { get; set; }
        public IDataItem CombustionMetricConditonal { get; set; }
        public IDataItem CombustionMetricConditonalValue { get; set; }
        public IDataItem CycleNumber { get; set; }
        public IDataItem SOC { get; set; }
        public IDataItem CA10 { get; set; }
        public IDataItem CAx1 { get; set; }
        public IDataItem CA50 { get; set; }
        public IDataItem CAx2 { get; set; }
        public IDataItem CA90 { get; set; }
        public IDataItem BurnDuration { get; set; }
        public IDataItem HRRMax { get; set; }
        public IDataItem HRRMaxCrankAngle { get; set; }
        public IDataItem IMEPGross { get; set; }
        public IDataItem IMEPNet { get; set; }
        public IDataItem PeakPressure { get; set; }
        public IDataItem PeakPressureCrankAngle { get; set; }
        public IDataItem PMEP { get; set; }
        public IDataItem RateOfPressureRise { get; set; }
        public IDataItem CompressionGamma { get; set; }
        public IDataItem ExpansionGamma { get; set; }
        public IDataItem KnockIntensity { get; set; }
        public IDataItem KnockMaxPressure { get; set; }
        public IDataItem KnockMaxRipple { get; set; }
        public IDataItem KnockRippleSum { get; set; }
        public IDataItem CombustionIntensity { get; set; }
        public IDataItem HRSlopeChange { get; set; }
        public IDataItem AverageSpeed { get; set; }
        public IDataItem MAP { get; set; }
        public IDataItem CumulativeHR { get; set; }
        public IDataItem MisfireStatus { get; set; }
        public IDataItem LatefireStatus { get; set; }
        public IDataItem FullCycleCrankAngleVector { get; set; }
        public IDataItem FullCycleVolumeVector { get; set; }
        public IDataItem FullCycleCylinderPressureVector { get; set; }
        public IDataItem CompressionGammaPin1Index { get; set; }
        public IDataItem CompressionGammaPin2Index { get; set; }
        public IDataItem CombustionGammaPin1Index { get; set; }
        public IDataItem CombustionGammaPin2Index { get; set; }
        public IDataItem MotoredPressureCrankAngleVector { get; set; }
        public IDataItem MotoredPressureVector { get; set; }
        public IDataItem MotoredPegAngle { get; set; }
        public IDataItem HeatReleaseCrankAngleVector { get; set; }
        public IDataItem HeatReleaseVector { get; set; }
        public IDataItem IntegratedHeatReleaseVector { get; set; }
        public IDataItem NormalizedHeatReleaseVector { get; set; }
    }

    public sealed class RTCDCDataInterface : DataInterface<RTCDCDataModel>
    {
        public RTCDCDataInterface() : base(new RTCDCDataModel()) { }
        public float[] FullCycleCrankAngleVector { get { return Model.FullCycleCrankAngleVector.ToSingleArray(); } }
        public float[] FullCycleVolumeVector { get { return Model.FullCycleVolumeVector.ToSingleArray(); } }
        public float[] MotoredPressureCrankAngleVector { get { return Model.MotoredPressureCrankAngleVector.ToSingleArray(); } }
        public float[] HeatReleaseCrankAngleVector { get { return Model.HeatReleaseCrankAngleVector.ToSingleArray(); } }
    }

    public sealed class RTCDCDemoDataModel : DataInterfaceModel
    {
        public RTCDCDemoDataModel() : base("RTCDCDemo", nameof(ADCVector), nameof(EnableDemoMode), nameof(ResetDemoModeWatchdog)) { }
        public IDataItem ADCVector { get; set; }
        public IDataItem EnableDemoMode { get; set; }
        public IDataItem ResetDemoModeWatchdog { get; set; }
    }

    public sealed class RTCDCDemoDataInterface : DataInterface<RTCDCDemoDataModel>
    {
        public RTCDCDemoDataInterface() : base(new RTCDCDemoDataModel()) { }
    }

    public sealed class KnockDataModel : DataInterfaceModel
    {
        public KnockDataModel() : base("Knock", nameof(WindowVisualizationState), nameof(ResetWindowEventCounter), nameof(KnockWindowSelect)) { }
        public IDataItem WindowVisualizationState { get; set; }
        public IDataItem ResetWindowEventCounter { get; set; }
        public IDataItem KnockWindowSelect { get; set; }
        public IDataItem KnockWindowEventNumber { get; set; }
        public IDataItem KnockWindowSensorNumber { get; set; }
        public IDataItem KnockWindowNumberOfSamples { get; set; }
        public IDataItem KnockWindowStartAngle { get; set; }
        public IDataItem KnockWindowStopAngle { get; set; }
        public IDataItem SamplingFrequencyHz { get; set; }
        public IDataItem KnockWindowIntegral { get; set; }
        public IDataItem KnockWindowMean { get; set; }
        public IDataItem KnockWindowPeak { get; set; }
        public IDataItem KnockWindowKnockRatio { get; set; }
        public IDataItem KnockWindowKnockSaturation { get; set; }
        public IDataItem KnockWindowSampledSignal { get; set; }
        public IDataItem KnockWindowFFT { get; set; }
        public IDataItem KnockWindowFrequencies { get; set; }
    }

    public sealed class KnockReferenceDataModel : DataInterfaceModel
    {
        public KnockReferenceDataModel() : base("Knock", nameof(ReferenceWindowVisualizationState), nameof(ResetReferenceWindowEventCounter), nameof(KnockReferenceWindowSelect)) { }
        public IDataItem ReferenceWindowVisualizationState { get; set; }
        public IDataItem ResetReferenceWindowEventCounter { get; set; }
        public IDataItem KnockReferenceWindowSelect { get; set; }
        public IDataItem KnockReferenceWindowStartAngle { get; set; }
        public IDataItem KnockReferenceWindowSampledSignal { get; set; }
        public IDataItem KnockReferenceWindowFFT { get; set; }
        public IDataItem KnockReferenceWindowFrequencies { get; set; }
    }

    public abstract class KnockWindowDataInterface<TModel> : DataInterface<TModel> where TModel : DataInterfaceModel
    {
        protected KnockWindowDataInterface(TModel model) : base(model) { }

        /// <summary>Off and one window per knock window of the control.</summary>
        public IEnumerable<KnockWindowViewModel> KnockWindows { get; } =
            Enum.GetValues(typeof(KnockWindowSelect)).Cast<KnockWindowSelect>().Select(x => new KnockWindowViewModel(x)).ToArray();
    }

    public sealed class KnockDataInterface : KnockWindowDataInterface<KnockDataModel>
    {
        public KnockDataInterface() : base(new KnockDataModel()) { }
    }

    public sealed class KnockReferenceDataInterface : KnockWindowDataInterface<KnockReferenceDataModel>
    {
        public KnockReferenceDataInterface() : base(new KnockReferenceDataModel()) { }
    }

    public sealed class KnockConfigurationDataModel : DataInterfaceModel
    {
        public KnockConfigurationDataModel() : base("Knock", nameof(KnockSpectrumViewStartFrequency)) { }
        public IDataItem KnockSpectrumViewStartFrequency { get; set; }
        public IDataItem KnockSpectrumNumberOfBands { get; set; }
        public IDataItem KnockSpectrumBand1 { get; set; }
        public IDataItem KnockSpectrumBand2 { get; set; }
        public IDataItem KnockSpectrumBand3 { get; set; }
        public IDataItem KnockSpectrumBand4 { get; set; }
        public IDataItem KnockSpectrumBand5 { get; set; }
    }

    public sealed class KnockConfigurationDataInterface : DataInterface<KnockConfigurationDataModel>
    {
        public KnockConfigurationDataInterface() : base(new KnockConfigurationDataModel()) { }
    }

    /// <summary>The cyclic combustion metrics of one cylinder, as published per cycle by the control.</summary>
    public sealed class RTCDCCylinderCyclicRegionDataModel : DataInterfaceModel
    {
        public RTCDCCylinderCyclicRegionDataModel(int cylinder) : base(string.Format("RTCDCCyl{0}", cylinder)) { }
        public IDataItem CycleNumber { get; set; }
        public IDataItem PressureSensorStatus { get; set; }
        public IDataItem SOC { get; set; }
        public IDataItem CA10 { get; set; }
        public IDataItem CAx1 { get; set; }
        public IDataItem CA50 { get; set; }
        public IDataItem CAx2 { get; set; }
        public IDataItem CA90 { get; set; }
        public IDataItem BurnDuration { get; set; }
        public IDataItem PeakPressure { get; set; }
        public IDataItem PeakPressureCrankAngle { get; set; }
        public IDataItem RateOfPressureRise { get; set; }
        public IDataItem IMEPGross { get; set; }
        public IDataItem IMEPNet { get; set; }
        public IDataItem PMEP { get; set; }
        public IDataItem HRRMax { get; set; }
        public IDataItem HRRMaxCrankAngle { get; set; }
        public IDataItem CompressionGamma { get; set; }
        public IDataItem ExpansionGamma { get; set; }
        public IDataItem KnockIntensity { get; set; }
        public IDataItem CombustionIntensity { get; set; }
    }

    public sealed class RTCDCCylinderCyclicRegionDataInterface : DataInterface<RTCDCCylinderCyclicRegionDataModel>
    {
        public RTCDCCylinderCyclicRegionDataInterface(int cylinder) : base(new RTCDCCylinderCyclicRegionDataModel(cylinder)) { Cylinder = cylinder; }

        public int Cylinder { get; private set; }

        public IDataItem PressureSensorStatus { get { return Model.PressureSensorStatus; } }

        public IDataItem this[CombustionMetric metric]
        {
            get { return (IDataItem)typeof(RTCDCCylinderCyclicRegionDataModel).GetProperty(metric.ToString()).GetValue(Model); }
        }

        /// <summary>The metric's value, or null while it holds no valid value.</summary>
        public double? GetMetric(CombustionMetric metric)
        {
            IDataItem item = this[metric];
            return item.IsDataValid ? item.Value.ToDouble(null) : (double?)null;
        }
    }

    public sealed class KnockCylinderIntensityData
    {
        public KnockCylinderIntensityData(int cylinder, IDataItem intensity)
        {
            Cylinder = cylinder;
            KnockIntensity = intensity;
        }

        public int Cylinder { get; private set; }
        public IDataItem KnockIntensity { get; private set; }
    }

    /// <summary>The knock intensities of eight consecutive cylinders, starting at the region's first cylinder.</summary>
    public sealed class KnockCylinderIntensityRegionDataModel : DataInterfaceModel
    {
        public KnockCylinderIntensityRegionDataModel(int region) : base(string.Format("KnockRegion{0}", region)) { }
        public IDataItem EventNumber { get; set; }
        public IDataItem Intensity1 { get; set; }
        public IDataItem Intensity2 { get; set; }
        public IDataItem Intensity3 { get; set; }
        public IDataItem Intensity4 { get; set; }
        public IDataItem Intensity5 { get; set; }
        public IDataItem Intensity6 { get; set; }
        public IDataItem Intensity7 { get; set; }
        public IDataItem Intensity8 { get; set; }
    }

    public sealed class KnockCylinderIntensityRegionDataInterface : DataInterface<KnockCylinderIntensityRegionDataModel>
    {
        public KnockCylinderIntensityRegionDataInterface(int region) : base(new KnockCylinderIntensityRegionDataModel(region))
        {
            int first = region * 8 + 1;
            IDataItem[] intensities = { Model.Intensity1, Model.Intensity2, Model.Intensity3, Model.Intensity4, Model.Intensity5, Model.Intensity6, Model.Intensity7, Model.Intensity8 };
            Data = intensities.Select((x, i) => new KnockCylinderIntensityData(first + i, x)).ToArray();
        }

        public KnockCylinderIntensityData[] Data { get; private set; }
        public KnockCylinderIntensityData Data1 { get { return Data[0]; } }
        public KnockCylinderIntensityData Data8 { get { return Data[7]; } }
    }

    /// <summary>
    /// All data interfaces of one control. Binding to a device marks each interface supported when
    /// every one of its items is found in the device's database.
    /// </summary>
    public sealed class LECMAuxModel
    {
        public const int MAX_CYLINDERS = 20;

        public LECMAuxModel()
        {
            EngineConfigurationDataInterface = new EngineConfigurationDataInterface();
            EncoderDataInterface = new EncoderDataInterface();
            RTCDCDataInterface = new RTCDCDataInterface();
            RTCDCDemoDataInterface = new RTCDCDemoDataInterface();
            KnockDataInterface = new KnockDataInterface();
            KnockReferenceDataInterface = new KnockReferenceDataInterface();
            KnockConfigurationDataInterface = new KnockConfigurationDataInterface();
            RTCDCCylinderCyclicDataInterfaces = Enumerable.Range(1, MAX_CYLINDERS).Select(x => new RTCDCCylinderCyclicRegionDataInterface(x)).ToArray();
            KnockRatioDataInterfaces = Enumerable.Range(0, (MAX_CYLINDERS + 7) / 8).Select(x => new KnockCylinderIntensityRegionDataInterface(x)).ToArray();
        }

        public EngineConfigurationDataInterface EngineConfigurationDataInterface { get; private set; }
        public EncoderDataInterface EncoderDataInterface { get; private set; }
        public RTCDCDataInterface RTCDCDataInterface { get; private set; }
        public RTCDCDemoDataInterface RTCDCDemoDataInterface { get; private set; }
        public KnockDataInterface KnockDataInterface { get; private set; }
        public KnockReferenceDataInterface KnockReferenceDataInterface { get; private set; }
        public KnockConfigurationDataInterface KnockConfigurationDataInterface { get; private set; }
        public IEnumerable<RTCDCCylinderCyclicRegionDataInterface> RTCDCCylinderCyclicDataInterfaces { get; private set; }
        public IEnumerable<KnockCylinderIntensityRegionDataInterface> KnockRatioDataInterfaces { get; private set; }

        public bool IsApplicationIdentifierConflicted { get; set; }

        public void Bind(ASAPDevice device)
        {
            EngineConfigurationDataInterface.Bind(device);
            EncoderDataInterface.Bind(device);
            RTCDCDataInterface.Bind(device);
            RTCDCDemoDataInterface.Bind(device);
            KnockDataInterface.Bind(device);
            KnockReferenceDataInterface.Bind(device);
            KnockConfigurationDataInterface.Bind(device);
            foreach (var dataInterface in RTCDCCylinderCyclicDataInterfaces)
                dataInterface.Bind(device);
            foreach (var dataInterface in KnockRatioDataInterfaces)
                dataInterface.Bind(device);
        }
    }
}
