/*
 * Event-status column backed by localized constant strings, kept in sync with every view column it
 * builds. Each ViewColumn read creates a ConstantStringViewColumn, binds its width, header text,
 * visibility and constant strings to this object, and tracks it until that view column is
 * disposed. When the constant strings raise Changed, every tracked view column receives the
 * current set. Serialization adds only the constant strings to the base data.
 */
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
  [Serializable]
  public class EventStatusConstantStringColumn : EventStatusColumn, ISerializable
  {
    LocalizedEventStatusConstantString _constantStrings;
    /// <summary>
    /// Tracks each view column handed out by ViewColumn with the bindings that connect it to this
    /// column; entries leave on the view column's Disposed event or on Dispose.
    /// </summary>
    readonly Dictionary<ViewColumn, BindingCollection> _bindings = new Dictionary<ViewColumn, BindingCollection>();

    public EventStatusConstantStringColumn(ConstantStringViewColumn column)
      : base(column)
    {
      ConstantStrings = column.ConstantStrings;
    }

    public EventStatusConstantStringColumn(EventStatusDescriptor.AttributeDescriptor attribute, LocalizedEventStatusConstantString constantStrings)
      : base(attribute)
    {
      ConstantStrings = constantStrings;
    }

    protected EventStatusConstantStringColumn(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _constantStrings = info.Get<LocalizedEventStatusConstantString>("_localizedEventStatusConstantString");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("_localizedEventStatusConstantString", _constantStrings);
    }

    [OnDeserialized]
    void Deserialized(StreamingContext context)
    {
      // The deserialization constructor sets the field directly without subscribing, so the
      // Changed handler is attached here.
      Subscribe_constantString_Changed();
    }

    public override void Dispose()
    {
      // Unhook every view column before clearing, so a later disposal of one does not call
      // RemoveBindings against the emptied dictionary.
      foreach (KeyValuePair<ViewColumn, BindingCollection> item in _bindings)
      {
        item.Key.Disposed -= Column_Disposed;
        item.Value.Dispose();
      }
      _bindings.Clear();

      Unsubscribe_constantString_Changed();
      base.Dispose();
    }

    public LocalizedEventStatusConstantString ConstantStrings
    {
      get { return _constantStrings; }
      set
      {
        // Detach from the old set before replacing it so its Changed events no longer reach this
        // column; a null value leaves no subscription.
        Unsubscribe_constantString_Changed();
        _constantStrings = value;
        Subscribe_constantString_Changed();
        SignalPropertyChanged("ConstantStrings");
      }
    }

    public override EventStatusColumn DeepClone()
    {
      // The clone gets its own deep copy of the constant strings rather than sharing this column's
      // set.
      return new EventStatusConstantStringColumn(this.Descriptor, _constantStrings.DeepClone())
      {
        Width = this.Width,
        Visible = this.Visible,
        HeaderText = this.HeaderText
      };
    }

    public override ViewColumn ViewColumn
    {
      // Each get makes and registers a new view column, so repeated reads add further entries to
      // _bindings.
      get
      {
        ConstantStringViewColumn viewColumn = new ConstantStringViewColumn(Name, Descriptor, new ValueExtractor());
        viewColumn.HeaderText = HeaderText;
        viewColumn.Width = Width;
        viewColumn.Visible = Visible;
        viewColumn.Tag = this;
        viewColumn.ConstantStrings = _constantStrings;

        AddBindings(viewColumn);
        return viewColumn;
      }
    }

    protected override void AddBindings(ViewColumn column)
    {
      column.Disposed += Column_Disposed;
      // Dictionary.Add throws if the same view column is bound twice.
      _bindings.Add(column, new BindingCollection(this, column, new string[] { "Width", "HeaderText", "Visible", "ConstantStrings" }));
    }

    void RemoveBindings(ViewColumn column)
    {
      column.Disposed -= Column_Disposed;
      _bindings[column].Dispose();
      _bindings.Remove(column);
    }

    void Column_Disposed(object sender, EventArgs e)
    {
      RemoveBindings(sender as ViewColumn);
    }

    void _localizedEventStatusConstantString_Changed(LocalizedEventStatusConstantString sender)
    {
      // Update all view columns
      foreach (ConstantStringViewColumn viewColumn in _bindings.Keys)
      {
        viewColumn.ConstantStrings = _constantStrings;
      }

      SignalPropertyChanged("ConstantStrings");
    }

    void Subscribe_constantString_Changed()
    {
      if (null != _constantStrings)
      {
        _constantStrings.Changed += _localizedEventStatusConstantString_Changed;
      }
    }

    void Unsubscribe_constantString_Changed()
    {
      if (null != _constantStrings)
      {
        _constantStrings.Changed -= _localizedEventStatusConstantString_Changed;
      }
    }

    public override void AddLocalizationIndicesTo(ICollection<string> indices)
    {
      base.AddLocalizationIndicesTo(indices);
      _constantStrings.AddLocalizationIndicesTo(indices);
    }

    public override void AssignLocalizationIndices()
    {
      base.AssignLocalizationIndices();
      _constantStrings.AssignLocalizationIndices();
    }

    public override void ClearLocalizationIndices()
    {
      base.ClearLocalizationIndices();
      _constantStrings.ClearLocalizationIndicies();
    }
  }
}
