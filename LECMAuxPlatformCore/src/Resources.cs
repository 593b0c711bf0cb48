// Resources shipped in the LECM Aux platform assembly: built-in user views and demo waveforms.
using System.IO;

namespace LECMAuxPlatform.Core.Resources
{
    public static class ResourceItems
    {
        public const string OverviewUserView_HighEngineLoad_xml = "OverviewUserView_HighEngineLoad.xml";
        public const string OverviewUserView_MidEngineLoad_xml = "OverviewUserView_MidEngineLoad.xml";
        public const string OverviewUserView_LowEngineLoad_xml = "OverviewUserView_LowEngineLoad.xml";
        public const string MonitorUserView_MinCylPress_xml = "MonitorUserView_MinCylPress.xml";
        public const string MonitorUserView_Thresholds_xml = "MonitorUserView_Thresholds.xml";
        public const string MonitorUserView_KnockStatusStatisticTables_xml = "MonitorUserView_KnockStatusStatisticTables.xml";
        public const string MonitorUserView_HealthStatus_xml = "MonitorUserView_HealthStatus.xml";
        public const string DefaultPressureWaveforms_xml = "DefaultPressureWaveforms.xml";
        public const string DEFAULT_XCP_SECURITY_LIBRARY = "DefaultXCPSecurityLibrary.dll";
    }

    public static class LECMAuxResourceManager
    {
        /// <summary>The named resource of this assembly; a resource the build does not hold throws FileNotFoundException.</summary>
        public static Stream GetResourceStream(string item)
        {
            Stream stream = typeof(LECMAuxResourceManager).Assembly.GetManifestResourceStream("LECMAuxPlatform.Core.Resources." + item);
            if (stream == null)
                throw new FileNotFoundException(string.Format("Resource '{0}' is not part of this build.", item), item);
            return stream;
        }
    }
}
