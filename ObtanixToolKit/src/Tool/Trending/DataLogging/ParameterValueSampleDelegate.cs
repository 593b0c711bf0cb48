/*
 * Callback that receives one parameter value sample keyed by tool parameter name.
 */
using Obtanix.DataAccess;
namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
	public delegate void ParameterValueSampleDelegate(ToolParameterName name, ParameterValueSample parameterValueSample);
}
