/*
 * Describes one parameter for a name-based difference against another settings file. It holds the
 * parameter's descriptor and a display value. Either constructor picks that value by parameter
 * kind: hidden parameters show a question mark, and arrays, lookup tables and logic managers show
 * fixed placeholder text. Basic values show their own text, and structures show nothing. Export
 * passes only the display name and the other file's name to the formatter, so Value is for callers
 * rather than for export.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings {
	public class NameDifference {
	    /// <summary>
	    /// Returned by Name in place of the real name whenever the descriptor is hidden.
	    /// </summary>
	    private const string HiddenParamString = "<Hidden Parameter>";
	    private TextValue LogicManagerValue = new TextValue("<LogicsManager>");
	    private TextValue ArrayString = new TextValue("<Array>");
	    private TextValue LookupTableString = new TextValue("<Table>");
	    private readonly string _otherFileName;
	    private TextValue HiddenParamValue = new TextValue("?");


		public NameDifference(IParameter parameter, string otherFileName) {
			_otherFileName = otherFileName;
			if (parameter is IBasicParameter) {
				 var basicParameter = (IBasicParameter)parameter;
				Descriptor = basicParameter.Descriptor;
				// Hidden is checked before valued, so a hidden parameter always shows the question
				// mark; an unvalued basic parameter leaves Value null.
				Value = parameter.IsHidden ? HiddenParamValue: parameter.IsValued ? basicParameter.TextValue : null;
			}
			else if (parameter is ArrayParameter) {
				var arrayParameter = (ArrayParameter)parameter;
				Descriptor = arrayParameter.Descriptor;
				Value = arrayParameter.IsHidden ? HiddenParamValue : ArrayString;
			}
			else if (parameter is LookupTableParameter) {
				var tableParameter = (LookupTableParameter)parameter;
				Descriptor = tableParameter.Descriptor;
				Value = tableParameter.IsHidden ? HiddenParamValue : LookupTableString;
			}
			else if (parameter is ILogicManagerParameter) {
				var managerParameter = (ILogicManagerParameter)parameter;
				Descriptor = managerParameter.Descriptor;
				Value = managerParameter.IsHidden ? HiddenParamValue : LogicManagerValue;
			}
			else
				throw new Exception("Parameter type not supported: " + parameter.GetType());
		}

		public NameDifference(IParameterDescriptor parameterDescriptor, TextValue value, string otherFileName) {
			Descriptor = parameterDescriptor;
			_otherFileName = otherFileName;
			// Hidden descriptors return before the kind checks, so the passed value is ignored for
			// them.
			if (parameterDescriptor.IsHidden) {
				Value = HiddenParamValue;
				return;
			}
			if (parameterDescriptor is ParameterDescriptor) {
				// An array descriptor shows the placeholder even when a value is passed; other
				// basic descriptors keep the given value, null included.
				if (((ParameterDescriptor)parameterDescriptor).DataTypeDescriptor is ArrayDescriptor) {
					Value = ArrayString;
				}
				else {
					Value = (value == null) ? null : value;
				}
			}
			else if (parameterDescriptor is LookupTableDescriptor) {
				Value = LookupTableString;
			}
			else if (parameterDescriptor is LogicManagerDescriptor) {
				Value = LogicManagerValue;
			}
			else if (parameterDescriptor is StructureParameterDescriptor) {
				// Structures carry no display value.
				Value = null;
			}
			else {
				throw new Exception("Parameter type not supported: " + parameterDescriptor.GetType());
			}
		}


		public IParameterDescriptor Descriptor { get; private set; }

		public ParameterName Name {
			get {
				if (Descriptor.IsHidden)
					return new ParameterName(HiddenParamString);
				else
					return Descriptor.Name;
			}
		}

		public TextValue Value { get; private set; }

		public bool IsHidden {
			get { return Descriptor.IsHidden; }
		}

		public void Export(SettingsFileDifferenceFormatter formatter) {
			formatter.RenderNameDifference(Name, _otherFileName);
		}
	}
}
