/*
 * Provides the date/time view and the property set shown and serialized for its descriptor. The
 * view can line its value area up with other rows. The width of its first grid column sets where
 * the value starts, and it reports the left edge it would prefer under its current layout.
 * OnLayoutUpdated raises ValueAlignmentRequested, which lets a subscriber read the preferred edge
 * and set the actual one. The type descriptor puts time and date format properties beside the
 * common ones, and adds layout properties only outside a parameter group.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool
{
    public partial class DateTimeView : IParameterGroupRowView, IValuePositioner
    {
        public event Action ValueAlignmentRequested;

        public DateTimeView()
        {
            InitializeComponent();
        }

        public int ValueComponentLeftEdge
        {
            set
            {
                // Negative edges are clamped to zero because GridLength rejects negative widths;
                // for example, -12 gives a first column of width 0.
                int firstColumnWidth = Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(firstColumnWidth);
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            // This is the width to the left of the value grid, rounded up: with ActualWidth 200, a
            // value grid width of 120.4 and margins of 4 and 2, it is ceil(73.6) = 74.
            get { return (int)Math.Ceiling(ActualWidth - _valueGrid.ActualWidth - _valueGrid.Margin.Left - _valueGrid.Margin.Right); }
        }

        /// <summary>
        /// This is needed because FrameworkElement doesn't have a BindingOperations.ClearAllBindings.
        /// Note that BindingOperations.ClearAllBindings doesn't exist for Canvas either.
        /// </summary>
        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // The event is raised only when a handler is attached, which avoids invoking a null
            // delegate.
            if (ValueAlignmentRequested != null)
                ValueAlignmentRequested();
        }
    }

    /// <summary>
    /// TypeDescriptor for DateTimeViewDescriptor (for controlling Serialization).
    /// </summary>
    class DateTimeViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public DateTimeViewDescriptorTypeDescriptor(DateTimeViewDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor))
        {
        }
        private static PropertyDescriptorCollection GetPropertyDescriptors(DateTimeViewDescriptor descriptor)
        {
            var descriptors = new System.Collections.Generic.List<PropertyDescriptor>();
            descriptors.Add(CreateIdentifierPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            // Time and date format come second and third in the list, ahead of the common data
            // properties.
            descriptors.Add(CreateTimeFormatPropertyDescriptor());
            descriptors.Add(CreateDateFormatPropertyDescriptor());
            descriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateDevicePropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateParameterNamePropertyDescriptor(typeof(DateTimeViewDescriptor)));
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                descriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(DateTimeViewDescriptor)));
                descriptors.Add(CreateSizePropertyDescriptor(typeof(DateTimeViewDescriptor)));
                descriptors.Add(CreateLocationPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        private static PropertyDescriptor CreateTimeFormatPropertyDescriptor()
        {
            // Declares a string property named TimeFormat in the Appearance category whose values
            // go through TimeFormatConverter; the date format property below follows the same
            // pattern with DateFormatConverter.
            return CreatePropertyDescriptor(typeof(DateTimeViewDescriptor), typeof(string),
                "Appearance", "TimeFormat", 
                "Time Format", "The format of the time component of the Date/Time value", typeConverterType: typeof(TimeFormatConverter) );
        }

        private static PropertyDescriptor CreateDateFormatPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(DateTimeViewDescriptor), typeof(string),
                "Appearance", "DateFormat",
                "Date Format", "The format of the date component of the Date/Time value", typeConverterType: typeof(DateFormatConverter));
        }
    }
}
