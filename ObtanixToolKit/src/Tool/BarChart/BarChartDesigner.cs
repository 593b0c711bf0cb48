/*
 * Supports the bar chart control at design time. When a toolbox item carrying parameter
 * descriptors is dragged over the control, each parameter is turned into a Bar and checked against
 * the chart descriptor held in the control's Tag before the drop is accepted. Dropping adds the
 * accepted bars between component-change notifications. The designer also cuts the property grid
 * down to a fixed list of names and supplies a smart-tag panel whose properties forward to the
 * BarChart component. Drag and drop is switched on in Initialize and off again in Dispose.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.PropertyLinks.ToolLinks;

namespace Obtanix.ToolKit.Tool.BarChart
{
    internal class BarChartDesigner : ShareableControlDesigner
    {
        // DesignerActionItems collection.
        private DesignerActionListCollection _actionLists;

        // Public Designer constructor required by the designer infrastructure.
        public BarChartDesigner()
        {
        }

        /// <summary>
        /// The base initialization runs first so the designer is attached to its component before
        /// drag-and-drop events start arriving.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            // Initialize the Designer.
            base.Initialize(component);

            // Enable Drag&Drop events
            EnableDragDrop(true);
        }

        protected override void Dispose(bool disposing)
        {
            // Drag and drop is turned off only on explicit disposal; a finalizer call skips
            // straight to the base.
            if (disposing)
            {
                // Disable Drag&Drop events
                EnableDragDrop(false);
            }

            // Pass through to base implementation
            base.Dispose(disposing);
        }

        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs de)
        {
            // Perform base class behavior
            base.OnDragEnter(de);

            // Only drags carrying a ToolKitToolboxItem can be accepted; any other data gets no
            // drop effect.
            if (de.Data.GetDataPresent(typeof (ToolKitToolboxItem)))
            {
                var toolkitToolboxItem = de.Data.GetData(typeof (ToolKitToolboxItem)) as ToolKitToolboxItem;
                // An item without parameter descriptors is refused outright.
                if (toolkitToolboxItem == null || toolkitToolboxItem.ParameterDescriptors == null)
                {
                    de.Effect = System.Windows.Forms.DragDropEffects.None;
                    return;
                }

                // The control's Tag is expected to hold the chart descriptor, which decides
                // through CanAddChild whether each bar fits.
                var parent = Control.Tag as BarChartDescriptor;
                // Every parameter must pass all three checks, and the first failure rejects the
                // whole drag. For example, an item with two parameters where the second is not
                // numeric shows no drop effect even though the first would fit.
                foreach (var paramDesc in toolkitToolboxItem.ParameterDescriptors)
                {
                    // The Bar is built before the type checks; a value that is not a
                    // ParameterDescriptor becomes null here, but such entries are refused just
                    // below.
                    var childControlDescriptor = CreateBar(paramDesc.Key, paramDesc.Value as ParameterDescriptor, toolkitToolboxItem.DescriptorProvider);
                    // The type must match exactly, so a class derived from ParameterDescriptor is
                    // refused as well.
                    if ((paramDesc.Value != null) && (paramDesc.Value.GetType() != typeof (ParameterDescriptor)))
                    {
                        de.Effect = System.Windows.Forms.DragDropEffects.None;
                        return;
                    }
                    // A null value skips both type checks, leaving CanAddChild as the only test.
                    if ((paramDesc.Value != null) && ((ParameterDescriptor) paramDesc.Value).DataTypeDescriptor is INumericDescriptor == false)
                    {
                        de.Effect = System.Windows.Forms.DragDropEffects.None;
                        return;
                    }

                    if (parent.CanAddChild(childControlDescriptor) == false)
                    {
                        de.Effect = System.Windows.Forms.DragDropEffects.None;
                        return;
                    }
                }
                // All parameters passed, so whatever effect the drag source allows is used.
                de.Effect = de.AllowedEffect;
            }
            else
            {
                de.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

        /// <summary>
        /// The bar's identifier is the application's default identifier for that parameter name,
        /// converted to a string.
        /// </summary>
        private Bar CreateBar(ToolParameterName toolParamName, ParameterDescriptor paramDesc, IDescriptorProvider descrProvider)
        {
            return new Bar(toolParamName, paramDesc, descrProvider, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParamName).ToString());
        }

        /// <summary>
        /// No type checks are repeated here. Entries whose value is not a ParameterDescriptor are
        /// skipped, and every other bar is added only if the chart descriptor accepts it. The
        /// changing and changed notifications bracket the additions so the designer host sees them
        /// as one component change.
        /// </summary>
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs de)
        {
            // Perform base class behavior
            base.OnDragDrop(de);

            // Notify designer host that Components are changing 
            RaiseComponentChanging(null);

            // Retrieve the toolbox item
            var toolkitToolboxItem = (ToolKitToolboxItem) de.Data.GetData(typeof (ToolKitToolboxItem));

            var parent = Control.Tag as BarChartDescriptor;
            foreach (var paramDesc in toolkitToolboxItem.ParameterDescriptors)
            {
                // Create childControlDescriptor with parameter data
                // This is a design time class - it can't have a ParameterName or URI, because they throw exceptions
                // in design time.
                var parameterDescriptor = paramDesc.Value as ParameterDescriptor;

                var childControlDescriptor = CreateBar(paramDesc.Key, parameterDescriptor, toolkitToolboxItem.DescriptorProvider);
                if ((parameterDescriptor != null) && (parent.CanAddChild(childControlDescriptor)))
                {
                    parent.AddChild(childControlDescriptor);
                }
            }

            // Notify the designer host that Component changed 
            RaiseComponentChanged(null, null, null);
        }

        /// <summary>
        /// Reduces the grid to the listed names, then lets the base class add its own properties on
        /// top.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Propties to add
            string[] filterProperties =
            {
                "Size", "Location", "Height", "Width", "Top", "Bottom",
                "HighValue", "LowValue", "BarColor",
                "ChartTitle", "GridAxisTitle", "ParameterNameAxisTitle",
                "MajorGrid", "MinorGrid", "Orientation",
                "DisplayChartValues",
                "NumberFormat"
            };
            // The descriptors are copied out first because the Clear below removes them from the
            // dictionary.
            var invokeProps = new PropertyDescriptor[filterProperties.Length];

            // Store off property descriptors that we will add in the next step.  They seem to disappear otherwise. 
            for (int i = 0; i < filterProperties.Length; i++)
            {
                invokeProps[i] = (PropertyDescriptor) properties[filterProperties[i]];
            }

            // Revert to properties defined in the ShareableControlDesigner class 
            properties.Clear();

            // Add back the Smart Tag properties
            for (int i = 0; i < filterProperties.Length; i++)
            {
                // Puts back exactly the saved descriptors under their original names, in list
                // order.
                properties[filterProperties[i]] = invokeProps[i];
            }

            // Add back the properties defined in the base class 
            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// The list collection is built on first access, cached in _actionLists and reused on every
        /// later call.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new FunctionActionList(Component));
                }
                return _actionLists;
            }
        }

        #region Nested type: FunctionActionList

        /// <summary>
        /// Supplies the smart-tag panel. Each property reads and writes straight through to the
        /// BarChart, so panel edits change the component itself.
        /// </summary>
        private class FunctionActionList : ShareableDesignerActionList
        {
            private readonly BarChart _barChart;

            public FunctionActionList(IComponent component)
                : base(component)
            {
                // The component is expected to be a BarChart; every item and property below goes
                // through this field.
                _barChart = component as BarChart;
            }

            /// <summary>
            /// Each title item is offered only while that title has no localization index, while
            /// the other items always appear. With every title unset the panel has eleven items; if
            /// ChartTitle already has an index, it has ten.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                var items = new DesignerActionItemCollection();

                // Properties Add Chart Title if it is already set by the tool skip it.
                if (string.IsNullOrEmpty(_barChart.ChartTitle.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("ChartTitle", "Chart Title", "Appearance"));
                }
                // Add GridAxisTitle if it is already set by tool skip it.
                if (string.IsNullOrEmpty(_barChart.GridAxisTitle.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("GridAxisTitle", "Grid Axis Title", "Axis Title"));
                }
                //Add ParameterNameAxisTitle
                if (string.IsNullOrEmpty(_barChart.ParameterNameAxisTitle.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("ParameterNameAxisTitle", "Parameter Name Axis Title", "Axis Title"));
                }

                items.Add(new DesignerActionPropertyItem("DisplayChartValues", "Display Chart Values", "Appearance"));
                items.Add(new DesignerActionPropertyItem("BarColor", "Bar Color", "Appearance"));
                items.Add(new DesignerActionPropertyItem("Orientation", "Orientation", "Layout"));
                items.Add(new DesignerActionPropertyItem("HighValue", "High Value", "Scale"));
                items.Add(new DesignerActionPropertyItem("LowValue", "Low Value", "Scale"));
                items.Add(new DesignerActionPropertyItem("MajorGrid", "Major Grid", "Scale"));
                items.Add(new DesignerActionPropertyItem("MinorGrid", "Minor Grid", "Scale"));
                // ShareControl is looked up by name on this action list when the item is chosen.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            #region Properties

            /// <summary>
            /// Both grid counts are plain integers passed to the chart unchanged.
            /// </summary>
            public int MajorGrid
            {
                get { return _barChart.MajorGrid; }
                set { _barChart.MajorGrid = value; }
            }

            public int MinorGrid
            {
                get { return _barChart.MinorGrid; }
                set { _barChart.MinorGrid = value; }
            }

            /// <summary>
            /// Colors, range limits and flags are forwarded as they are, with no validation here;
            /// LowValue is not checked against HighValue.
            /// </summary>
            public SerializableColor BarColor
            {
                get { return _barChart.BarColor; }
                set { _barChart.BarColor = value; }
            }

            public float HighValue
            {
                get { return _barChart.HighValue; }
                set { _barChart.HighValue = value; }
            }

            public float LowValue
            {
                get { return _barChart.LowValue; }
                set { _barChart.LowValue = value; }
            }

            /// <summary>
            /// Titles appear in the panel as plain strings. The getter returns the title's
            /// ToString, and the setter replaces the whole title with a new LocalizedString built
            /// from the typed text.
            /// </summary>
            public string ParameterNameAxisTitle
            {
                get { return _barChart.ParameterNameAxisTitle.ToString(); }
                set { _barChart.ParameterNameAxisTitle = new LocalizedString(value); }
            }

            public string GridAxisTitle
            {
                get { return _barChart.GridAxisTitle.ToString(); }
                set { _barChart.GridAxisTitle = new LocalizedString(value); }
            }


            public string ChartTitle
            {
                get { return _barChart.ChartTitle.ToString(); }
                set { _barChart.ChartTitle = new LocalizedString(value); }
            }

            public bool DisplayChartValues
            {
                get { return _barChart.DisplayChartValues; }
                set { _barChart.DisplayChartValues = value; }
            }

            /// <summary>
            /// Orientation is forwarded to the chart as it is.
            /// </summary>
            public ChartOrientation Orientation
            {
                get { return _barChart.Orientation; }
                set { _barChart.Orientation = value; }
            }

            #endregion
        }

        #endregion
    }
}
