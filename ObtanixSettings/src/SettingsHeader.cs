// The header written before the settings of a settings file.
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// What a settings file says about itself: the SID it was made for, its notes and the message shown
    /// before it is loaded. Read on its own so a file can be checked without reading its settings.
    /// </summary>
    [Serializable]
    public class SettingsHeader
    {
        public SettingsHeader(string sidSpecification, ApplicationIdentifier sidIdentifier, string applicationDescription)
        {
            SidSpecification = sidSpecification;
            SidIdentifier = sidIdentifier;
            ApplicationDescription = applicationDescription;
        }

        public string SidSpecification { get; set; }
        public ApplicationIdentifier SidIdentifier { get; set; }
        public string ApplicationDescription { get; set; }
        public bool StrictSpecificationCompatibility { get; set; }
        public bool PartialSettingsCreationAllowed { get; set; }
        public bool IsPartial { get; set; }
        public string LoadMessage { get; set; }
        public bool ShowLoadMessageAsWarning { get; set; }
        public string Notes { get; set; }

        public void RenderHeader(string title, IExportFormatter formatter, string additionalText)
        {
            var keyValuePairs = new string[2, 4];
            keyValuePairs[0, 0] = "Date:";
            keyValuePairs[1, 0] = DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo);
            keyValuePairs[0, 1] = "Application:";
            keyValuePairs[1, 1] = ApplicationDescription;
            keyValuePairs[0, 2] = "SID File Name:";
            keyValuePairs[1, 2] = SidIdentifier == null ? string.Empty : SidIdentifier.AsFilename;
            keyValuePairs[0, 3] = "Notes:";
            keyValuePairs[1, 3] = Notes;
            formatter.RenderHeader(title, keyValuePairs, additionalText);
        }
    }
}
