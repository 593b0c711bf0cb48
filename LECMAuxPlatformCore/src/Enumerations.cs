// Enumerations of the LECM Aux platform library shared by the LECM Aux programs.
namespace LECMAuxPlatform.Core.Enumerations
{
    public enum AppTheme { Light, Dark }

    public enum UserNotificationType { Information, Success, WARNING, ERROR, Danger = ERROR, Error = ERROR }

    public enum DataInterfaceStatus { NotSupported, ACTIVE, Supported = ACTIVE }

    public enum DataItemValueUpdateType { Upload, Background, Download }

    public enum LECMConnectionState { Disconnected, Connecting, Connected }

    public enum KnockWindowSelect { Off, Window1, Window2, Window3, Window4, Window5, Window6, Window7, Window8 }

    public enum DataRecorderState { Stop, Run, Stopped = Stop, Recording = Run }

    public enum RTCDCCombustionMetricConditional : byte { Any, PeakPressureAbove, PeakPressureBelow, CA50Above, CA50Below, IMEPNetAbove, IMEPNetBelow, KnockIntensityAbove }

    public enum CombustionMetric { SOC, CA10, CAx1, CA50, CAx2, CA90, BurnDuration, PeakPressure, PeakPressureCrankAngle, RateOfPressureRise, IMEPGross, IMEPNet, PMEP, HRRMax, HRRMaxCrankAngle, CompressionGamma, ExpansionGamma, KnockIntensity, CombustionIntensity }
}
