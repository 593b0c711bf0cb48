/*
 * Edits a LocalizedString at design time by giving its text to a MultilineStringEditor and
 * wrapping the edited text in a new LocalizedString. The edit style and drop-down resizing are
 * taken from that same editor, so the property grid shows the multiline string UI.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.Localize;
using System.ComponentModel.Design;  

namespace Obtanix.ToolKit.Design
{
    //Base this class off a Microsoft.Designer.MultilineStringEditor, but create a LocalizedString
    public class LocalizedStringEditor : UITypeEditor
    {
        MultilineStringEditor multilineStringEditor = new MultilineStringEditor();

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            // Values of any other type, including null, are returned unchanged without opening an
            // editor.
            if (value is LocalizedString)
            {
                // The text comes from ToString(), and the result is cast to string, so the wrapped
                // editor must return a string or null.
                value = new LocalizedString((string)multilineStringEditor.EditValue(provider, value.ToString()));
            }
            return value;
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return multilineStringEditor.GetEditStyle();
        }
        public override bool IsDropDownResizable
        {
            get
            {
                return multilineStringEditor.IsDropDownResizable;
            }
        }   
    }
}
