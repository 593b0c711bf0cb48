// A basic setting whose value differs between two settings files.
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Value1 is the target (first file's) value, Value2 the original (second file's); a hidden
    /// setting shows neither its name nor its values.
    /// </summary>
    public class BasicValueDifference : IValueDifference
    {
        private const string HiddenValue = "<Hidden Parameter>";
        private readonly IBasicParameter _targetParameter;
        private readonly IBasicParameter _originalParameter;

        public BasicValueDifference(IBasicParameter targetParameter, IBasicParameter originalParameter)
        {
            _targetParameter = targetParameter;
            _originalParameter = originalParameter;
        }

        public string Name
        {
            get { return _targetParameter.IsHidden ? HiddenValue : _targetParameter.Name.ToString(); }
        }

        public string Value1
        {
            get { return GetValue(_targetParameter, null, CultureInfo.CurrentCulture); }
        }

        public string Value2
        {
            get { return GetValue(_originalParameter, null, CultureInfo.CurrentCulture); }
        }

        public void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameterValueDifference(_targetParameter.IsHidden ? new ParameterName(HiddenValue) : _targetParameter.Name,
                new CompositeValueFormatter(GetValue(_originalParameter, formatter.NumberFormat, cultureInfo), GetValue(_targetParameter, formatter.NumberFormat, cultureInfo)),
                _originalParameter.Units);
        }

        private static string GetValue(IBasicParameter parameter, string numberFormat, CultureInfo cultureInfo)
        {
            return parameter.IsHidden ? HiddenValue : parameter.ValueAsString(numberFormat, cultureInfo);
        }
    }
}
