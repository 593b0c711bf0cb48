// The program's saved settings (theme, caching, connection and view choices), kept per user by ApplicationSettingsBase.
using System.Collections.Specialized;
using System.Configuration;

namespace LECMAuxKnockRTCDC.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string AppTheme { get { return (string)this["AppTheme"]; } set { this["AppTheme"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsCachingEnabled { get { return (bool)this["IsCachingEnabled"]; } set { this["IsCachingEnabled"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseDefaultSecurityLibrary { get { return (bool)this["UseDefaultSecurityLibrary"]; } set { this["UseDefaultSecurityLibrary"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Password { get { return (string)this["Password"]; } set { this["Password"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedDeviceName { get { return (string)this["SelectedDeviceName"]; } set { this["SelectedDeviceName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedXCPKvaserChannel { get { return (string)this["SelectedXCPKvaserChannel"]; } set { this["SelectedXCPKvaserChannel"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool InitializeAccess { get { return (bool)this["InitializeAccess"]; } set { this["InitializeAccess"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Baud500K")]
        public string BaudRate { get { return (string)this["BaudRate"]; } set { this["BaudRate"] = value; } }

        [UserScopedSetting]
        public StringCollection MonitoredKvaserChannels { get { return (StringCollection)this["MonitoredKvaserChannels"]; } set { this["MonitoredKvaserChannels"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AttemptReconnectOnLoss { get { return (bool)this["AttemptReconnectOnLoss"]; } set { this["AttemptReconnectOnLoss"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseDefaultIdentifiers { get { return (bool)this["UseDefaultIdentifiers"]; } set { this["UseDefaultIdentifiers"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int CustomCommandIdentifier { get { return (int)this["CustomCommandIdentifier"]; } set { this["CustomCommandIdentifier"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomCommandIdentifierIsExtended { get { return (bool)this["CustomCommandIdentifierIsExtended"]; } set { this["CustomCommandIdentifierIsExtended"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int CustomResponseIdentifier { get { return (int)this["CustomResponseIdentifier"]; } set { this["CustomResponseIdentifier"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomResponseIdentifierIsExtended { get { return (bool)this["CustomResponseIdentifierIsExtended"]; } set { this["CustomResponseIdentifierIsExtended"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public int OverviewRecorderCapacity { get { return (int)this["OverviewRecorderCapacity"]; } set { this["OverviewRecorderCapacity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public int MonitorRecorderCapacity { get { return (int)this["MonitorRecorderCapacity"]; } set { this["MonitorRecorderCapacity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedOverviewUserView { get { return (string)this["SelectedOverviewUserView"]; } set { this["SelectedOverviewUserView"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedMonitorUserView { get { return (string)this["SelectedMonitorUserView"]; } set { this["SelectedMonitorUserView"] = value; } }
    }
}
