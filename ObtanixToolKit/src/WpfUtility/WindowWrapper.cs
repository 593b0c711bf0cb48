/*
 * Wraps a WPF window's Win32 handle as a Windows Forms IWin32Window; the handle is read only once,
 * at construction.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Forms;

namespace Obtanix.ToolKit.WpfUtility
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(Window window)
        {
            Handle = new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
