/*
 * Turns a numeric-view descriptor into an export line, into search hits over its identifier and
 * units, and into a render call on a graph renderer. It also keeps localization keys for the
 * identifier, units and enumeration in step with the parameter name. A specification change runs
 * the same descriptor refresh that the constructor uses, so the enumeration, increment limits,
 * units and read-only flag are re-derived from the new parameter descriptor.
 */
namespace Obtanix.ToolKit.Tool.NumericView
{
  using System.Windows.Forms;
  using Obtanix.DataAccess;
  using Obtanix.DataAccess.Serialization;
  using Obtanix.ToolKit.ToolGraph;
  using System;
  using System.Collections.Generic;
  using Obtanix.Localize;
  using Obtanix.Utility;
  using Obtanix.ToolKit.Search;
  using System.Text.RegularExpressions;
  using System.ComponentModel;
  using Obtanix.ToolKit.Tool.Shared;
  using Obtanix.Sid.Descriptors;
  using System.Drawing;
  using System.Resources;
  using System.Globalization;

  public partial class NumericViewDescriptor : Node, IDeviceAssociate, IParameterAssociate
  {
    public IControlDescriptor DeepCopy()
    {
      return new NumericViewDescriptor(this);
    }

    public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
    {
      // Looks the value up by the parameter name alone; the device half of the tool parameter name
      // plays no part here.
      var paramVal = paramDoc.Parameter(ParameterName);

      // The property pattern matches only a non-null value, so a missing parameter and a
      // read-restricted one both export nothing.
      if (paramVal is {IsReadRestricted: false })
      {
        // The caller's hierarchical name is extended in place with this view's identifier before
        // rendering.
        hierarchicalName.AddSubordinate(Identifier.ToString());
        // The raw value is first formatted with the view's number format and culture. With an
        // enumeration, that string is mapped to its display text; otherwise the formatted number
        // itself is exported.
        var value = Enumeration != null ? Enumeration.GetDisplayValue(paramVal.ValueAsString(NumberFormat.ToString(), cultureInfo)).ToString() :
          paramVal.ValueAsString(NumberFormat.ToString(), cultureInfo);
        formatter.RenderBasicParameter(hierarchicalName, value, Units.ToString());
      }
    }

    /// <summary>
    /// The specification has changed
    /// </summary>
    /// <param name="deviceApplications">The new specification</param>
    /// <param name="specificationChangedReport">Report where warnings can be posted</param>
    /// <param name="synchronizingObject">Object for marshalling calls to the user interface thread</param>
    public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
    {
      // A parameter that the new specification no longer defines leaves the descriptor exactly as
      // it was.
      ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
      if (parameterDescriptor != null)
      {
        // Re-derives the enumeration, percentage limits, units lock and read-only flag from the
        // new descriptor.
        SetParameterDescriptor(parameterDescriptor, deviceApplications);
      }
    }

    public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
    {
      List<SearchResultItem> items = new List<SearchResultItem>();
      // Identifier and units are tested separately, so one search can return zero, one or two
      // items. An invalid pattern makes Regex.IsMatch throw ArgumentException.
      if (null != Identifier && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
      {
        items.Add(new SearchResultItem(false, Identifier.ToString()));
      }
      if (null != Units && Regex.IsMatch(Units.ToString(), searchExpression, options))
      {
        items.Add(new SearchResultItem(false, Units.ToString()));
      }
      return items;
    }

    public void AddLocalizationIndicesTo(ICollection<string> indices)
    {
      indices.Add(Identifier.LocalizationIndex);
      indices.Add(Units.LocalizationIndex);
      _enumeration.AddLocalizationIndicesTo(indices);
    }

    public void AssignLocalizationIndices()
    {
      // Keeps each default text and attaches an index computed from the parameter-name path
      // together with that text.
      Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
      Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
      _enumeration.AssignLocalizationIndices();
    }

    public void ClearLocalizationIndices()
    {
      // Rebuilds both strings from their default text only, which drops their localization
      // indices.
      Identifier = new LocalizedString(Identifier.DefaultText);
      Units = new LocalizedString(Units.DefaultText);
      _enumeration.ClearLocalizationIndicies();
    }

    public override void Specify(IGraphRenderer formatter)
    {
      // Hands every presentation setting to the renderer in one call; IsShared comes from the Node
      // base.
      formatter.RenderNumericView(_toolParameterName, Identifier, NumberFormat, Units, AllowFastIncrement, AllowSlowIncrement, FastIncrementPercentage, SlowIncrementPercentage, ReadOnly, TabIndex, UpdateContinuously, Location, Size, IsShared);
    }
  }
}
