/*
 * Lets a designer edit a switchable panel's value-to-panel mapping in a modal dialog, whether the
 * edited object is a live SwitchablePanelView or its SwitchablePanelViewDescriptor. EditValue
 * collects the DesignToolsView service, the current mapping, the panel provider and the
 * parameter's display name from whichever of the two it finds. It then hands these to
 * SwitchablePanelMappingEditorViewModel and swaps in the dialog's rebuilt mapping only if the user
 * approves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    public class SwitchablePanelMappingEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            DesignToolsView designToolsView = null;
            Dictionary<string, SwitchablePanel> panelMapping = null;
            ISwitchablePanelsProvider panelProvider = null;
            string parameterName = null;

            // A runtime view is tried first; the descriptor branch covers design-time editing, and
            // any other instance type leaves every local null so the dialog is skipped.
            SwitchablePanelView switchablePanelView = context.Instance as SwitchablePanelView;
            if (switchablePanelView != null)
            {
                designToolsView = (DesignToolsView)switchablePanelView.GetService(typeof(DesignToolsView));
                panelMapping = switchablePanelView.PanelMapping;
                panelProvider = switchablePanelView;
                parameterName = switchablePanelView.ParameterName.DisplayName;
            }
            else
            {
                // Designtime
                SwitchablePanelViewDescriptor switchablePanelViewDescriptor = context.Instance as SwitchablePanelViewDescriptor;
                if (switchablePanelViewDescriptor != null)
                {
                    designToolsView = (DesignToolsView) switchablePanelViewDescriptor.GetService(typeof (DesignToolsView));
                    panelMapping = switchablePanelViewDescriptor.PanelMapping;
                    panelProvider = switchablePanelViewDescriptor;
                    parameterName = switchablePanelViewDescriptor.ParameterName.DisplayName;
                }
            }

            // Both the mapping and the DesignToolsView service are needed; if either is missing,
            // the incoming value passes through untouched.
            if (panelMapping != null && designToolsView != null)
            {
                var switchablePanelMappingEditorDialog = new SwitchablePanelMappingEditorViewModel(new SwitchablePanelMappingEditorView(), designToolsView, panelMapping, panelProvider, parameterName);

                // On cancel, value stays the original mapping; on approval it becomes a new
                // dictionary built from the dialog's pairings, not the instance passed in.
                if (switchablePanelMappingEditorDialog.ShowDialog().Approved)
                {
                    value = switchablePanelMappingEditorDialog.PanelMapping;
                }
            }

            // UITypeEditor's base EditValue returns the value it is given, so this returns either
            // the edited or the original mapping.
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Modal makes the property grid show an ellipsis button that opens the dialog through
        /// EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
