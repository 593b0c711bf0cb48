using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// Provides a more stable hosting of WF controls in WPF
    /// </summary>
    public class FixedWindowsFormsHost : WindowsFormsHost, IServiceProvider
    {
        public static readonly DependencyProperty WinFormPanelProperty = 
            DependencyProperty.Register("WinFormPanel", typeof(Control), typeof(FixedWindowsFormsHost), 
            new PropertyMetadata(new PropertyChangedCallback(WinFormPanelChanged)));

        /// <summary>
        /// Kept in a field so the window assigned to the parent handle stays referenced by the
        /// host.
        /// </summary>
        private FixedNativeWindow _listener;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HandleRef result = base.BuildWindowCore(hwndParent);
            //the user control is child of the Host and we got the parent here so we can AssignHnadle of the 
            //user control to the parent here and it won't be wiped..
            _listener = new FixedNativeWindow(this);
            _listener.AssignHandle(hwndParent.Handle);
            return result;
        }

        /// <summary>
        /// Any Windows Forms control, such as a settings table; setting it replaces the hosted
        /// Child.
        /// </summary>
        public System.Windows.Forms.Control WinFormPanel
        {
            get { return (System.Windows.Forms.Control)GetValue(WinFormPanelProperty); }
            set { SetValue(WinFormPanelProperty, value); }
        }

        private static void WinFormPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FixedWindowsFormsHost).Child = (d as FixedWindowsFormsHost).WinFormPanel;
        }

        #region IServiceProvider Members

        /// <summary>
        /// Service requests are passed to the WPF parent when it is an IServiceProvider; otherwise
        /// no service is returned.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (Parent is IServiceProvider)
            {
                return ((IServiceProvider)Parent).GetService(serviceType);
            }

            return null;

        }

        #endregion
    }
}
