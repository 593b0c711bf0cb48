/*
 * Parses a momentary function from a SID node: a name, invoke and default values, a timeout, and
 * exactly one invoke parameter descriptor. Parse builds it and adds it to the dictionary by name,
 * tracing and skipping the node on FormatException. The constructor collects the attributes,
 * parses InvokeDataItem children through DataItemParser into a local table, derives a missing
 * default for boolean parameters, and finally calls Validate. Validate throws through
 * ThrowFormatException when anything is missing or unparsable. The second constructor assigns the
 * fields directly and skips validation.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors {
	[Serializable]
	public class MomentaryFunctionDescriptor : IFunctionDescriptor, IParameterDescriptor {

		private ParameterName _name;
		private ParameterDescriptor _invokeParameterDescriptor;
		private string _invokeValue;
		private string _defaultValue;
		private float _timeoutTime;

		public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors, 
				IDictionary enumerationDescriptors) {
			try {
				MomentaryFunctionDescriptor function = new MomentaryFunctionDescriptor(schemaVersion, functionNode, 
						enumerationDescriptors);
				// A duplicate name makes Add throw ArgumentException, which is not caught here.
				functionDescriptors.Add(function.Name, function);
			} catch (FormatException e) {
				Trace.WriteLine("FormatException in MomentaryFunctionDescriptor: " + e.Message);
			}
		}
		
		public MomentaryFunctionDescriptor(int schemaVersion, XmlNode functionNode, IDictionary enumerationDescriptors) {
			Hashtable parameterDescriptors = new Hashtable();
			foreach (XmlNode attribute in functionNode.Attributes) {
				if (attribute.Name.Equals("Name")) {
					_name = new ParameterName(attribute.Value);
				} else if (attribute.Name.Equals("DefaultValue")) {
					_defaultValue = attribute.Value;
				} else if (attribute.Name.Equals("InvokeValue")) {
					_invokeValue = attribute.Value;
				} else if (attribute.Name.Equals("TimeoutTime")) {
					// Bad number text makes XmlConvert.ToSingle throw FormatException, which Parse
					// catches. Without this attribute the timeout stays 0, and Validate rejects
					// that.
					_timeoutTime = XmlConvert.ToSingle(attribute.Value);
				} else {
					Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", 
                        attribute.Name, _name), "SID Parser");
				}
			}

			foreach (XmlNode childNode in functionNode.ChildNodes) {
			    if (childNode.Name.Equals("InvokeDataItem"))
			    {
			        new DataItemParser(schemaVersion, childNode, null, parameterDescriptors,
			            enumerationDescriptors, true).ParseDataItem();
			    }
			    else
			    {
			        // _name may still be null in this message when Name was not among the
			        // attributes.
			        Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.",
			            childNode.Name, _name), "SID Parser");
			    }
			}
			// Exactly one item is accepted; zero or several leave _invokeParameterDescriptor null,
			// and Validate then rejects the function.
			if (parameterDescriptors.Count == 1) {
				IEnumerator e = parameterDescriptors.Values.GetEnumerator();
				e.MoveNext();
				_invokeParameterDescriptor = (ParameterDescriptor)e.Current;
				// The default is the negation of the invoke value: for example, InvokeValue "true"
				// with no DefaultValue gives DefaultValue "false". A non-boolean invoke value
				// throws FormatException here.
				if (_defaultValue == null && _invokeValue != null && _invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor) {
					_defaultValue = XmlConvert.ToString(!XmlConvert.ToBoolean(_invokeValue));
				}
			}
			Validate();
		}

		/// <summary>
		/// timeoutSeconds becomes TimeoutTime; none of these values are validated.
		/// </summary>
		public MomentaryFunctionDescriptor(string name, ParameterDescriptor invokeParameterDescriptor,
                string defaultValue, string invokeValue, float timeoutSeconds) {
			_name = new ParameterName(name);
			_timeoutTime = timeoutSeconds;
			_invokeParameterDescriptor = invokeParameterDescriptor;
			_invokeValue = invokeValue;
			_defaultValue = defaultValue;
		}

		public ParameterName Name {
			get { return _name; }
		}

		public ParameterDescriptor InvokeParameterDescriptor {
			get { return _invokeParameterDescriptor; }
		}

		public string DefaultValue {
			get { return _defaultValue; }
		}

		public string InvokeValue {
			get { return _invokeValue; }
		}

		public float TimeoutTime {
			get { return _timeoutTime; }
		}

		public bool SupportsTextSearch {
			get { return false; }
		}

		public bool IsHidden {
            get { return _invokeParameterDescriptor.IsHidden; }
		}

		private void Validate() {
			// Required: a name, one invoke parameter, an invoke value and a timeout above zero.
			if (_name == null || _invokeParameterDescriptor == null || _invokeValue == null || _timeoutTime <= 0) {
				ThrowFormatException();
			}
			try {
				// Both values must convert to the parameter's kind: XmlConvert booleans for a
				// BooleanDescriptor, otherwise 32-bit integers. A null DefaultValue fails these
				// conversions, so a default is required unless it was derived above.
				if (_invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor) {
					XmlConvert.ToBoolean(_defaultValue);
					XmlConvert.ToBoolean(_invokeValue);
				} else {
					XmlConvert.ToInt32(_defaultValue);
					XmlConvert.ToInt32(_invokeValue);
				}
			} catch (Exception) {
				ThrowFormatException();
			}
		}

		/// <summary>
		/// Traces under the "SID Parser" category before throwing, so the message is logged even
		/// where the exception is handled; this method never returns normally.
		/// </summary>
		private void ThrowFormatException() {
			string message = string.Format("Missing/invalid attribute in Function definition for {0} in SID file.", _name);
			Trace.WriteLine(message, "SID Parser");
			throw new FormatException(message);
		}
	}
}
