/*
 * Edits a logic manager parameter in a modal Windows Forms dialog and writes the new value back
 * only when the dialog returns OK.
 */
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.Sid;
using System;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Settings
{
    public class LogicManagerViewModel : CompositeTypeViewModel
    {
        public LogicManagerViewModel(IParameterDescriptor paramDescriptor, LocalizedString identifier, IServiceProvider serviceProvider) : base(paramDescriptor, identifier, serviceProvider) {}

        public override void EditValue(object parameter)
        {
            // Looks the parameter up by descriptor name, so ParameterDocument must already be set.
            ILogicManagerParameter logicManagerParameter = ParameterDocument.GetLogicManagerParameter(ParameterDescriptor.Name);
            var logicManagerForm = new LogicManagerForm(logicManagerParameter);

            if(logicManagerForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                logicManagerParameter.Value = logicManagerForm.Value;
            }
        }
    }
}
