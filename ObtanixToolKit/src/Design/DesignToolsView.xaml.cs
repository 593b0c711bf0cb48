/*
 * Tool window that restores its saved position when created and saves it on every close attempt.
 * While its DesignToolsViewModel reports IsInDesignMode, closing is cancelled and the window is
 * only hidden, so the same instance can be shown again; otherwise the close proceeds normally.
 */
using Obtanix.ToolKit.WpfUtility;
using System.ComponentModel;
using System.Windows;

namespace Obtanix.ToolKit.Design
{
    public partial class DesignToolsView : CustomWindow
    {
        public DesignToolsView()
        {
            InitializeComponent();

            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.PropertiesWindowPosition);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            WindowPositioner.Singleton.SaveWindowPosition(this, ApplicationProperties.PropertiesWindowPosition);

            if (DataContext != null &&
                DataContext is DesignToolsViewModel &&
                (DataContext as DesignToolsViewModel).IsInDesignMode)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                base.OnClosing(e);
            }
        }
    }
}
