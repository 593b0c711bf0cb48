using System.Collections.ObjectModel;
using System.IO;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Name difference display that maps unresolved settings during settings resolution process.
    /// </summary>
    public class NameDifferencesPanelViewModel
    {
        private readonly ConversionResult _result;

        /// <summary>
        /// Comparison mode: the lists show missing settings, and the rest of the mapping state is
        /// left unset.
        /// </summary>
        public NameDifferencesPanelViewModel(SettingsFileDifference settingsFileDifference)
        {
            SettingNameMappings = new ObservableCollection<SettingsMap>();
            File1DifferenceMessage = string.Format("Missing settings in: {0}", Path.GetFileNameWithoutExtension(settingsFileDifference.OtherFileName));
            File2DifferenceMessage = string.Format("Missing settings in: {0}", Path.GetFileNameWithoutExtension(settingsFileDifference.ReferenceFileName));

            UnresolvedSourceSettings = new ObservableCollection<NameDifference>(settingsFileDifference.UnmatchedOtherSettings);
            UnresolvedTargetSettings = new ObservableCollection<NameDifference>(settingsFileDifference.UnmatchedReferenceSettings);
        }

        /// <summary>
        /// Conversion mode: reuses the comparison setup, then retitles the lists and keeps the
        /// result so mappings can be applied to it.
        /// </summary>
        public NameDifferencesPanelViewModel(ConversionResult result)
            : this(result.SettingsFileDifference)
        {
            File1DifferenceMessage = string.Format("Unresolved settings in: {0}", Path.GetFileNameWithoutExtension(result.SettingsFileDifference.OtherFileName));
            File2DifferenceMessage = string.Format("Unresolved settings in: {0}", Path.GetFileNameWithoutExtension(result.SettingsFileDifference.ReferenceFileName));
            _result = result;
            // Only this constructor sets _result, so the map and unmap methods need a panel built
            // from a ConversionResult.
            SupportsMapping = true;
        }

        public bool SupportsMapping { get; private set; }

        public string File1DifferenceMessage { get; private set; }

        public string File2DifferenceMessage { get; private set; }

        public ObservableCollection<NameDifference> UnresolvedSourceSettings { get; private set; }

        public ObservableCollection<NameDifference> UnresolvedTargetSettings { get; private set; }

        public NameDifference SelectedSourceDifference { get; set; }

        public NameDifference SelectedTargetDifference { get; set; }

        public ObservableCollection<SettingsMap> SettingNameMappings { get; private set; }

        public SettingsMap SelectedSettingNameMapping { get; set; }

        /// <summary>
        /// Checks if a user can map the selected source name difference to the selected target name difference. Only mappings that are also valid can be mapped.
        /// </summary>
        /// <returns>True if the user can map the selected value difference.</returns>
        public bool CanMapSettings()
        {
            // A mapping needs one selection on each side.
            if (SelectedSourceDifference == null || SelectedTargetDifference == null)
                return false;

            // Hidden settings are never mapped, and the source value must be valid for the target
            // descriptor.
            return !SelectedSourceDifference.IsHidden && !SelectedTargetDifference.IsHidden && SettingsMap.IsValidMap(SelectedSourceDifference.Value, SelectedTargetDifference.Descriptor);
        }

        /// <summary>
        /// Mapping for unmatched settings. Selected items in both Differences.
        /// </summary>
        public void MapSettings()
        {
            // The pair moves out of both unresolved lists into the mappings list, and the
            // difference records it, so the lists and the difference stay in step.
            var settingsMap = new SettingsMap(SelectedSourceDifference, SelectedTargetDifference);
            SettingNameMappings.Add(settingsMap);
            UnresolvedSourceSettings.Remove(SelectedSourceDifference);
            UnresolvedTargetSettings.Remove(SelectedTargetDifference);
            _result.SettingsFileDifference.ResolveNameDifference(settingsMap);
        }

        /// <summary>
        /// Checks if the selected name mapping can be unmapped.
        /// </summary>
        /// <returns>True if the selected setting mapping can be unmapped.</returns>
        public bool CanUnmapSettings()
        {
            return SelectedSettingNameMapping != null;
        }

        public void UnmapSettings()
        {
            // Unmapping is the reverse of MapSettings: both sides go back to the unresolved lists
            // before the mapping is removed.
            UnresolvedSourceSettings.Add(SelectedSettingNameMapping.SourceSettingNameDifference);
            UnresolvedTargetSettings.Add(SelectedSettingNameMapping.TargetSettingNameDifference);
            
            _result.SettingsFileDifference.UnresolveNameDifference(SelectedSettingNameMapping);
            // The mapping is removed last because the previous lines still read
            // SelectedSettingNameMapping.
            SettingNameMappings.Remove(SelectedSettingNameMapping);
        }
    }

}
