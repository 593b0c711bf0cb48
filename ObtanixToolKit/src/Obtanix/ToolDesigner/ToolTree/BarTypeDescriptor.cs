/*
 * Supplies property-grid descriptions for designer items. Each class takes one toolkit element and
 * passes a PropertyDescriptorCollection, built by a static helper, to its
 * ControlDescriptorTypeDescriptor base. Every entry comes from CreatePropertyDescriptor or
 * CreatePropertyDescriptorCustomEditor and lists the owning type, the property type, a category,
 * the property name, a display name and a description. These are followed by a flag, a value, an
 * optional converter type and another flag; the custom-editor form also names an editor and
 * UITypeEditor. Event status columns rebuild their set on each GetProperties call, so an optional
 * localized-strings entry follows the current localization state. Data points get an empty set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolDesigner.ToolTree
{
    /// <summary>
    /// Lists four properties for a bar: the label and enumeration under Appearance, and the
    /// parameter and device names under Data. The two Data entries pass true as the last argument
    /// where the Appearance entries pass false.
    /// </summary>
    class BarTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public BarTypeDescriptor(Bar bar)
            : base(GetPropertyDescriptors(bar))
        {

        }

        /// <summary>
        /// Every bar gets the same four descriptors. The list is turned into an array because that
        /// is what the PropertyDescriptorCollection constructor takes.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(Bar bar)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Bar), typeof (LocalizedString),"Appearance", "Label",  "Label",  "Text that describes the bar."                                 ,false, null , null, false),
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Bar), typeof (ParameterName),  "Data",       "ParameterName", "Parameter Name", "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", false, null, null, true),
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Bar), typeof (DeviceName),   "Data",       "DeviceName", "Device", "The name of the device that provides the parameter.", false, null, null, true),
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Bar), typeof (LocalizedEnumeration),"Appearance","Enumeration","Enumeration","Localization indices for the enumeration. Available if the parameter is Enumerated Integeror the parameter is a computed parameter, based on Enumerated Integer", false, null , null, false),
            }.ToArray());
        }
    }
    /// <summary>
    /// Describes a threshold with eight properties. These are the same label, parameter and device
    /// entries as a bar, plus the constant value, the threshold kind, the line-color rule,
    /// continuous updating and the above color. Unlike the bar, the parameter and device entries
    /// here pass false as the last argument.
    /// </summary>
    class ThresholdTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ThresholdTypeDescriptor(Threshold threshold)
            : base(GetPropertyDescriptors(threshold))
        {
        }

        /// <summary>
        /// ConstantValue passes 0.0 in the value slot, Type passes ThresholdType.Parameter and
        /// LineColor passes ThresholdLineColor.AboveColor; the other five entries pass null there.
        /// Although the ConstantValue description says it is ignored unless the type is constant,
        /// both entries are always listed together.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(Threshold threshold)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (LocalizedString),                       "Appearance", "Label",                  "Label",                "Text that describes the threshold.",                                                                                                                                   false, null, null, false), 
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (ParameterName),                         "Data",       "ParameterName",          "Parameter Name",       "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", false, null, null, false),
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (DeviceName),                           "Data",       "DeviceName",             "Device",               "The name of the device that provides the parameter.",                                                                                                                                  false, null, null, false),
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (float?),                               "Data",       "ConstantValue",          "ConstantValue",        "If the type of the threshold is constant then this value is used to define the threshold, otherwise it is ignored.",                                                                   false, 0.0, null, false), 
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (Threshold.ThresholdType),              "Data",       "Type",                   "Type",                 "What type of a value is used, either a parameter driven value, or a constant value.",                                                                                                  false, Threshold.ThresholdType.Parameter, null, false), 
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (Threshold.ThresholdLineColor),          "Appearance",    "LineColor",                  "Line Color",                  "\"AboveColor\":  line color is the above color, \"BelowColor\": threshold line color is the color of the next lowest threshold or the default bar color.",                        false, Threshold.ThresholdLineColor.AboveColor, null, false), 
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (bool),                                  "Behavior",   "UpdateContinuously",     "Update Continuously",  "If set to True, causes the parameter value to be updated at a predefined rate.",                                                                                                       false, null, null, false), 
                CreatePropertyDescriptor(typeof (Obtanix.ToolKit.Tool.BarChart.Threshold), typeof (SerializableColor),                     "Appearance",    "AboveColor",                  "Above Color",                  "The color of the bar when it goes above this threshold.",                                                                                                                           false, null, null, false),           

            }.ToArray());
        }
    }

    /// <summary>
    /// Unlike the other classes here, keeps the column it was built for so its collection can be
    /// rebuilt later.
    /// </summary>
    class EventColumnTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        private readonly EventStatusColumn _eventStatusColumn;

        public EventColumnTypeDescriptor(EventStatusColumn eventStatusColumn)
            : base(GetPropertyDescriptors(eventStatusColumn))
        {
            _eventStatusColumn = eventStatusColumn;
        }

        /// <summary>
        /// Builds a fresh collection on each call, so the ConstantStrings entry reflects
        /// LocalizationProvider.AddInAssigned at the moment of the call rather than at
        /// construction.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties()
        {
            return GetPropertyDescriptors(_eventStatusColumn);
        }

        /// <summary>
        /// Four entries are always present: header text, visibility, column name and width. Visible
        /// is the only entry here passing true as the seventh argument, and Name passes true as the
        /// last. Width is the only one with a converter, ColumnWidthTypeConverter, and its
        /// description says 'Auto' may be typed instead of a pixel count.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(EventStatusColumn eventStatusColumn)
        {
            var properties = new List<PropertyDescriptor>();
            properties.Add(CreatePropertyDescriptor(typeof(EventStatusColumn), typeof(LocalizedString), "Appearance", "HeaderText", "Heading", "The text of the column header.", false, null, null, false));
            properties.Add(CreatePropertyDescriptor(typeof(EventStatusColumn), typeof(bool),            "Appearance", "Visible",    "Visible", "Indicates whether the column is visible.", true, null, null, false)); 
            properties.Add(CreatePropertyDescriptor(typeof(EventStatusColumn), typeof(string),          "Data",       "Name",       "ColumnName", "The name of the column as defined by the service interface.", false, null, null, true));
            properties.Add(CreatePropertyDescriptor(typeof(EventStatusColumn), typeof(int),             "Layout",     "Width",      "Width", "The width of the column in pixels.  For automatic width based on the text, type 'Auto'", false, null, typeof(ColumnWidthTypeConverter), false));

            // The fifth entry is added only when both conditions hold: the column is an
            // EventStatusConstantStringColumn (or derives from it), and AddInAssigned is true.
            // Example: a constant-string column shows four properties while AddInAssigned is
            // false. Once it becomes true, the next GetProperties call shows five.
            if (eventStatusColumn is EventStatusConstantStringColumn &&
                LocalizationProvider.AddInAssigned)
            {
                // The owner type passed is the subtype EventStatusConstantStringColumn, matching
                // the is check above, rather than EventStatusColumn.
                properties.Add(CreatePropertyDescriptor(typeof(EventStatusConstantStringColumn), typeof(LocalizedEventStatusConstantString), "Appearance", "ConstantStrings", "Localized Values", "The localization index for each possible value.", false, null, null, false)); 
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }
    }

    /// <summary>
    /// Describes an online view with two entries under View Properties: its name and its
    /// device-to-specification associations.
    /// </summary>
    class OnlineViewTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public OnlineViewTypeDescriptor(OnlineView view)
            : base(GetPropertyDescriptors(view))
        {
        }

        /// <summary>
        /// DeviceApplications uses ExpandableObjectConverter, the standard System.ComponentModel
        /// converter that lets a property grid expand a value into its own sub-properties.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(OnlineView view)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (OnlineView), typeof (LocalizedString),     "View Properties", "Name",                  "Name",                "Name of the view.",                                                                                                                                   false, null, null, false),
                CreatePropertyDescriptor(typeof (OnlineView), typeof (DeviceApplications),  "View Properties", "DeviceApplications",    "SID Specifications", "The device to SID Specification associations.",                                                                                                                      false, null, typeof(ExpandableObjectConverter), false),
            }.ToArray());
        }
    }

    /// <summary>
    /// Mirrors the threshold's Data and Behavior entries for a reference line, but edits the
    /// parameter and device names through custom editors and has a single color entry.
    /// </summary>
    class ReferenceLineTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ReferenceLineTypeDescriptor(ReferenceLine referenceLine) : base(GetPropertyDescriptors(referenceLine))
        {
        }

        /// <summary>
        /// The first two entries use the custom-editor factory, pairing
        /// FilteredParameterDescriptorEditor and DeviceNameEditor with the UITypeEditor base type;
        /// the other four use the plain factory. Type passes null in the value slot, where the
        /// threshold's Type passes an enum member. ConstantValue again passes 0.0.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(ReferenceLine referenceLine)        
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptorCustomEditor(typeof (ReferenceLine), typeof (ParameterName),       typeof (FilteredParameterDescriptorEditor), typeof (UITypeEditor), "Data", "ParameterName", "Parameter Name", "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", false, null, false),
                CreatePropertyDescriptorCustomEditor(typeof (ReferenceLine), typeof (DeviceName),          typeof (DeviceNameEditor),          typeof (UITypeEditor), "Data", "DeviceName",    "Device",         "The name of the device that provides the parameter.",                                                                                                                                                                                                                                            false, null, false), 
                CreatePropertyDescriptor(typeof (ReferenceLine), typeof (float?),                           "Data", "ConstantValue",        "ConstantValue",                "If the type of the reference line is a constant then this value is used to define the reference line value, otherwise it is ignored.",                                                                   false, 0.0, null, false), 
                CreatePropertyDescriptor(typeof (ReferenceLine), typeof (ReferenceLine.ReferenceLineType),  "Data", "Type",              "Reference Line Type",          "What type of a value is used, either a parameter driven value, or a constant value.",                                                                                                  false, null, null, false), 
                CreatePropertyDescriptor(typeof (ReferenceLine), typeof (bool),                             "Behavior", "UpdateContinuously", "Update Continuously",  "If set to True, causes the parameter value to be updated at a predefined rate.",                                                                                                       false, null, null, false), 
                CreatePropertyDescriptor(typeof (ReferenceLine), typeof (SerializableColor),                "Appearance", "ReferenceLineColor",         "Reference Line Color",         "Reference line color.",                                                                           false, null, null, false)
            }.ToArray());           
        }
    }

    /// <summary>
    /// Describes a settings view with two entries under Editor Properties: its localized name and
    /// its SID specification.
    /// </summary>
    class SettingsEditorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public SettingsEditorTypeDescriptor(SettingsView view)
            : base(GetPropertyDescriptors(view))
        {
        }

        /// <summary>
        /// Specification is typed as a plain String but is edited through SidSpecificationEditor by
        /// way of the custom-editor factory.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(SettingsView view)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (SettingsView), typeof (LocalizedString),"Editor Properties", "Name",          "Name",                "Name of the settings editor.",                                                                                                                                   false, null, null, false),
                CreatePropertyDescriptorCustomEditor(typeof (SettingsView), typeof (String), typeof (SidSpecificationEditor), typeof (UITypeEditor), "Editor Properties", "Specification",  "SID Specification", "Specification of the settings editor.", false, null, false) 
            }.ToArray());           
        }
    }

    /// <summary>
    /// A switchable panel exposes only its Name, typed as a plain String rather than the
    /// LocalizedString used for view names above.
    /// </summary>
    class SwitchablePanelTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public SwitchablePanelTypeDescriptor(SwitchablePanel switchablePanel)
            : base(GetPropertyDescriptors(switchablePanel))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(SwitchablePanel switchablePanel)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (SwitchablePanel), typeof (String),     "Panel Properties", "Name",  "Name",  "Name of the panel.", false, null, null, false),
            }.ToArray());
        }
    }

    /// <summary>
    /// Describes a plot with eleven entries. Parameter and device names sit under Data; scale
    /// limits, label, auto-scaling, color, sample marking, units, interpolation and enumeration sit
    /// under Appearance.
    /// </summary>
    class PlotTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public PlotTypeDescriptor(Plot plot)
            : base(GetPropertyDescriptors(plot))
        {
        }

        /// <summary>
        /// ScaleHigh and ScaleLow pass 100f and 0f in the value slot. ParameterName, DeviceName and
        /// Enumeration pass true as the last argument, and the other eight pass false.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(Plot plot)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (Plot), typeof (ParameterName),     "Data",       "ParameterName", "Parameter Name", "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", false, null, null, true),
                CreatePropertyDescriptor(typeof (Plot), typeof (DeviceName),  "Data",       "DeviceName", "Device", "The name of the device that provides the parameter.", false, null, null, true),
                CreatePropertyDescriptor(typeof (Plot), typeof (float),                     "Appearance", "ScaleHigh",   "ScaleHigh",    "The largest value that can be viewed.",                                                                           false, 100f, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (float),                     "Appearance", "ScaleLow",    "ScaleLow",       "The smallest value that can be viewed.",                                                                         false, 0f, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (LocalizedString),           "Appearance", "Label",       "Label",          "Text that describes the plot.",                                                                                  false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (bool),                      "Appearance", "AutoScale",   "AutoScale",      "Automatically adjust the scale to fit the plot.",                                                                false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (SerializableColor),         "Appearance", "Color",       "Color",          "Color of the plot.",                                                                                             false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (bool),                      "Appearance", "ShowSamples", "ShowSamples",    "Mark the samples on the plot.",                                                                                  false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (LocalizedString),           "Appearance", "Units",       "Units",          "Text that describes the plot's units.",                                                                          false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (bool),                      "Appearance", "LinearInterpolate", "Linear Interpolation",          "If set to True, linear interpolation is used and lines are drawn between sample points. Otherwise, steps are drawn between sample points.  Linear interpolation is typically used with analog values, and not used with discrete values.",                                                                          false, null, null, false), 
                CreatePropertyDescriptor(typeof (Plot), typeof (LocalizedEnumeration),      "Appearance", "Enumeration", "Enumeration",   "Localization indices for the enumeration.",                                                                      false, null, null, true)
            }.ToArray());
        }
    }

    /// <summary>
    /// A data point is given no properties of its own in the grid.
    /// </summary>
    class DataPointTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public DataPointTypeDescriptor(DataPoint dataPoint)
            : base(GetPropertyDescriptors(dataPoint))
        {
        }

        /// <summary>
        /// The list stays empty, so the collection handed to the base holds zero descriptors.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(DataPoint dataPoint)
        {
            var list = new List<PropertyDescriptor>();

            return new PropertyDescriptorCollection(list.ToArray());
        }

    }

    /// <summary>
    /// Describes a chart data series with seven entries, all under Appearance: name, color, line
    /// thickness, data point size and three drawing switches.
    /// </summary>
    class DataSeriesTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public DataSeriesTypeDescriptor(DataSeries dataSeries)
            : base(GetPropertyDescriptors(dataSeries))
        {
        }

        /// <summary>
        /// LineThickness and DataPointSize are doubles edited with SliderEditor and converted by
        /// PortionControlTypeConverter. The converter is passed in the same slot where the
        /// reference line's custom-editor entries pass null. IsClosed, ShowDataPoints and
        /// ShowInLegend are plain bool entries with no value or converter.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(DataSeries dataSeries)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof (DataSeries), typeof (LocalizedString),                          "Appearance",   "Name",                             "Name",                             "Text that describes the data series.",                                                 false, null, null, false),
                CreatePropertyDescriptor(typeof (DataSeries), typeof (SerializableColor),                        "Appearance",   "Color",                            "Color",                            "Color of the data series.",                                                            false, null, null, false), 
                CreatePropertyDescriptorCustomEditor(typeof (DataSeries), typeof (double),  typeof (SliderEditor), typeof (UITypeEditor), "Appearance",   "LineThickness",                    "Line Thickness",                   "The thickness of the data series line on the chart.",                                  false, typeof(PortionControlTypeConverter), false), 
                CreatePropertyDescriptorCustomEditor(typeof (DataSeries), typeof (double),  typeof (SliderEditor), typeof (UITypeEditor), "Appearance",   "DataPointSize",                    "Data Point Size",                  "The size of the data point on the chart.",                             false, typeof(PortionControlTypeConverter), false), 
                CreatePropertyDescriptor(typeof (DataSeries), typeof (bool),                                    "Appearance",   "IsClosed",                         "Is Closed",                        "Draws a line from the last point in the data series to the first.",    false, null, null, false), 
                CreatePropertyDescriptor(typeof (DataSeries), typeof (bool),                                    "Appearance",   "ShowDataPoints",                   "Show Data Points",                 "Draws a point on the line for each point in the data series.",         false, null, null, false), 
                CreatePropertyDescriptor(typeof (DataSeries), typeof (bool),                                    "Appearance",   "ShowInLegend",                     "Show In Legend",                   "Shows the data series in the chart legend.",                           false, null, null, false)
            }.ToArray());
        }
    }
}
