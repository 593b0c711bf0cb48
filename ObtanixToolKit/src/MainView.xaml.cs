/*
 * Code-behind for the main window: it sizes the history panel from a width kept in
 * ApplicationProperties.Singleton and writes that width back after the splitter is dragged. It
 * hosts at most one tool content element in the main grid, with its visibility bound to ToolOpen,
 * and inserts an edit menu that shows only while Designing is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        #region Constructor

        public MainView()
        {
            InitializeComponent();

            // A width of 150 is stored only when none was saved before, so the Value read below
            // always has a value.
            if (!ApplicationProperties.Singleton.NavigationHistoryPanelWidth.HasValue)
            {
                ApplicationProperties.Singleton.NavigationHistoryPanelWidth = 150;
            }

            _pageHistorySelectionView.Width = ApplicationProperties.Singleton.NavigationHistoryPanelWidth.Value;
        }

        #endregion Constructor

        #region Add UI Elements

        public FrameworkElement ToolContentView
        {
            get
            {
                return _toolContentView;
            }
            set
            {
                // The setter takes over the outgoing element: it is removed from the grid and
                // disposed if it implements IDisposable, so the caller must not reuse it.
                if (_toolContentView != null)
                {
                    _mainContentGrid.Children.Remove(_toolContentView);
                    if (_toolContentView is IDisposable)
                    {
                        ((IDisposable)_toolContentView).Dispose();
                    }
                }

                _toolContentView = value;

                // Assigning null only clears the slot; nothing is added to the grid.
                if (_toolContentView == null)
                {
                    return;
                }

                _mainContentGrid.Children.Add(_toolContentView);
                // Column index 2 is the grid's third column; the ToolOpen binding has no source,
                // so it resolves against the inherited DataContext.
                _toolContentView.SetValue(Grid.ColumnProperty, 2);
                _toolContentView.SetBinding(UIElement.VisibilityProperty, new Binding("ToolOpen") {Converter = new BooleanToVisibilityCollapsedConverter()});
            } 
        }

        public void AddEditMenuItem(MenuItem editMenu)
        {
            // Index 1 places the edit menu second, so the menu must already hold at least one item
            // or the insert throws.
            _menu.Items.Insert(1, editMenu);
            var designModeVisibility = new Binding("Designing");
            // FindResource throws if the converter resource is not defined in scope.
            designModeVisibility.Converter = (IValueConverter)FindResource("booleanToVisibilityConverter");
            editMenu.SetBinding(UIElement.VisibilityProperty, designModeVisibility);
        }

        #endregion Add UI Elements

        #region Event Handling

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The panel is fixed to the width the user dragged to, and the width is stored
            // truncated to an int (187.6 becomes 187).
            _pageHistorySelectionView.Width = _historyPanelColumn.ActualWidth;
            ApplicationProperties.Singleton.NavigationHistoryPanelWidth = (int)_historyPanelColumn.ActualWidth;
            // The column goes back to Auto so it follows the panel's explicit width rather than
            // keeping the splitter's value.
            _historyPanelColumn.Width = new GridLength(0, GridUnitType.Auto);
        }

        #endregion Event Handling
        #region Private/protected members

        private FrameworkElement _toolContentView;

        #endregion Private/protected members
    }
}
