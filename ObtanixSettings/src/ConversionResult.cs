// The outcome of converting a settings file for another SID.
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// The converted settings file and how it differs from the original. Settings of the target SID
    /// left without a value (missing, or not fitting the target's data type) are errors unless the
    /// target SID allows partial settings files, and then warnings; settings of the original with no
    /// place in the target are warnings.
    /// </summary>
    public class ConversionResult
    {
        private readonly bool _allowPartialSettingsCreation;
        private readonly bool _originalIsPartial;

        public ConversionResult(SettingsFile settingsFile, SettingsFileDifference settingsFileDifference,
            bool allowPartialSettingsCreation, bool allowSettingsCreationFromDefaultValues, bool originalIsPartial)
        {
            SettingsFile = settingsFile;
            SettingsFileDifference = settingsFileDifference;
            _allowPartialSettingsCreation = allowPartialSettingsCreation;
            _originalIsPartial = originalIsPartial;
        }

        public SettingsFile SettingsFile { get; private set; }
        public SettingsFileDifference SettingsFileDifference { get; private set; }

        public bool HasMissingTargetSettings
        {
            get { return SettingsFileDifference.HasUnmatchedReferenceSettings; }
        }

        public bool CanCompleteConversion
        {
            get { return !Errors.Any(); }
        }

        public bool HasWarningsOrErrors
        {
            get { return Errors.Any() || Warnings.Any(); }
        }

        public void WriteWarningsAndErrors(IUserMessages userMessages)
        {
            foreach (string error in Errors) userMessages.AddError(error);
            foreach (string warning in Warnings) userMessages.AddWarning(warning);
        }

        /// <summary>
        /// Writes the mapped values into the converted file. True when no target setting is left
        /// without a value.
        /// </summary>
        public bool CompleteConversion(IEnumerable<SettingsMap> mappedSettings, ISidDocument targetSidDocument, string loadMessage, bool showLoadMessageAsWarning)
        {
            if (mappedSettings != null)
            {
                foreach (SettingsMap map in mappedSettings)
                {
                    map.MapValue(SettingsFile, targetSidDocument);
                }
            }
            bool complete = !HasMissingTargetSettings && !UnconvertedSettings.Any();
            SettingsFile.UpdatePartialFlag(_originalIsPartial || !complete, loadMessage, showLoadMessageAsWarning);
            return complete;
        }

        /// <summary>
        /// Gives the target settings still missing their initial values.
        /// </summary>
        public void AddMissingSettingsWithInitialValues(string loadMessage, bool showLoadMessageAsWarning, ISidDocument targetSidDocument)
        {
            List<NameDifference> missing = SettingsFileDifference.UnmatchedReferenceSettings.ToList();
            SettingsFile.AddSettingsWithInitialValues(missing.Select(difference => difference.Descriptor)
                .Concat(UnconvertedSettings.Select(difference => difference.Key)).ToList(), targetSidDocument);
            SettingsFileDifference.RemoveReferenceSettingDifferences(missing);
            bool complete = !UnconvertedSettings.Any()
                && targetSidDocument.Settings.All(setting => SettingsFile.GetIParameter(setting.Name) != null);
            SettingsFile.UpdatePartialFlag(_originalIsPartial || !complete, loadMessage, showLoadMessageAsWarning);
        }

        private IEnumerable<string> MissingTargetSettingMessages
        {
            get
            {
                return SettingsFileDifference.UnmatchedReferenceSettings
                    .Select(difference => string.Format("The setting {0} is not in {1} and is missing from the converted settings.",
                        difference.Name.DisplayName, SettingsFileDifference.ReferenceFileName))
                    .Concat(UnconvertedSettings
                    .Select(difference => string.Format("The setting {0} could not be converted: {1}",
                        difference.Key.IsHidden ? "<Hidden Parameter>" : difference.Key.Name.DisplayName, difference.Value.Message)));
            }
        }

        /// <summary>
        /// Settings whose original value did not fit the target and that are still not in the file.
        /// </summary>
        private IEnumerable<KeyValuePair<IParameterDescriptor, System.Exception>> UnconvertedSettings
        {
            get { return SettingsFileDifference.DataTypeDifferences.Where(difference => SettingsFile.GetIParameter(difference.Key.Name) == null); }
        }

        private IEnumerable<string> Errors
        {
            get { return _allowPartialSettingsCreation ? Enumerable.Empty<string>() : MissingTargetSettingMessages; }
        }

        private IEnumerable<string> Warnings
        {
            get
            {
                IEnumerable<string> dropped = SettingsFileDifference.UnmatchedOtherSettings
                    .Select(difference => string.Format("The setting {0} has no place in {1} and was left out.",
                        difference.Name.DisplayName, SettingsFileDifference.OtherFileName));
                return _allowPartialSettingsCreation ? MissingTargetSettingMessages.Concat(dropped) : dropped;
            }
        }
    }
}
