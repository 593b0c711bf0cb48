/*
 * WPF dialog window that also exposes its native handle as a Windows Forms IWin32Window, so it can
 * be passed as the owner to Windows Forms code; each read gets the handle from
 * WindowInteropHelper.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.Trending
{
    public partial class TrendPropertiesView : CustomWindow, System.Windows.Forms.IWin32Window
    {
        public TrendPropertiesView()
        {
            InitializeComponent();
        }

        #region IWin32Window Members
        public IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

        #endregion
    }
}
