/*
 * Edits a SerializableFont property at design time through a modal FontDialog that starts from the
 * value's WinForms font. Choosing OK wraps the chosen font in a new SerializableFont; cancelling,
 * or having no IWindowsFormsEditorService from the provider, returns the original value.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Design
{
    public class SerilaizableFontEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService = null;
        private object _value = null;
        public override object EditValue(ITypeDescriptorContext context,System.IServiceProvider provider, object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            _value = value;

            if (_editorService != null)
            {
                FontDialog dialog = new FontDialog();
                // The direct cast means the incoming value must be a SerializableFont.
                dialog.Font = ((SerializableFont)value).WinFormsFont;
                dialog.AllowVerticalFonts = false;
                dialog.AllowScriptChange = false;
                // ShowDialog is called on the dialog itself rather than through the editor
                // service, which is only checked for presence.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return new SerializableFont(dialog.Font);
                }
            }

            return _value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
