namespace Obtanix.ToolKit.Tool.XYChart
{
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms.Design;
    using System.Windows.Forms.Integration;
    using ElementHost = System.Windows.Forms.Integration.ElementHost;
    using System.ComponentModel.DataAnnotations;
    using System.Windows;

    using System;
    using System.Diagnostics.CodeAnalysis;

    using System.Windows.Data;

    using Obtanix.ToolKit.WpfUtility;

    using System.Windows.Media;



    /// <summary>
    /// Property-grid drop-down that shows a SliderView inside a WinForms ElementHost. The slider is
    /// bound two-way to the edited property through ProportionToPercentConverter. One host belongs
    /// to each editor and is reused for every drop-down.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Not an issue since the control was not Disposable.")]
    public class SliderEditor : UITypeEditor
    {
        ElementHost host = new ElementHost();
        IWindowsFormsEditorService _editorService;

        /// <summary>
        /// The value passed in is always returned unchanged. Any edit reaches the property on
        /// context.Instance through the two-way binding set up below.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {

                _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (_editorService != null)
                {

                    // Extract the range specified on the property when ToolKit.g.prop was constructed.
                    RangeAttribute range = (RangeAttribute)context.PropertyDescriptor.Attributes[typeof(RangeAttribute)];

                    if (range == null)
                    {
                        // If there is no range attribute, return out, no proportion slider display
                        return value;
                    }

                    // Set up the converter for use below
                    ProportionToPercentConverter converter = new ProportionToPercentConverter(range);

                    // Use WPF controls inside WinForms popup with slider view
                    SliderView sliderView = new SliderView();
                    sliderView.ValueCommitted += this.SliderView_ValueCommitted;
                    sliderView.DataContext = context.Instance;

                    // Bind the control to get the range settings out of ToolKit.prop and display cooreclty for the user
                    DependencyProperty sliderViewProperty = SliderView.SliderValueProperty;
                    // The tick binding is OneTime, so TickValue keeps the property's value as it
                    // was when the drop-down opened.
                    DependencyProperty tickViewProperty = SliderView.TickValueProperty;

                    if (!BindingOperations.IsDataBound(sliderView, sliderViewProperty))
                    {
                        // If we have already done this once, we don't want to repeat the setting of the bindings below
                        Binding newBinding = new Binding(context.PropertyDescriptor.Name);
                        newBinding.Converter = converter;
                        newBinding.Mode = BindingMode.TwoWay;

                        BindingOperations.SetBinding(sliderView, sliderViewProperty, newBinding);
                    }

                    if (!BindingOperations.IsDataBound(sliderView, tickViewProperty))
                    {
                        // If we have already done this once, we don't want to repeat the setting of the bindings below
                        Binding newBinding = new Binding(context.PropertyDescriptor.Name);
                        newBinding.Converter = converter;
                        newBinding.Mode = BindingMode.OneTime;

                        BindingOperations.SetBinding(sliderView, tickViewProperty, newBinding);
                    }

                    // Set the size of the host window according to the user control view
                    host.ClientSize = new System.Drawing.Size(
                        (int)Math.Ceiling(sliderView.MinWidth),
                        (int)Math.Ceiling(sliderView.MinHeight));

                    // Set the host window to show the WPF user control
                    host.Child = sliderView;

                    // DropDownControl blocks until the drop-down closes, either through
                    // ValueCommitted from the OK button or when the user clicks away. The cleanup
                    // below runs only after editing ends.
                    _editorService.DropDownControl(host);

                    // Unhook the handler so this view no longer reaches the shared editor service.
                    sliderView.ValueCommitted -= this.SliderView_ValueCommitted;

                    // Remove bindings for next time
                    BindingOperations.ClearBinding(sliderView, sliderViewProperty);
                    BindingOperations.ClearBinding(sliderView, tickViewProperty);
                }
            }
            return value;
        }

        void SliderView_ValueCommitted(object sender, System.EventArgs e)
        {
            if (_editorService != null)
                _editorService.CloseDropDown();
        }

        /// <summary>
        /// Offers the drop-down only when there is a live instance, matching the checks in
        /// EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }

            return base.GetEditStyle(context);
        }
    }
}
