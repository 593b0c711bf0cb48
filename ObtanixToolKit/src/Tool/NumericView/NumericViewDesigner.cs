/*
 * Controls the design-time property grid and smart-tag actions for a numeric view that is hosted
 * in an ElementHost. A static constructor builds the fixed list of grid properties from a
 * throwaway view model. PostFilterProperties keeps only those properties plus the view model's
 * visible dynamic properties, in that order, and drops everything else, including events. Drag and
 * drop is switched off once the component is attached.
 */
namespace Obtanix.ToolKit.Tool.NumericView
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Diagnostics.Contracts;
  using System.Linq.Expressions;

  using Obtanix.DataAccess;
  using Obtanix.Localize;
  using Obtanix.Sid;
  using Obtanix.Sid.Descriptors;
  using Obtanix.ToolKit.WpfUtility;
  using System.Windows;
  using Obtanix.ToolKit.Tool.Shared;
  using Obtanix.ToolKit.ToolGraph;

  /// <summary>
  /// Designer for the <see cref="NumericView"/>
  /// </summary>
  class NumericViewDesigner : ShareableControlDesigner
  {
    /// <summary>
    /// Built on first access and then reused.
    /// </summary>
    private DesignerActionListCollection _actionLists;

    public NumericViewDesigner()
    {
    }

    public override void Initialize(IComponent component)
    {
      base.Initialize(component);
      // Turned off after base initialization so the base setup cannot override it.
      EnableDragDrop(false);
    }
    protected override void PostFilterProperties(IDictionary properties)
    {
      // The fixed names come first, so they appear ahead of the dynamic automation properties.
      List<string> propertyNames = new List<string>(_propertyNames);

      // For automation properties
      NumericViewViewModel viewModel = (NumericViewViewModel)((FrameworkElement)((ElementHost)Component).Child).DataContext;
      // The cast chain requires the component to be an ElementHost whose child is a
      // FrameworkElement with a NumericViewViewModel as its DataContext; anything else throws
      // InvalidCastException.
      propertyNames.AddRange(viewModel.VisibleDynamicProperties);

      // Save PropertyDescriptors - otherwise they will be null when the new object is created
      PropertyDescriptor[] descriptors = new PropertyDescriptor[propertyNames.Count];
      for (int i = 0; i < propertyNames.Count; ++i)
      {
        descriptors[i] = (PropertyDescriptor)properties[propertyNames[i]];
      }

      // Don't show this control's events
      properties.Clear();

      // Put properties into the right order
      for (int i = 0; i < propertyNames.Count; ++i)
      {
        // Reinserts only the chosen descriptors, in list order, into the dictionary that was
        // cleared above.
        properties[propertyNames[i]] = descriptors[i];
      }

      // The shared and content properties must have been filtered out by this point.
      Contract.Assert(!properties.Contains("Shared"));
      Contract.Assert(!properties.Contains("Content"));
      base.PostFilterProperties(properties);
    }

    public override DesignerActionListCollection ActionLists
    {
      get
      {
        // The single action list wraps the current component.
        if (_actionLists == null)
        {
          _actionLists = new DesignerActionListCollection { new BasicActionList(Component) };
        }
        return _actionLists;
      }
    }

    /// <summary>
    /// Get all property names to show.
    /// </summary>
    static NumericViewDesigner()
    {
      // A dummy read-only 16-bit integer parameter with no descriptor provider is enough to build
      // a view model whose member names can be read.
      NumericViewViewModel vm = new NumericViewViewModel(new NumericViewDescriptor(new ToolParameterName("dummy"),
        new ParameterDescriptor("dummy", null, 0, AccessType.ReadOnly, false, new IntegerDescriptor(16, false), null, null, null), null), null, true);
      // Names come from lambda expressions over view-model members rather than string literals,
      // and their order is the order shown in the grid.
      _propertyNames = new string[]
        { 
                BindingHelper.Name(() => vm.Location),
                BindingHelper.Name(() => vm.Size),
                BindingHelper.Name(() => vm.Identifier),
                BindingHelper.Name(() => vm.ParameterName),
                BindingHelper.Name(() => vm.DeviceName),
                BindingHelper.Name(() => vm.UpdateContinuously),
                BindingHelper.Name(() => vm.IdentifierPosition),
                BindingHelper.Name(() => vm.NumberFormat),
                BindingHelper.Name(() => vm.Units),
        };
    }

    static string[] _propertyNames;
  }
}
