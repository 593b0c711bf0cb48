/*
 * Contract for objects that export from a parameter document under a hierarchical name, through a
 * formatter and a culture.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
	public interface IExportable
	{
		#region Methods

		void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo);

		#endregion
	}
}
