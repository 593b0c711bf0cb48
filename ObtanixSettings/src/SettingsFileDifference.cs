// The differences between two settings files (or a file and its conversion for another SID).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Settings whose values differ, settings found only in the reference file (unmatched other
    /// settings: missing from the other file) or only in the other file (unmatched reference settings),
    /// and settings whose value did not fit the other file's data type. Name differences can be resolved
    /// by mapping one onto the other.
    /// </summary>
    public class SettingsFileDifference
    {
        private readonly List<IValueDifference> _valueDifferences = new List<IValueDifference>();
        private readonly List<NameDifference> _unmatchedOtherSettings = new List<NameDifference>();
        private readonly List<NameDifference> _unmatchedReferenceSettings = new List<NameDifference>();
        private readonly List<KeyValuePair<IParameterDescriptor, Exception>> _dataTypeDifferences = new List<KeyValuePair<IParameterDescriptor, Exception>>();
        private readonly List<SettingsMap> _mappedSettings = new List<SettingsMap>();

        public SettingsFileDifference(string referenceFileName, string otherFileName)
        {
            ReferenceFileName = referenceFileName;
            OtherFileName = otherFileName;
        }

        public string ReferenceFileName { get; private set; }
        public string OtherFileName { get; private set; }

        public ICollection<IValueDifference> ValueDifferences { get { return _valueDifferences; } }

        public IEnumerable<IValueDifference> SortedValueDifferences
        {
            get { return _valueDifferences.OrderBy(difference => difference.Name, StringComparer.CurrentCulture); }
        }

        public IEnumerable<NameDifference> UnmatchedOtherSettings { get { return _unmatchedOtherSettings; } }
        public IEnumerable<NameDifference> UnmatchedReferenceSettings { get { return _unmatchedReferenceSettings; } }
        public bool HasUnmatchedReferenceSettings { get { return _unmatchedReferenceSettings.Count > 0; } }
        public IEnumerable<KeyValuePair<IParameterDescriptor, Exception>> DataTypeDifferences { get { return _dataTypeDifferences; } }
        public IEnumerable<SettingsMap> MappedSettings { get { return _mappedSettings; } }

        public void AddValueDifferences(IEnumerable<IValueDifference> valueDifferences)
        {
            _valueDifferences.AddRange(valueDifferences);
        }

        public void AddOtherSettingDifferences(IEnumerable<NameDifference> nameDifferences)
        {
            _unmatchedOtherSettings.AddRange(nameDifferences);
        }

        public void AddReferenceSettingDifferences(IEnumerable<NameDifference> nameDifferences)
        {
            _unmatchedReferenceSettings.AddRange(nameDifferences);
        }

        /// <summary>
        /// A setting of the other file (e.g. the conversion target) that the reference file has no value for.
        /// </summary>
        public void AddReferenceSettingDifference(IParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value)
        {
            _unmatchedReferenceSettings.Add(new NameDifference(descriptor, value, ReferenceFileName));
        }

        /// <summary>
        /// A setting of the reference file that the other file has no place for.
        /// </summary>
        public void AddOtherSettingDifference(IParameterDescriptor descriptor, TextValue value)
        {
            _unmatchedOtherSettings.Add(new NameDifference(descriptor, value, OtherFileName));
        }

        public void AddDataTypeDifference(IParameterDescriptor descriptor, Exception exception)
        {
            _dataTypeDifferences.Add(new KeyValuePair<IParameterDescriptor, Exception>(descriptor, exception));
        }

        public void ResolveNameDifference(SettingsMap settingsMap)
        {
            _unmatchedOtherSettings.Remove(settingsMap.SourceSettingNameDifference);
            _unmatchedReferenceSettings.Remove(settingsMap.TargetSettingNameDifference);
            _mappedSettings.Add(settingsMap);
        }

        internal void RemoveReferenceSettingDifferences(IEnumerable<NameDifference> nameDifferences)
        {
            foreach (NameDifference difference in nameDifferences) _unmatchedReferenceSettings.Remove(difference);
        }

        public void UnresolveNameDifference(SettingsMap settingsMap)
        {
            _mappedSettings.Remove(settingsMap);
            _unmatchedOtherSettings.Add(settingsMap.SourceSettingNameDifference);
            _unmatchedReferenceSettings.Add(settingsMap.TargetSettingNameDifference);
        }

        /// <summary>
        /// Writes the value differences, then the settings missing from either file, as text.
        /// </summary>
        public void Export(string fileName, string numberFormat)
        {
            using (var writer = new StreamWriter(fileName))
            {
                var formatter = new SettingsFileDifferenceFormatter(writer, numberFormat);
                foreach (IValueDifference difference in SortedValueDifferences)
                {
                    difference.Export(formatter, CultureInfo.CurrentCulture);
                }
                foreach (NameDifference difference in _unmatchedOtherSettings.Concat(_unmatchedReferenceSettings))
                {
                    difference.Export(formatter);
                }
                formatter.Close();
            }
        }
    }
}
