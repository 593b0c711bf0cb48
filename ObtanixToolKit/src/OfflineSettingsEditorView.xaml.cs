/*
 * Keeps one swappable content element in the window's dock panel and lets callers add command
 * toolbars to its toolbar tray. Replacing or clearing the content removes the previous element
 * from the panel and disposes it if it is disposable. Closing the window disposes the data context
 * when it implements IDisposable.
 */
namespace Obtanix.ToolKit
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Obtanix.ToolKit.ToolBars;
    using Obtanix.ToolKit.WpfUtility;

    /// <summary>
    /// Interaction logic for OfflineSettingsEditorView.xaml
    /// </summary>
    public partial class OfflineSettingsEditorView : CustomWindow
    {
        private FrameworkElement _contentView;

        public OfflineSettingsEditorView()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (this.DataContext != null && this.DataContext is IDisposable)
            {
                ((IDisposable)this.DataContext).Dispose();
            }
        }

        public FrameworkElement ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                // The old element leaves the panel before it is disposed, so the panel never keeps
                // a disposed child.
                if (_contentView != null)
                {
                    _dockPanel.Children.Remove(_contentView);

                    if (_contentView is IDisposable)
                    {
                        ((IDisposable)_contentView).Dispose();
                    }
                }

                _contentView = value;

                if (_contentView == null)
                {
                    // A null value only clears the content; nothing is added to the panel.
                    return;
                }

                _dockPanel.Children.Add(_contentView);
            }
        }

        public void SetCommandToolBar(ToolBar toolBar)
        {
            // BandIndex 1 places the toolbar after any toolbar at index 0 in the same band of the
            // tray.
            toolBar.BandIndex = 1;
            _toolBarTray.ToolBars.Add(toolBar);
        }
    }
}
