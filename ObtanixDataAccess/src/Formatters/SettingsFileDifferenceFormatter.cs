// Plain-text listing of the differences between two settings files.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// A value as it is in the original file and in the target file.
    /// </summary>
    public class CompositeValueFormatter
    {
        public CompositeValueFormatter(string originalValue, string targetValue)
        {
            OriginalValue = originalValue;
            TargetValue = targetValue;
        }

        public string OriginalValue { get; private set; }
        public string TargetValue { get; private set; }
        public bool IsDifferent { get { return OriginalValue != TargetValue; } }

        /// <summary>
        /// Pairs the elements of two arrays by position; the shorter one is padded with empty values.
        /// </summary>
        public static CompositeValueFormatter[] Convert(string[] originalValues, string[] targetValues)
        {
            int count = Math.Max(originalValues.Length, targetValues.Length);
            return Enumerable.Range(0, count)
                .Select(i => new CompositeValueFormatter(i < originalValues.Length ? originalValues[i] : string.Empty,
                                                         i < targetValues.Length ? targetValues[i] : string.Empty))
                .ToArray();
        }

        public override string ToString()
        {
            return IsDifferent ? OriginalValue + " -> " + TargetValue : OriginalValue;
        }
    }

    /// <summary>
    /// Writes one line per difference: the parameter name, then original and target values.
    /// </summary>
    public class SettingsFileDifferenceFormatter
    {
        private readonly TextWriter _writer;

        public SettingsFileDifferenceFormatter(TextWriter writer, string numberFormat)
        {
            _writer = writer;
            NumberFormat = numberFormat;
        }

        public string NumberFormat { get; private set; }

        public void RenderNameDifference(ParameterName name, string otherFileName)
        {
            _writer.WriteLine("{0}: not in {1}", name.DisplayName, otherFileName);
        }

        public void RenderCompositeDataTypeDifference(IParameter target, IParameter original, CultureInfo cultureInfo)
        {
            _writer.WriteLine("{0}: the data types differ", original.Name.DisplayName);
        }

        public void RenderBasicParameterValueDifference(ParameterName name, CompositeValueFormatter value, string units)
        {
            _writer.WriteLine("{0} [{1}]: {2}", name.DisplayName, units, value);
        }

        public void RenderArrayParameterValueDifference(ParameterName name, CompositeValueFormatter[] values, string units)
        {
            _writer.WriteLine("{0} [{1}]: {2}", name.DisplayName, units, Join(values));
        }

        public void Render2DLookupTableParameterValueDifference(ParameterName name, ParameterName inputName, CompositeValueFormatter[] inputValues,
            string inputUnits, ParameterName outputName, CompositeValueFormatter[] outputValues, string outputUnits)
        {
            _writer.WriteLine("{0}:", name.DisplayName);
            _writer.WriteLine("  {0} [{1}]: {2}", inputName.DisplayName, inputUnits, Join(inputValues));
            _writer.WriteLine("  {0} [{1}]: {2}", outputName.DisplayName, outputUnits, Join(outputValues));
        }

        public void Render3DLookupTableParameterValueDifference(ParameterName name, ParameterName firstIndexName, ParameterName secondIndexName,
            ParameterName outputName, CompositeValueFormatter[] firstIndexValues, string firstIndexUnits, CompositeValueFormatter[] secondIndexValues,
            string secondIndexUnits, CompositeValueFormatter[] outputValues, string outputUnits)
        {
            _writer.WriteLine("{0}:", name.DisplayName);
            _writer.WriteLine("  {0} [{1}]: {2}", firstIndexName.DisplayName, firstIndexUnits, Join(firstIndexValues));
            _writer.WriteLine("  {0} [{1}]: {2}", secondIndexName.DisplayName, secondIndexUnits, Join(secondIndexValues));
            _writer.WriteLine("  {0} [{1}]: {2}", outputName.DisplayName, outputUnits, Join(outputValues));
        }

        public void RenderLogicManagerParameterValueDifference(ParameterName name, CompositeValueFormatter value, CompositeValueFormatter delayOn,
            CompositeValueFormatter delayOnValue, CompositeValueFormatter delayOff, CompositeValueFormatter delayOffValue, string delayUnits)
        {
            _writer.WriteLine("{0}: {1}; {2} {3} {6}; {4} {5} {6}", name.DisplayName, value, delayOn, delayOnValue, delayOff, delayOffValue, delayUnits);
        }

        public void Close()
        {
            _writer.Flush();
        }

        private static string Join(CompositeValueFormatter[] values)
        {
            return string.Join(", ", values.Select(v => v.ToString()).ToArray());
        }
    }
}
