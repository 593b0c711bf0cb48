/*
 * Attached property that lets a binding or style drive VisualStateManager: whenever VisualState
 * changes to a non-null value, the target moves to the state of that name, using transitions.
 */
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility
{
  public class VisualStateManagerExtensions
  {
    public static readonly DependencyProperty VisualStateProperty =
      DependencyProperty.RegisterAttached("VisualState", typeof(string), typeof(VisualStateManagerExtensions), new UIPropertyMetadata(null, new PropertyChangedCallback(VisualStateChanged)));

    internal static void VisualStateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
    {
      // Setting null leaves the element in its current state. The target must be a
      // FrameworkElement for the cast to succeed.
      if (args.NewValue != null)
      {
        VisualStateManager.GoToElementState((FrameworkElement)target, args.NewValue.ToString(), true);
      }
    }

    public static string GetVisualState(DependencyObject depObject)
    {
      return (string)depObject.GetValue(VisualStateProperty);
    }

    public static void SetVisualState(DependencyObject depObject, string value)
    {
      depObject.SetValue(VisualStateProperty, value);
    }
  }
}
