/*
 * Internal contract for a basic component's identifier, parameter name and continuous-update flag.
 */
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
namespace Obtanix.ToolKit.Tool.Shared
{
	internal interface IBasicComponent
	{
		LocalizedString Identifier { get; set; }
		ParameterName ParameterName { get; set; }
		bool UpdateContinuously { get; set; }
	}
}
