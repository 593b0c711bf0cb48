/*
 * Maps type names found in older serialized tool documents onto the types that now read that data,
 * so a formatter can deserialize files written before classes were renamed, moved between
 * namespaces or assemblies, or removed. BindToType compares the full type name against a fixed
 * chain of names and returns on the first match. Removed types become DeceasedClass, and some
 * formats go to converter classes that read the old fields. The version given at construction
 * changes only one case. Unmatched names are resolved by assembly-qualified name, and
 * ComponentConversionSerializationBinder starts from this result to redirect text and enumeration
 * rows.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.BarChart;
using static Obtanix.ToolKit.Tool.BufferedEditingPanel;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Tool.Serialization
{
    public class LegacySerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Version of the document being read; it only decides whether TrendChartDescriptor data is
        /// read as the old chart format.
        /// </summary>
        private readonly int _toolSerializationVersion;


        public LegacySerializationBinder(int toolSerializationVersion)
        {
            _toolSerializationVersion = toolSerializationVersion;
        }

        /// <summary>
        /// Binds to a legacy type that no longer exists based on the type name and the assembly name
        /// </summary>
        /// <param name="assemblyName">The name of the assembly</param>
        /// <param name="typeName">The name of the type</param>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Each check compares the whole name with case-sensitive ordinal equality and the
            // first match wins. Order only matters where names overlap, as with the list check
            // near the end. Both this name and SidParameterName further down bind to the same
            // ParameterName type.
            if(typeName.Equals("Obtanix.Sid.Descriptors.NullParameterName"))
            {
                return typeof(Sid.Descriptors.ParameterName);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.CommandButton"))
            {
                return typeof(FunctionButton);
            }

            // Two former label names share one descriptor. The old nested TextDir enum of
            // OrientableLabel is mapped separately at the end.
            if (typeName.Equals("Obtanix.ToolKit.Tool.OrientableLabel") ||
                typeName.Equals("Obtanix.ToolKit.Tool.ToolLabel") )
            {
                return typeof(ToolLabelDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.LogicManager"))
            {
                // Changed namespace of class LogicManager
                return typeof(LogicManager.LogicManager);
            }

            // Version13FormatClassConverter reads the stored format string, such as "f2", and
            // rebuilds a NumberFormat from it.
            if (typeName.Equals("Obtanix.ToolKit.Tool.Format"))
            {
                // Formatter class could not find appropriate message type.  Needed to rename class specificly for serialization compatibility.
                return typeof(Version13FormatClassConverter);
            }

            // Old class name was nested under Format class but is not anymore.
            if(typeName.Equals("Obtanix.ToolKit.Tool.Format+NumberFormatType"))
            {
                return typeof(NumberFormat.NumberFormats);
            }

            if (typeName.Equals("Obtanix.Sid.XmlEventStatusDescriptor"))
            {
                return typeof(Sid.Descriptors.EventStatusDescriptor);
            }

            // These four names map to DeceasedClass, whose serialization constructor reads
            // nothing, so their stored data is skipped and an empty object takes their place.
            if (typeName.Equals("Obtanix.ToolKit.Tool.BooleanFormat") ||
                typeName.Equals("Obtanix.Sid.Descriptors.BitDescriptor") ||
                typeName.Equals("Obtanix.ToolKit.Tool.ImageRepository") ||
                typeName.Equals("Obtanix.ToolKit.Tool.WgTimeRow"))
            {
                return typeof(DeceasedClass);
            }

            if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor+AccessType"))
            {
                return typeof(Sid.AccessType);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.ToolVersion"))
            {
                return typeof(ToolDocument.ToolVersion);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.StaticImage"))
            {
                return typeof(StaticImageDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.RoundGaugePanel"))
            {
                return typeof(RoundGaugePanelDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.NavigationButton"))
            {
                return typeof(NavigationButtonDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.ParameterGroup"))
            {
                return typeof(ParameterGroupDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.TextRow"))
            {
                return typeof(TextRowDescriptor);
            }

            // Renamed LedRow -> LedRowDescriptor
            if (typeName.Equals("Obtanix.ToolKit.Tool.LedRow") ||
                typeName.Equals("Obtanix.ToolKit.Tool.LedRowDescriptor"))
            {
                // The intermediate LedRowDescriptor name is caught here too, so files using either
                // naming read as LedViewDescriptor; the CheckBox and String pairs below follow the
                // same pattern.
                return typeof(LedViewDescriptor);
            }

            // Renamed CheckBoxRow -> CheckBoxRowDescriptor
            if (typeName.Equals("Obtanix.ToolKit.Tool.CheckBoxRow") ||
                typeName.Equals("Obtanix.ToolKit.Tool.CheckBoxRowDescriptor"))    
            {
                return typeof(CheckBoxViewDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.EnumerationRow"))
            {
                return typeof(EnumerationRowDescriptor);
            }

            // Renamed StringRow -> StringRowDescriptor
            if (typeName.Equals("Obtanix.ToolKit.Tool.StringRow") ||
                typeName.Equals("Obtanix.ToolKit.Tool.StringRowDescriptor"))
            {
                return typeof(StringViewDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.DateTimeRowDescriptor"))
            {
                return typeof(DateTimeViewDescriptor);
            }

            // Both the panel name and its later descriptor name bind to SwitchableImageDescriptor.
            if (typeName.Equals("Obtanix.ToolKit.Tool.ToolKitImagePanel") ||
                typeName.Equals("Obtanix.ToolKit.Tool.ToolKitImagePanelDescriptor"))
            {
                return typeof(SwitchableImageDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.LookupTable2D"))
            {
                return typeof(LookupTable2DDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.LookupTable3D"))
            {
                return typeof(LookupTable3DDescriptor);
            }

            // The name is computed from the current SwitchablePanelView type, so data stored under
            // the view's own full name is read as its descriptor.
            if (typeName.Equals(typeof(SwitchablePanelView).ToString()))
            {
                return typeof(SwitchablePanelViewDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.MomentaryButton"))
            {
                return typeof(MomentaryButtonDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.FunctionButton"))
            {
                return typeof(FunctionButtonDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.ToggleButton"))
            {
                // Changed name of class ToggleButton to ToggleButtonDescriptor
                return typeof(ToggleButtonDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.EventStatus"))
            {
                // Changing the namespace of class EventStatus
                return typeof(EventStatusControlDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.BufferedEditingPanel.BufferedEditingPanelDescriptor"))
            {
                return typeof(BufferedEditingViewDescriptor);
            }

            // The old TrendChart name always reads as the old chart descriptor, whatever the
            // version; the version test below only applies to TrendChartDescriptor.
            if (typeName.Equals("Obtanix.ToolKit.Tool.Trending.TrendChart"))
            {
                return typeof(OldTrendChartDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.LogicManager.LogicManager"))
            {
                return typeof(LogicManagerControlDescriptor);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.BarChart.BarChart"))
            {
                return typeof(BarChartDescriptor);
            }

            // DateTimeAxis was not implemented for versions prior to the enhanced trend chart.
            if (typeName.Equals("Obtanix.ToolKit.Tool.Trending.TrendChartDescriptor") && _toolSerializationVersion < (int)ToolDocument.ToolDocumentVersion.EnhancedTrendChart)
            {
                // Example: a document whose version is below EnhancedTrendChart reads
                // TrendChartDescriptor data as OldTrendChartDescriptor. At or above that version,
                // no check matches and the name is resolved by the fallback at the end.
                return typeof(OldTrendChartDescriptor);
            }

            // Changed name of class MomentaryBooleanFunctionDescriptor to MomentaryFunctionDescriptor
            if (typeName.Equals("Obtanix.Sid.Descriptors.MomentaryBooleanFunctionDescriptor"))
            {
                return typeof(MomentaryFunctionDescriptor);
            }

            // Changed namespace of class EventStatusControlDescriptor
            if (typeName.Equals("Obtanix.ToolKit.Tool.EventStatusControlDescriptor"))
            {
                return typeof(EventStatusControlDescriptor);
            }

            // Renamed class SidParameterName -> ParameterName
            if (typeName.Equals("Obtanix.Sid.Descriptors.SidParameterName"))
            {
                return typeof(Sid.Descriptors.ParameterName);
            }

            // Renamed class DeviceParameterName -> ToolParameterName
            if (typeName.Equals("Obtanix.Sid.Descriptors.DeviceParameterName"))
            {
                return typeof(DataAccess.ToolParameterName);
            }

            // Renamed class DesignedDeviceApplication in the Sid DLL -> DataAccess DLL
            if (typeName.Equals("Obtanix.Sid.DesignedDeviceApplication"))
            {
                return typeof(DataAccess.DesignedDeviceApplication);
            }

            // Moved class DeviceNamesList in the Sid DLL -> DataAccess DLL
            if (typeName.Equals("Obtanix.Sid.DeviceNamesList"))
            {
                return typeof(DataAccess.DeviceNamesList);
            }

            // Renamed class DeviceParameterName -> ToolParameterName
            if (typeName.Equals("Obtanix.DataAccess.DeviceParameterName"))
            {
                // Both the Sid and DataAccess spellings of DeviceParameterName end up as
                // ToolParameterName.
                return typeof(DataAccess.ToolParameterName);
            }

            // Renamed class DesignedDeviceApplication in the Sid DLL -> DataAccess DLL
            if (typeName.Contains("Obtanix.Sid.DesignedDeviceApplication") && typeName.Contains("System.Collections.Generic.List"))
            {
                // Contains is used because a generic list's type name embeds its element type's
                // name. Any name containing both fragments binds to a list of the DataAccess
                // class. The exact old class name was already handled above, so it never reaches
                // this check.
                return typeof(System.Collections.Generic.List<DataAccess.DesignedDeviceApplication>);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.XYChart.LineStyles"))
            {
                // The old LineStyles name binds to the nested LineStyle type, and the old
                // LineStyle name binds to SerializableLineStyle.
                return typeof(LineStyles.LineStyle);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.XYChart.LineStyle"))
            {
                return typeof(LineStyles.SerializableLineStyle);
            }

            if(typeName.Equals("Obtanix.Localize.LocalizedEventStatusCommands"))
            {
                // Version47FormatClassConverter reads the stored descriptor and localization
                // indexes and rebuilds the command-to-text dictionary.
                return typeof(Version47FormatClassConverter);
            }

            if (typeName.Equals("Obtanix.ToolKit.Tool.OrientableLabel+TextDir"))
            {
                return typeof(ToolLabelDescriptor.TextDir);
            }

            // Fallback for every unmatched name: typeName and assemblyName are joined into an
            // assembly-qualified name. Type.GetType returns null rather than throwing when that
            // type can't be loaded.
            return Type.GetType(typeName + "," + assemblyName);
        }
    }
}
