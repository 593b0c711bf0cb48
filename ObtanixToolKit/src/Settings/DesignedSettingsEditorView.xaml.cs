/*
 * Editor window code-behind that places a resizable history panel beside a replaceable content
 * view. The panel width comes from application properties, defaults to 150, and is written back
 * whenever a splitter drag ends. Replacing the content view disposes the previous one, and closing
 * the window disposes a disposable DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Interaction logic for DesignedSettingsEditorView.xaml
    /// </summary>
    public partial class DesignedSettingsEditorView : CustomWindow
    {
        private FrameworkElement _contentView;

        public DesignedSettingsEditorView()
        {
            InitializeComponent();

            // The default is stored back, so later windows start from the same width.
            if (!ApplicationProperties.Singleton.NavigationHistoryPanelWidth.HasValue)
            {
                ApplicationProperties.Singleton.NavigationHistoryPanelWidth = 150;
            }
            _pageHistorySelectionView.Width = ApplicationProperties.Singleton.NavigationHistoryPanelWidth.Value;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (DataContext != null && DataContext is IDisposable)
            {
                ((IDisposable)DataContext).Dispose();
            }
        }

        public FrameworkElement ContentView
        {
            get { return _contentView; }
            set
            {
                if (_contentView != null)
                {
                    // The old view is detached and, if disposable, disposed before the new one
                    // goes in, so the grid never holds two content views.
                    _mainContentGrid.Children.Remove(_contentView);
                    if (_contentView is IDisposable)
                    {
                        ((IDisposable)_contentView).Dispose();
                    }
                }
                _contentView = value;
                if (_contentView == null)
                {
                    return;
                }
                _mainContentGrid.Children.Add(_contentView);
                // The new view goes into grid column 2; assigning null only clears the previous
                // view.
                _contentView.SetValue(Grid.ColumnProperty, 2);
            }
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _pageHistorySelectionView.Width = _historyPanelColumn.ActualWidth;
            // The width is truncated to int for storage, and the column returns to Auto sizing so
            // its size follows the panel width just set.
            ApplicationProperties.Singleton.NavigationHistoryPanelWidth = (int)_historyPanelColumn.ActualWidth;
            _historyPanelColumn.Width = new GridLength(0, GridUnitType.Auto);
        }

        public void AddEditMenuItem(MenuItem editMenu)
        {
            // The item is inserted at index 1 and its visibility is bound to
            // InitializedInDesignMode on the inherited data context, through a converter that
            // FindResource throws for if absent.
            _menu.Items.Insert(1, editMenu);
            var binding = new Binding("InitializedInDesignMode");
            binding.Converter = (IValueConverter)FindResource("booleanToVisibilityCollapsedConverter");
            editMenu.SetBinding(VisibilityProperty, binding);
        }
    }
}
