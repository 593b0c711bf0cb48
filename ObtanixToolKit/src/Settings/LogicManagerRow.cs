/*
 * Supplies the composite row for logic manager parameters: its launch button opens a modal
 * LogicManagerForm over the parameter fetched from the row's stored parameter document.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.LogicManager;

using Obtanix.Sid.Helpers;

namespace Obtanix.ToolKit.Settings
{
	public class LogicManagerRow : CompositeTypeRow
	{
		#region Constructors
		public LogicManagerRow(ToolParameterName toolParameterName, LogicManagerDescriptor descriptor)
			: base(toolParameterName, descriptor) { }
		#endregion


		protected override void OnLaunchButtonClick(object sender, EventArgs e)
		{
			ILogicManagerParameter logicManager = _paramDocument.GetLogicManagerParameter(_toolParameterName.ParameterName);
			LogicManagerForm editForm = new LogicManagerForm(logicManager);

			// Only an OK result writes the edited value back; any other result leaves the
			// parameter unchanged.
			if (editForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				logicManager.Value = editForm.Value;
		}

	}
}
