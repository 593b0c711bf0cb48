/*
 * WPF host for a WinForms control that is supplied through the bindable WinFormTable dependency
 * property; each change to the property replaces the hosted Child. GetService passes service
 * requests on to the parent when the parent is a service provider, and returns null otherwise.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;

namespace Obtanix.ToolKit.Settings
{
  public class SettingsComponentWinFormsHost : WindowsFormsHost, IServiceProvider
  {
    public System.Windows.Forms.Control WinFormTable
    {
      get { return (System.Windows.Forms.Control)GetValue(WinFormTableProperty); }
      set { SetValue(WinFormTableProperty, value); }
    }

    public static readonly DependencyProperty WinFormTableProperty = DependencyProperty.Register(
        "WinFormTable",
        typeof(System.Windows.Forms.Control),
        typeof(SettingsComponentWinFormsHost),
        new PropertyMetadata(WinFormTableChanged));

    public object GetService(Type serviceType)
    {
      if (Parent is IServiceProvider)
      {
        return ((IServiceProvider)Parent).GetService(serviceType);
      }

      return null;
    }

    /// <summary>
    /// Runs on every change of the property, including a change to null, and copies the new value
    /// into Child.
    /// </summary>
    private static void WinFormTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as SettingsComponentWinFormsHost).Child = (d as SettingsComponentWinFormsHost).WinFormTable;
    }
  }
}
