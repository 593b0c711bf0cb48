/*
 * A design-time designer for trend chart controls. It accepts toolbox items dragged onto the chart
 * only when every parameter they carry is numeric and not an enumerated integer. On drop, it adds
 * each parameter as a plot through ITrendChart.Add, wrapped in component-changing and
 * component-changed notifications. Drag-drop is switched on in Initialize and off in Dispose. The
 * property grid is cut down to a fixed list, and a smart-tag list exposes TimeSpan, SampleRate and
 * a sharing command.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

class OldTrendChartDesigner : ShareableControlDesigner
{
    public override void Initialize(IComponent component)
    {
        base.Initialize(component);

        this.EnableDragDrop(true);
    }

    protected override void Dispose(bool disposing)
    {
        this.EnableDragDrop(false);

        base.Dispose(disposing);
    }
    
    /// <summary>
    /// Acceptance is all or nothing: a single unsuitable descriptor refuses the whole item. An item
    /// whose descriptor collection is empty passes the loop and is accepted.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs de)
    {
        base.OnDragEnter(de);

        if (!de.Data.GetDataPresent(typeof(ToolKitToolboxItem)))
        {
          de.Effect = DragDropEffects.None;
          return;
        }

        var item = de.Data.GetData(typeof(ToolKitToolboxItem))
            as  ToolKitToolboxItem;

        if (item == null || item.ParameterDescriptors == null)
        {
            de.Effect = DragDropEffects.None;
            return;
        }

        // Only plot the parameter if it is numeric.
        foreach (var nameDescrPair in item.ParameterDescriptors)
        {
            // Enumerated integers count as numeric descriptors, so they are excluded explicitly.
            var pDescriptor = nameDescrPair.Value as ParameterDescriptor;
            if (pDescriptor == null || 
                !(pDescriptor.DataTypeDescriptor is INumericDescriptor) || 
                pDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
            {
                de.Effect = DragDropEffects.None;
                return;
            }
        }

        // Accepts with whatever effects the drag source offers.
        de.Effect = de.AllowedEffect;
    }

    /// <summary>
    /// Relies on OnDragEnter having filtered the item, so the cast and the descriptors are used
    /// without checks.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs de)
    {
        // Raise events
        base.OnDragDrop(de);

        // The changing and changed calls bracket the adds so the designer host learns the
        // component was modified.
        this.RaiseComponentChanging(null);

        ToolKitToolboxItem item = (ToolKitToolboxItem)de.Data.GetData(typeof(ToolKitToolboxItem));

      foreach (var nameDescrPair in item.ParameterDescriptors)
      {
          // The exact-type comparison means subclasses of ParameterDescriptor are passed over.
          if (nameDescrPair.Value != null && 
            nameDescrPair.Value.GetType() == typeof(ParameterDescriptor))
          {
            // New plot from dropped item.
            ITrendChart tc = (ITrendChart)Control;

            tc.Add(
                nameDescrPair.Key, 
                (ParameterDescriptor)nameDescrPair.Value,
                GetLocalizedEnumeration(item.DescriptorProvider, nameDescrPair)); 
          }
      }

      this.RaiseComponentChanged(null, null, null);
    }
    
    
    /// <summary>
    /// Keeps only the eight listed properties in the property grid. Each descriptor is read before
    /// Clear, because Clear would drop them. For example, a control with dozens of properties ends
    /// up showing just Size, Location, Height, Width, Top, Bottom, TimeSpan and SampleRate.
    /// </summary>
    protected override void PostFilterProperties(IDictionary properties)
    {
        string[] propertyNames = { "Size", "Location", "Height", "Width", "Top", "Bottom", "TimeSpan", "SampleRate" }; 
        PropertyDescriptor[] propertyDescrs = new PropertyDescriptor[propertyNames.Length];

        // Get the propertyDescrs of interest.
        for (int i = 0; i < propertyNames.Length; i++)
        {
        propertyDescrs[i] = (PropertyDescriptor)properties[propertyNames[i]]; 
        }

        // Remove existing propertyDescrs, including the ones of interest.
        properties.Clear();

        // Add only the propertyDescrs of interest. 
        for (int j = 0; j < propertyNames.Length; j++)
        {
        properties[propertyNames[j]] = propertyDescrs[j]; 
        } 

        base.PostFilterProperties(properties);
    }

    private DesignerActionListCollection _actionLists;
    /// <summary>
    /// Created on first access and cached for the designer's lifetime.
    /// </summary>
    public override DesignerActionListCollection ActionLists
    {
        get
        {
            if (_actionLists == null)
            {
                _actionLists = new DesignerActionListCollection();
                _actionLists.Add(new FunctionActionList(this.Component));
            }

            return _actionLists;
        }
    }

    /// <summary>
    /// Assumes the pair's value is a ParameterDescriptor, which OnDragDrop checks before calling.
    /// </summary>
    private LocalizedEnumeration GetLocalizedEnumeration(
          IDescriptorProvider descrPrvdr, KeyValuePair<ToolParameterName, IParameterDescriptor> nameDescrPair)
    {
        ParameterDescriptor pDescr = (ParameterDescriptor)nameDescrPair.Value;
        ExpressionDescriptor eDescr = pDescr.ExpressionDescriptor;

        // When the parameter carries an expression, the calculated parameter is looked up under
        // the dropped key's device name and the expression's parameter name.
        if (eDescr != null)
        {
            // The datatype of the physical parameter is abused as the datatype of the calculated parameter,
            // because the calculation parameter is only created in the simulation environment.
            // Let's retrieve the full calculation parameter descriptor, if available.
            ToolParameterName calculatedParameterName =
              new ToolParameterName(nameDescrPair.Key.DeviceName, eDescr.ParameterName);
            // If the provider returns null, the dropped descriptor is used unchanged.
            ParameterDescriptor fullPDescr = descrPrvdr.ParameterDescriptor(calculatedParameterName);

            // Use the full calculation parameter descriptor if available.
            if (fullPDescr != null)
            {
                pDescr = fullPDescr;
            }
        }

        return LocalizedEnumeration.Get(pDescr);
    }

    /// <summary>
    /// DesignerActionPropertyItem binds by name, so the "TimeSpan" and "SampleRate" items need the
    /// matching properties below. "ShareControl" must resolve to a method of that name on this
    /// list.
    /// </summary>
    class FunctionActionList : ShareableDesignerActionList
    {
        private ITrendChart _trendChart;

        public FunctionActionList(IComponent component) : base(component)
        {
            _trendChart = component as ITrendChart;
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();

            // The third argument is the category the smart-tag panel groups the item under.
            items.Add(new DesignerActionPropertyItem("TimeSpan", "Time Span", "Data"));
            items.Add(new DesignerActionPropertyItem("SampleRate", "Sample Rate", "Data"));
            items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

            return items;
        }

        /// <summary>
        /// Both properties pass straight through to the chart, so edits in the panel change the
        /// control directly.
        /// </summary>
        public Int32 SampleRate
        {
            get { return _trendChart.SampleRate; }
            set { _trendChart.SampleRate = value; }
        }

        public TimeSpan TimeSpan
        {
            get { return _trendChart.TimeSpan; }
            set { _trendChart.TimeSpan = value; }
        }
    }
}
}
