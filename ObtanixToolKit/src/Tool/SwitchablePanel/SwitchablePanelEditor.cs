/*
 * A property-grid drop-down editor that lists the switchable panels of the component being edited
 * and returns the one the user picks. The panel provider is taken from the edited instance, then
 * from the component behind a SwitchablePanelActionList, then from the service provider, in that
 * order. Picking an item closes the drop-down at once through the stored editor service.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    public class SwitchablePanelEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _edSvc;
      
        public SwitchablePanelEditor()
        {

        }


        /// <summary>
        /// When no provider is found, no list is shown and the incoming value passes unchanged to
        /// the base editor.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            ISwitchablePanelsProvider switchablePanelProvider = null;

            if (context.Instance is ISwitchablePanelsProvider)
            {
                switchablePanelProvider = context.Instance as ISwitchablePanelsProvider;
            }
            else if (context.Instance is SwitchablePanelActionList)
            {
                switchablePanelProvider = (context.Instance as SwitchablePanelActionList).Component as ISwitchablePanelsProvider;
            }
            else
            {
                switchablePanelProvider = provider.GetService(typeof(ISwitchablePanelsProvider)) as ISwitchablePanelsProvider;
            }

            if(switchablePanelProvider!=null)
            {
                _edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                ListBox listBox = new ListBox();
                listBox.Items.AddRange(switchablePanelProvider.Panels.ToArray());
                listBox.SelectedItem = value;
                listBox.SelectedValueChanged += new EventHandler(SelectedValueChanged);
                // DropDownControl returns only after the drop-down closes, so the next line reads
                // the final selection.
                _edSvc.DropDownControl(listBox);
                value = listBox.SelectedItem;
            }

            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Closes on the first selection change, which ends the pending DropDownControl call in
        /// EditValue.
        /// </summary>
        private void SelectedValueChanged(object sender, EventArgs e)
        {
            _edSvc.CloseDropDown();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
    }
}
