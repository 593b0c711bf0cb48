/*
 * Shows an AlignmentPicker in a property grid drop-down so a SerializableContentAlignment property
 * can be chosen visually. EditValue builds a new picker for each edit and binds its
 * CurrentAlignment two-way to the edited property of the instance. It then hosts the picker in a
 * reused ElementHost and blocks in DropDownControl until the drop-down closes. Picking an
 * alignment raises AlignmentSelected, whose handler closes the drop-down. EditValue then removes
 * the binding and the handler and returns the picker's SelectedAlignment. For Node instances the
 * whole edit is bracketed by StartPreviewPropertyChanged and EndPreviewPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Integration;
using ElementHost = System.Windows.Forms.Integration.ElementHost;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;
using System.Windows;

namespace Obtanix.ToolKit.Design
{
    public class SerializableContentAlignmentEditor : UITypeEditor
    {
        /// <summary>
        /// One host is reused across edits; each edit swaps in a fresh picker as its Child.
        /// </summary>
        private ElementHost _host = new ElementHost();

        /// <summary>
        /// Kept in a field so AlignmentPicker_AlignmentSelected can close the drop-down that
        /// EditValue opened.
        /// </summary>
        private IWindowsFormsEditorService _editorService;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, an instance or a provider, or when no editor service is found,
            // the incoming value is returned unchanged.
            if (context != null && context.Instance != null && provider != null)
            {
                _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (_editorService != null)
                {
                    AlignmentPicker picker = new AlignmentPicker();
                    // A value of any other type gives the picker a null starting selection.
                    picker.SelectedAlignment = value as SerializableContentAlignment;
                    picker.DataContext = context.Instance;

                    if (context.Instance is Node)
                    {
                        ((Node)context.Instance).StartPreviewPropertyChanged();
                    }

                    picker.AlignmentSelected += AlignmentPicker_AlignmentSelected;
                    _host.Margin = System.Windows.Forms.Padding.Empty;
                    _host.Child = picker;

                    DependencyProperty dependency = AlignmentPicker.CurrentAlignmentProperty;
                    if (!BindingOperations.IsDataBound(picker, dependency))
                    {
                        System.Windows.Data.Binding binding = new System.Windows.Data.Binding(
                            context.PropertyDescriptor.Name);
                        binding.ConverterParameter = picker;
                        binding.Mode = BindingMode.TwoWay;

                        BindingOperations.SetBinding(picker, dependency, binding);
                    }

                    _editorService.DropDownControl(_host);

                    // Once the control is closed, free up user control to source binding.
                    BindingOperations.ClearBinding(picker, dependency);

                    picker.AlignmentSelected -= AlignmentPicker_AlignmentSelected;
                    value = picker.SelectedAlignment;

                    if (context.Instance is Node)
                    {
                        ((Node)context.Instance).EndPreviewPropertyChanged();
                    }
                }
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle(context);
        }

        private void AlignmentPicker_AlignmentSelected(SerializableContentAlignment contentAlignment)
        {
            if (_editorService != null)
            {
                _editorService.CloseDropDown();
            }
        }
    }
}
