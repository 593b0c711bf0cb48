/*
 * Describes how a composite settings parameter in a target file differs from its counterpart in an
 * original file, for display and for export. Value1 and Value2 give short text for the target and
 * the original, and fall back to a type placeholder when a parameter has no single text value.
 * Export first checks whether the two parameters are comparable. If they are, it dispatches on the
 * target's runtime type to an array, lookup-table or logic-manager routine. Each routine formats
 * both sides with the formatter's number format and culture, pairs them original-first through
 * CompositeValueFormatter, and makes one render call on the formatter.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;

namespace Obtanix.Settings
{
    public class CompositeValueDifference : IValueDifference
    {
        /// <summary>
        /// Checked before any other case in GetValue, so a hidden parameter of any type shows this
        /// text.
        /// </summary>
        private const string HiddenValue = "<Hidden Parameter>";
        /// <summary>
        /// Keyed by exact runtime type because GetValue looks up param.GetType(). A type not listed
        /// here, including a subclass of a listed one, makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, string> _valueDictionary =
            new Dictionary<Type, string>
            {
                { typeof(ArrayParameter),       "<Array>" },
                { typeof(LookupTableParameter), "<Table>" },
                { typeof(LogicManagerParameter),"<LogicsManager>" }
            };

        /// <summary>
        /// Stores the pair as given with no null check, so a null parameter fails later, when Name,
        /// a value or Export reads it.
        /// </summary>
        public CompositeValueDifference(IParameter targetParameter, IParameter originalParameter)
        {
            TargetParameter = targetParameter;
            OriginalParameter = originalParameter;
        }

        public string Name
        {
            // The name is taken from the target side only.
            get { return TargetParameter.Name.ToString(); }
        }

        public string Value1
        {
            get { return GetValue(TargetParameter); }
        }

        public string Value2
        {
            get { return GetValue(OriginalParameter); }
        }

        public void Export(SettingsFileDifferenceFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            // If the two are not comparable, no element-by-element comparison is tried and the
            // formatter reports a data type difference. If they are comparable, the helpers cast
            // OriginalParameter to the target's type, so it must be of that type or the cast
            // throws InvalidCastException. A comparable target of any other type renders nothing.
            if (TargetParameter.IsComparableTo(OriginalParameter))
            {
                if (TargetParameter is ArrayParameter)
                {
                    ExportArrays(formatter, cultureInfo);
                }
                else if (TargetParameter is LookupTableParameter)
                {
                    ExportLookupTables(formatter, cultureInfo);
                }
                else if (TargetParameter is LogicManagerParameter)
                {
                    ExportLogicManagers(formatter, cultureInfo);
                }
            }
            else
            {
                formatter.RenderCompositeDataTypeDifference(TargetParameter, OriginalParameter, cultureInfo);
            }
        }

        protected IParameter TargetParameter { get; }

        protected IParameter OriginalParameter { get; }

        private String GetValue(IParameter param)
        {
            // The order matters: hidden is tested first, then basic parameters supply their own
            // text, and only the remaining composites fall to the placeholder table. For example,
            // a visible ArrayParameter that is not an IBasicParameter yields "<Array>".
            if (param.IsHidden)
            {
                return HiddenValue;
            }
            if (param is IBasicParameter)
            {
                return ((IBasicParameter)param).TextValue.ToString();
            }
            return _valueDictionary[param.GetType()];
        }

        private void ExportArrays(SettingsFileDifferenceFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            var target = (ArrayParameter)TargetParameter;
            var original = (ArrayParameter)OriginalParameter;
            // Convert receives the original's formatted values first and the target's second.
            // Units are taken from the original only.
            formatter.RenderArrayParameterValueDifference(target.Name, 
                                                          CompositeValueFormatter.Convert(original.FormattedValues(formatter.NumberFormat, cultureInfo), 
                                                                                          target.FormattedValues(formatter.NumberFormat, cultureInfo)), 
                                                          original.Units);
        }

        private void ExportLookupTables(SettingsFileDifferenceFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            var target = (LookupTableParameter)TargetParameter;
            var original = (LookupTableParameter)OriginalParameter;
            // Exactly one index array means a 2D table, mapping input to output. Any other count
            // takes the 3D branch, which reads index arrays 0 and 1, so it needs at least two and
            // ignores any beyond the second.
            if (original.IndexArrays.Length == 1)
            {
                IArrayParameter originalInputArray = original.IndexArrays[0];
                var targetInputArray = target.IndexArrays[0];
                IArrayParameter originalOutputArray = original.OutputArray;
                var targetOutputArray = target.OutputArray;
                // Each pair is original first and target second, as in ExportArrays. The target's
                // index array is read at the same position as the original's.
                var originalInputArrayValues = CompositeValueFormatter.Convert(originalInputArray.FormattedValues(formatter.NumberFormat, cultureInfo), target.IndexArrays[0].FormattedValues(formatter.NumberFormat, cultureInfo));
                var originalOutputArrayValues = CompositeValueFormatter.Convert(originalOutputArray.FormattedValues(formatter.NumberFormat, cultureInfo), targetOutputArray.FormattedValues(formatter.NumberFormat, cultureInfo));
                formatter.Render2DLookupTableParameterValueDifference(original.Name, 
                                                                      originalInputArray.Name,
                                                                      originalInputArrayValues,
                                                                      originalInputArray.Units,
                                                                      originalOutputArray.Name,
                                                                      originalOutputArrayValues,
                                                                      originalOutputArray.Units);
            }
            else
            {
                // The x-prefixed arrays are the original's index arrays and the y-prefixed ones
                // are the target's. zArray is the original output and yzArray the target output.
                IArrayParameter xFirstArray = original.IndexArrays[0];
                IArrayParameter xSecondArray = original.IndexArrays[1];
                IArrayParameter yFirstArray = target.IndexArrays[0];
                IArrayParameter ySecondArray = target.IndexArrays[1];
                IArrayParameter zArray = original.OutputArray;
                IArrayParameter yzArray = target.OutputArray;
                var xFirstArrayValues = CompositeValueFormatter.Convert(xFirstArray.FormattedValues(formatter.NumberFormat, cultureInfo),
                    yFirstArray.FormattedValues(formatter.NumberFormat, cultureInfo));
                var xSecondArrayValues = CompositeValueFormatter.Convert(xSecondArray.FormattedValues(formatter.NumberFormat, cultureInfo),
                    ySecondArray.FormattedValues(formatter.NumberFormat, cultureInfo));
                var zArrayValues = CompositeValueFormatter.Convert(zArray.FormattedValues(formatter.NumberFormat, cultureInfo), 
                    yzArray.FormattedValues(formatter.NumberFormat, cultureInfo));
                formatter.Render3DLookupTableParameterValueDifference(original.Name,
                                                                      xFirstArray.Name,
                                                                      xSecondArray.Name,
                                                                      original.OutputArray.Name,
                                                                      xFirstArrayValues,
                                                                      xFirstArray.Units,
                                                                      xSecondArrayValues,
                                                                      xSecondArray.Units,
                                                                      zArrayValues,
                                                                      yzArray.Units);
            }
        }
        
        private void ExportLogicManagers(SettingsFileDifferenceFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            var target = (LogicManagerParameter)TargetParameter;
            var original = (LogicManagerParameter)OriginalParameter;
            var originalValue = original.Value;
            var targetValue = target.Value;
            // All five pairs are built original first, target second: the overall value, the
            // delay-on and delay-off labels from each descriptor, and the delay-on and delay-off
            // values formatted with the formatter's number format and culture. The delay unit
            // comes from the original descriptor alone.
            var value = new CompositeValueFormatter(original.Value.ToString(), target.Value.ToString());
            var delayOn = new CompositeValueFormatter(original.Descriptor.DelayOnText, target.Descriptor.DelayOnText);
            var delayOnValue = new CompositeValueFormatter(originalValue.DelayOnAsString(formatter.NumberFormat, cultureInfo), 
                                                           targetValue.DelayOnAsString(formatter.NumberFormat, cultureInfo));
            var delayOff = new CompositeValueFormatter(original.Descriptor.DelayOffText, target.Descriptor.DelayOffText);
            var delayOffValue = new CompositeValueFormatter(originalValue.DelayOffAsString(formatter.NumberFormat, cultureInfo),
                                                            targetValue.DelayOffAsString(formatter.NumberFormat, cultureInfo));
            formatter.RenderLogicManagerParameterValueDifference(original.Name, value, delayOn, delayOnValue, delayOff, delayOffValue, original.Descriptor.DelayUnits);
        }
    }
}
