using System;
using System.Windows.Forms.Layout;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;


namespace Obtanix.ToolKit
{
    /// <summary>
    /// Gets and sets the conditions on which page should be visible.
    /// </summary>
    public class PageVisibilityConfigurationEditor : UITypeEditor
    {
        /// <summary>
        /// Edits a value
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // context.Instance is the page view, which serves the PagesViewModel the dialog reads.
            // DesignToolsView is used as the owner window.
            var viewModel = new PageVisibilityConfigurationEditorViewModel(new PageVisibilityConfigurationEditorView(), (DesignToolsView)provider.GetService(typeof(DesignToolsView)), context.Instance as IServiceProvider);

            // Cancelling returns the original value unchanged. Approving with no parameter
            // selected returns null.
            if (viewModel.ShowDialog().Approved)
            {
                return viewModel.PagesVisibilityConfiguration;
            }

            return value;
        }

        /// <summary>
        /// Gets the editing style
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
