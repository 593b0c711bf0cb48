/*
 * Holds a preserve-settings flag that starts false and copies each assignment into the
 * application-wide option, with true mapping to Preserve and false to Overwrite.
 */
namespace Obtanix.ToolKit.Wizard
{
    internal class PreserveSettingsViewModel
    {
        /// <summary>
        /// Starts false without reading the global option, so the two may disagree until the first
        /// set.
        /// </summary>
        private bool _preserveDeviceSettings = false;

        public bool PreserveSettings
        {
            get
            {
                return _preserveDeviceSettings;
            }
            set
            {
                _preserveDeviceSettings = value;
                // Every set writes through to the application-wide option. False selects Default.
                ApplicationProperties.Singleton.PreserveDeviceSettings = (_preserveDeviceSettings ? ApplicationProperties.SettingsPreservationOption.Preserve : ApplicationProperties.SettingsPreservationOption.Overwrite);
            }
        }
    }
}
