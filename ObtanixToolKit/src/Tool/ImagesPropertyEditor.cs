/*
 * Edits the image mappings of a single ToolKitImagePanel or SwitchableImageDescriptor through a
 * modal dialog. The edited instance must itself be an IServiceProvider that supplies the
 * DesignToolsView handed to the view model. Multiple selections and other instance types raise
 * exceptions. On approval the view model's ImageMappings become the value; otherwise the incoming
 * value passes through unchanged.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows;

    using Obtanix.ToolKit.Design;

    public class ImagesPropertyEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Checked first because an object array cannot be cast to IServiceProvider in the next
            // step.
            if (context.Instance.GetType().IsArray)
            {
                throw new InvalidOperationException("Editing multiple switchable images is not allowed.");
            }

            DesignToolsView designToolsView = (DesignToolsView)((System.IServiceProvider)context.Instance)
                .GetService(typeof(DesignToolsView));

            ImagesPropertyEditorViewModel viewModel = null;

            if (context.Instance is ToolKitImagePanel)
            {
                viewModel = new ImagesPropertyEditorViewModel(
                    new ImagesPropertyEditorView(),
                    designToolsView,
                    (ToolKitImagePanel)context.Instance);
            }
            else if (context.Instance is SwitchableImageDescriptor)
            {
                viewModel = new ImagesPropertyEditorViewModel(
                    new ImagesPropertyEditorView(),
                    designToolsView,
                    (SwitchableImageDescriptor)context.Instance);
            }
            else
            {
                // Only the two types above have a view model constructor here, so any other
                // instance type stops the edit.
                throw new NotImplementedException(
                    string.Format("Images property editor does not support editing this type: {0}", 
                    context.Instance.GetType().ToString()));
            }
            
            if (viewModel.ShowDialog().Approved)
            {
                value = viewModel.ImageMappings;
            }

            // Both the approved and the cancelled paths return through the base editor.
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
