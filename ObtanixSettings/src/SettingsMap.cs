/*
 * Maps one setting from a source parameter name to a different target name. It captures the source
 * value at construction and writes it into a settings file under the target descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public class SettingsMap
    {
        private const string MapItemString = "{0} --> {1}";

        public SettingsMap(NameDifference sourceNameDifference, NameDifference targetNameDifference)
        {
            SourceSettingNameDifference = sourceNameDifference;
            TargetSettingNameDifference = targetNameDifference;

            Value = SourceSettingNameDifference.Value;
        }

        public string MapString
        {
            get
            {
                // Produces "original --> target" from the names of the two descriptors.
                return string.Format(MapItemString, OriginalParameterDescriptor.Name.ToString(), TargetParameterDescriptor.Name.ToString());
            }
        }

        public TextValue Value
        {
            get;
            private set;
        }

        public IParameterDescriptor OriginalParameterDescriptor
        {
            get
            {
                return SourceSettingNameDifference.Descriptor;
            }
        }

        public IParameterDescriptor TargetParameterDescriptor
        {
            get
            {
                return TargetSettingNameDifference.Descriptor;
            }
        }

        public NameDifference SourceSettingNameDifference
        {
            get;
            private set;
        }

        public NameDifference TargetSettingNameDifference
        {
            get;
            private set;
        }

        /// <summary>
        /// A map is valid only when the target is a concrete ParameterDescriptor whose data type
        /// can parse the original value; any other descriptor kind fails the test.
        /// </summary>
        public static bool IsValidMap(TextValue originalValue, IParameterDescriptor targetParameterDescriptor)
        {
            return (targetParameterDescriptor is ParameterDescriptor)
                    && (targetParameterDescriptor as ParameterDescriptor).DataTypeDescriptor.CanParse(originalValue);
        }
        
        public void MapValue(SettingsFile settingsFile, ISidDocument sidDocument)
        {
            // Targets that are not a ParameterDescriptor add nothing to the settings file.
            if(TargetParameterDescriptor is ParameterDescriptor)
            {
                settingsFile.AddSetting(TargetParameterDescriptor as ParameterDescriptor, Value, sidDocument);
            }
        }
    }
}
