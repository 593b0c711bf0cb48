/*
 * Runs settings save or load actions, each given status text, a procedure title and an image.
 */
using System.Drawing;

namespace Obtanix.ToolKit
{
	public interface ISettingsActionService
	{
		void RunSettingsSaveAction(string statusText, string procedureTitle, Image procedureImage);
		void RunSettingsLoadAction(string statusText, string procedureTitle, Image procedureImage);
	}
}
