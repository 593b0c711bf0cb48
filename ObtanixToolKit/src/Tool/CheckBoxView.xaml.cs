/*
 * Supplies the check box view and the property set shown and serialized for its descriptor. The
 * view class only loads its XAML and can strip its size and position bindings. The type descriptor
 * builds the property list in a fixed order. It adds identifier position, size and location only
 * when the descriptor is not parented by a ParameterGroupDescriptor, so a check box inside a
 * parameter group exposes five properties and one outside a group exposes eight.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool
{
    public partial class CheckBoxView : IParameterGroupRowView
    {
        public CheckBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is needed because FrameworkElement doesn't have a BindingOperations.ClearAllBindings.
        /// Note that BindingOperations.ClearAllBindings doesn't exist for Canvas either.
        /// </summary>
        public void ClearSizeLocationBindings()
        {
            // Each of the four bindings is cleared separately, so afterwards width, height, top
            // and left are no longer driven by a binding.
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
    }

    /// <summary>
    /// TypeDescriptor for CheckBoxViewDescriptor (for controlling Serialization).
    /// </summary>
    class CheckBoxViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public CheckBoxViewDescriptorTypeDescriptor(CheckBoxViewDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(CheckBoxViewDescriptor descriptor)
        {
            var descriptors = new System.Collections.Generic.List<PropertyDescriptor>();
            descriptors.Add(CreateIdentifierPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            descriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            descriptors.Add(CreateReverseLogicPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            descriptors.Add(CreateDevicePropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            descriptors.Add(CreateParameterNamePropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            // The three layout properties below are added only when IsParentedBy reports no
            // ParameterGroupDescriptor parent.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                descriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
                descriptors.Add(CreateSizePropertyDescriptor(typeof(CheckBoxViewDescriptor)));
                descriptors.Add(CreateLocationPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }
    }
}
