#region Using Directives

using System;
using System.ComponentModel;

#endregion

namespace Obtanix.ToolKit.Tool.BarChart
{
  /// <summary>
  /// This is the event argument that is used when a Bar or Threshold is added to or removed from the DynamicBarChart.  
  /// It allows the chart to interpret the added or removed object properly.
  /// </summary>
  public class ListChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Only one item is stored. BarItem and ThresholdItem each return null when the item is of the
    /// other type.
    /// </summary>
    private readonly ListChangedType _changeType;
    private readonly object _item;


    /// <summary>
    /// The constructor sets the generic item based on the ChangeType.
    /// </summary>
    public ListChangedEventArgs(ListChangedType type, object newItem)
    {
      this._item = newItem;
      this._changeType = type;
    }

    /// <summary>
    /// Getter that returns the new/deleted item as a Bar
    /// </summary>
    public Bar BarItem
    {
      get { return this._item as Bar; }
    }

    /// <summary>
    /// Getter that returns the new/deleted item as a Threshold
    /// </summary>
    public Threshold ThresholdItem
    {
      get { return this._item as Threshold; }
    }

    /// <summary>
    /// Getter returning the ListChangedType of this object.
    /// </summary>
    public ListChangedType ListChangedType
    {
      get { return this._changeType; }
    }
  }
}
