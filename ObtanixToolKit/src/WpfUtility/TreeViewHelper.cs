/*
 * Adds two attached behaviors for WPF tree views. IsMouseDirectlyOverItem is a read-only attached
 * flag that is true only on the innermost TreeViewItem under the mouse. On every mouse enter or
 * leave of any TreeViewItem, the previous item is cleared and a bubbling event is raised from the
 * element under the mouse, and the first TreeViewItem it reaches claims the flag. SelectedItem is
 * a bindable attached property on a TreeView that mirrors the view's selection both ways, through
 * a per-view behavior object kept in a static table.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility
{
  public static class TreeViewHelper
  {
    #region IsMouseDirectlyOverItem
    /// <summary>
    /// The one item currently holding the flag, shared across all tree views because the helper is
    /// static.
    /// </summary>
    private static TreeViewItem _currentItem;

    /// <summary>
    /// The value is never set directly; the coerce callback produces it, so invalidating an item
    /// recomputes it against _currentItem.
    /// </summary>
    private static readonly DependencyPropertyKey IsMouseDirectlyOverItemKey = DependencyProperty.RegisterAttachedReadOnly(
      "IsMouseDirectlyOverItem",
      typeof(bool),
      typeof(TreeViewHelper),
      new FrameworkPropertyMetadata((PropertyChangedCallback)null,
                                    new CoerceValueCallback(CalculateIsMouseDirectlyOverItem)));

    public static readonly DependencyProperty IsMouseDirectlyOverItemProperty = IsMouseDirectlyOverItemKey.DependencyProperty;

    private static readonly RoutedEvent UpdateOverItemEvent = EventManager.RegisterRoutedEvent(
      "UpdateOverItem",
      RoutingStrategy.Bubble,
      typeof(RoutedEventHandler),
      typeof(TreeViewHelper));

    public static bool GetIsMouseDirectlyOverItem(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsMouseDirectlyOverItemProperty);
    }

    /// <summary>
    /// Ignores the incoming value and returns true only for the item stored in _currentItem.
    /// </summary>
    private static object CalculateIsMouseDirectlyOverItem(DependencyObject item, object value)
    {
      if (item == _currentItem)
      {
        return true;
      }

      return false;
    }

    private static void OnUpdateOverItem(object sender, RoutedEventArgs args)
    {
      // The first TreeViewItem on the bubble route becomes current and marks the event handled, so
      // ancestor items do not take over; this is what puts the flag on the innermost item.
      _currentItem = sender as TreeViewItem;
      _currentItem.InvalidateProperty(IsMouseDirectlyOverItemProperty);
      args.Handled = true;
    }

    private static void OnMouseTransition(object sender, MouseEventArgs args)
    {
      // Clearing before raising the event means at most one item shows the flag at a time. For
      // example, moving from a parent's header into a child item clears the parent, then the child
      // claims the flag.
      lock (IsMouseDirectlyOverItemProperty)
      {
        if (_currentItem != null)
        {
          TreeViewItem item = _currentItem;
          _currentItem = null;
          item.InvalidateProperty(IsMouseDirectlyOverItemProperty);
        }

        IInputElement inputElement = Mouse.DirectlyOver;
        // When the mouse is over no element, nothing is flagged after the clearing step.
        if (inputElement != null)
        {
          RoutedEventArgs updateEvent = new RoutedEventArgs(UpdateOverItemEvent);
          inputElement.RaiseEvent(updateEvent);
        }
      }
    }

    static TreeViewHelper()
    {
      // handledEventsToo is true for enter and leave, so the flag still updates when another
      // handler has marked those events handled.
      EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseEnterEvent,
          new MouseEventHandler(OnMouseTransition), true);
      EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent,
          new MouseEventHandler(OnMouseTransition), true);
      EventManager.RegisterClassHandler(typeof(TreeViewItem), UpdateOverItemEvent,
          new RoutedEventHandler(OnUpdateOverItem));
    }
    #endregion

    #region Selected Item Property
    /// <summary>
    /// Ties one TreeView to the SelectedItem attached property: view selection changes push into
    /// the property, and property changes select the matching container.
    /// </summary>
    private class TreeViewSelectedItemBehavior
    {
      private TreeView _view;
      public TreeViewSelectedItemBehavior(TreeView view)
      {
        _view = view;
        _view.SelectedItemChanged += (sender, e) =>
        {
          // Writing the property here re-enters SelectedItemChanged, which finds the item already
          // selected.
          SetSelectedItem(_view, e.NewValue);
        };
        // The table entry exists only while the view is loaded.
        _view.Unloaded += (sender, e) => _behaviors.Remove(_view);
        _view.Loaded += (sender, e) =>
        {
          // Re-registers the behavior when the view is loaded again after an unload removed it.
          if (!_behaviors.ContainsKey(_view)) _behaviors.Add(_view, this);
        };
      }

      internal void ChangeSelectedItem(object dataItem)
      {
        // Only top-level containers are found by the view's own generator. A data item nested
        // under a parent, or one whose container has not been generated yet, gives null and leaves
        // the selection as it was.
        TreeViewItem item = _view.ItemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
        if (item == null) return;
        item.IsSelected = true;
      }
    }

    private static Dictionary<DependencyObject,
      TreeViewHelper.TreeViewSelectedItemBehavior> _behaviors =
      new Dictionary<DependencyObject,
        TreeViewSelectedItemBehavior>();

    public static object GetSelectedItem(DependencyObject obj) { return obj.GetValue(SelectedItemProperty); }
    public static void SetSelectedItem(DependencyObject obj, object value) { obj.SetValue(SelectedItemProperty, value); }
    /// <summary>
    /// The default is a unique object, so setting null still differs from it and raises
    /// SelectedItemChanged.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
      DependencyProperty.RegisterAttached("SelectedItem",
      typeof(object), typeof(TreeViewHelper), new UIPropertyMetadata(new object(), SelectedItemChanged));

    private static void SelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      // Elements other than TreeView are ignored; a TreeView gets its behavior on the first
      // change.
      if (!(obj is TreeView)) return;
      if (!_behaviors.ContainsKey(obj))
        _behaviors.Add(obj, new TreeViewSelectedItemBehavior(obj as TreeView));
      TreeViewSelectedItemBehavior behavior = _behaviors[obj];
      behavior.ChangeSelectedItem(e.NewValue);
    }
    #endregion
  }
}
