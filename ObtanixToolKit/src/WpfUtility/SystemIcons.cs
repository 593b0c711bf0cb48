/*
 * Exposes the standard Windows system icons from System.Drawing as WPF BitmapSource objects. Each
 * property getter converts the icon through its native handle on every access, so each read
 * returns a new bitmap.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using SysIcons = System.Drawing.SystemIcons;

namespace Obtanix.ToolKit.WpfUtility
{
  public class SystemIcons
  {
    public static BitmapSource Information
    {
      get { return GetBitmapSourceFromIcon(SysIcons.Information); }
    }

    public static BitmapSource Error
    {
      get { return GetBitmapSourceFromIcon(SysIcons.Error); }
    }

    public static BitmapSource Warning
    {
      get { return GetBitmapSourceFromIcon(SysIcons.Warning); }
    }

    public static BitmapSource Question
    {
      get { return GetBitmapSourceFromIcon(SysIcons.Question); }
    }

    public static BitmapSource Exclamation
    {
      get { return GetBitmapSourceFromIcon(SysIcons.Exclamation); }
    }

    static BitmapSource GetBitmapSourceFromIcon(System.Drawing.Icon icon)
    {
      // Int32Rect.Empty converts the whole icon, and FromEmptyOptions keeps its native size.
      return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }
  }
}
