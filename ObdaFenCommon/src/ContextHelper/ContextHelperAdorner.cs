/*
 * Draws a dashed blue outline just outside an adorned element and, while enabled, pulses the
 * adorner's opacity between 0 and 1. The IsAnimated property callback and the Loaded/Unloaded
 * handlers all route into StartAnimation and StopAnimation. Starting only happens when the adorner
 * is both animated and loaded, so setting IsAnimated before load defers the pulse until Loaded
 * fires.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ObdaFen.Common.ContextHelper
{
  public class ContextHelperAdorner : Adorner
  {
    #region Fields
    #endregion

    #region Dependency Properties

    /// <summary>
    /// Defaults to true, so a new adorner starts pulsing as soon as it loads.
    /// </summary>
    public static readonly DependencyProperty IsAnimatedProperty = DependencyProperty.Register("IsAnimated", typeof(bool), typeof(ContextHelperAdorner), new PropertyMetadata(true, OnIsAnimatedPropertyChanged));

    #endregion

    #region Dependency Property Callbacks

    private static void OnIsAnimatedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ContextHelperAdorner sc = obj as ContextHelperAdorner;
      if ((bool)e.NewValue)
      {
        sc.StartAnimation();
      }
      else
      {
        sc.StopAnimation();
      }

      return;
    }

    #endregion

    #region Properties

    public bool IsAnimated
    {
      get { return (bool)GetValue(IsAnimatedProperty); }
      set { SetValue(IsAnimatedProperty, value); }
    }

    #endregion

    #region Constructor

    public ContextHelperAdorner(UIElement adornedElement) : base(adornedElement)
    {
      Loaded += new RoutedEventHandler(OnContextHelperAdornerLoaded);
      Unloaded += new RoutedEventHandler(OnContextHelperAdornerUnloaded);
      Focusable = false;
      // Keeps the outline from taking focus or intercepting mouse input meant for the element
      // underneath.
      IsHitTestVisible = false;
    }

    #endregion

    #region Private Event Handler

    private void OnContextHelperAdornerLoaded(object sender, RoutedEventArgs e)
    {
      StartAnimation();
      return;
    }

    private void StartAnimation()
    {
      // The IsLoaded check stops the property callback from starting an animation before the
      // adorner is in the visual tree; Loaded calls this method again later.
      if (IsAnimated && IsLoaded)
      {
        // With AutoReverse and RepeatBehavior.Forever, each cycle fades in over 1 s and back out
        // over 1 s.
        var da = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(1.0)), FillBehavior.Stop);
        da.RepeatBehavior = RepeatBehavior.Forever;
        da.AutoReverse = true;
        da.EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseInOut };
        BeginAnimation(OpacityProperty, da);
      }
    }

    private void StopAnimation()
    {
      // Passing null removes the animation, so Opacity falls back to its base value.
      BeginAnimation(OpacityProperty, null);
    }

    private void OnContextHelperAdornerUnloaded(object sender, RoutedEventArgs e)
    {
      StopAnimation();
      return;
    }

    #endregion

    #region Override Methods

    protected override void OnRender(DrawingContext drawingContext)
    {
      // The rectangle grows by 1 on each side, so a 100x40 element gives a 102x42 rectangle at
      // (-1,-1), placing the outline just outside the element's bounds.
      drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.DodgerBlue, 1.5) { DashStyle = DashStyles.DashDot }, new Rect(-1, -1, ActualWidth+2, ActualHeight+2));
    }

    #endregion
  }
}
