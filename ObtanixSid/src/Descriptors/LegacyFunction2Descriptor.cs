/*
 * Parses a legacy function element from a SID XML node into a descriptor that holds a name and one
 * invoke parameter descriptor, and registers it in a shared table. Parse builds the descriptor and
 * adds it under its name. A FormatException from the constructor is traced and the node is
 * skipped. The constructor reads the Name attribute, hands each InvokeDataItem child to
 * DataItemParser, which fills a local table, and then keeps one value from that table.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors {
    [Serializable]
	public class LegacyFunction2Descriptor : IFunctionDescriptor, IParameterDescriptor {

		private ParameterName _name;
		private ParameterDescriptor _invokeParameterDescriptor;

		public static int ReadyValue = -2;
		public static int ErrorValue = -1;

		public static void Parse(int schemaVersion, XmlNode functionNode, Hashtable functionDescriptors) {
			try {
				LegacyFunction2Descriptor function = new LegacyFunction2Descriptor(schemaVersion, functionNode);
				// A second function with the same name makes Hashtable.Add throw
				// ArgumentException, which this catch does not handle.
				functionDescriptors.Add(function.Name, function);
			} catch (FormatException e) {
				Trace.WriteLine("FormatException in LegacyFunction2Descriptor: " + e.Message);
			}
		}
		
		/// <summary>
		/// Any missing Name or InvokeDataItem ends in FormatException, so only complete definitions
		/// get past the constructor.
		/// </summary>
		public LegacyFunction2Descriptor(int schemaVersion, XmlNode functionNode) {
			Hashtable parameterDescriptors = new Hashtable();
			foreach (XmlNode attribute in functionNode.Attributes) {
				if (attribute.Name.Equals("Name")) {
					_name = new ParameterName(attribute.Value);
				} else {
					// _name is still null here when the Name attribute comes after the unexpected
					// one, so the message shows an empty name.
					Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction2 ({1}) in SID file.", 
                        attribute.Name, _name), "SID Parser");
				}
			}
			
			foreach (XmlNode childNode in functionNode.ChildNodes) {
			    if (childNode.Name.Equals("InvokeDataItem"))
			    {
			        // Each InvokeDataItem adds its descriptor(s) to the local table, so several
			        // children give several entries.
			        new DataItemParser(schemaVersion, childNode, null, parameterDescriptors, null, true).ParseDataItem();
			    }
			    else
			    {
			        Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction2 ({1}) in SID file.",
			            childNode.Name, _name), "SID Parser");
			    }
			}

			if (_name == null || parameterDescriptors.Count < 1) {
				Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name), "SID Parser");
				throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name));
			}
			// Hashtable values have no defined order, so with more than one InvokeDataItem the
			// kept descriptor is whichever the enumerator yields first.
			IEnumerator e = parameterDescriptors.Values.GetEnumerator();
			e.MoveNext();
			_invokeParameterDescriptor = (ParameterDescriptor)e.Current;
		}

		/// <summary>
		/// Builds the descriptor directly with no XML and no checks.
		/// </summary>
		public LegacyFunction2Descriptor(string name, ParameterDescriptor invokeParameterDescriptor) {
			_name = new ParameterName(name);
			_invokeParameterDescriptor = invokeParameterDescriptor;
		}

		public ParameterName Name {
			get { return _name; }
		}

		public bool SupportsTextSearch {
			get { return false; }
		}

	    /// <summary>
	    /// Hidden-ness is not stored here; it follows the invoke parameter.
	    /// </summary>
	    public bool IsHidden {
	        get { return _invokeParameterDescriptor.IsHidden; }
	    }

	    public ParameterDescriptor InvokeParameterDescriptor {
			get { return _invokeParameterDescriptor; }
		}
	}
}
