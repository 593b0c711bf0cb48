using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// SID file descriptor for Control Request.
	/// </summary>
	public class FunctionCommandDescriptor
	{
		private const string FunctionAttribute = "Function";
		private const string SecurityLevelAttribute = "SecurityLevel";

		/// <summary>
		/// Constructs a new <see cref="FunctionCommandDescriptor"/> using the <paramref name="commandNode"/>.
		/// </summary>
		/// <param name="commandNode">Xml node with the Control Request information.</param>
		public FunctionCommandDescriptor(XmlNode commandNode)
		{
			foreach (XmlAttribute attribute in commandNode.Attributes)
			{
				if (attribute.Name == FunctionAttribute)
				{
					// The attribute text is wrapped as a parameter name without further checks.
					Function = new ParameterName(attribute.Value);
				}
				else if (attribute.Name == SecurityLevelAttribute)
				{
					// Kept as raw attribute text and not converted to a number.
					SecurityLevel = attribute.Value;
				}
				else
				{
					Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", attribute.Name, attribute.Value), "SID Parser");
				}
			}
		}

		/// <summary>
		/// Pre-2017.9044 SID file models don't have a facade for the NVM save function.
		/// This constructor allows Sid service to create a control request facade for a required downloadable parameter.
		/// </summary>
		/// <param name="legacySidFunctionName">This is the NVM save function from a pre-2017.9044 SID file model.
		/// When we are emulating Personality protocol, this function name is always empty.</param>
		/// <param name="protocolType">Either Personality or Servlink</param>
		public FunctionCommandDescriptor(string legacySidFunctionName, NonVolatileProtocolType protocolType)
		{
			// For Servlink save the function is null. For any other protocol the given name is
			// wrapped, even when it is empty.
			Function = protocolType == NonVolatileProtocolType.ServlinkSaveValues
				? null
				: new ParameterName(legacySidFunctionName);
		}

		/// <summary>
		/// The Function attribute.
		/// </summary>
		public ParameterName Function { get; }

		/// <summary>
		/// The SecurityLevel attribute.
		/// </summary>
		public string SecurityLevel { get; }
	}
}
