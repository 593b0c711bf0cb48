/*
 * Shows an ArrayGridViewModel as a WPF grid of labels, one per cell, and turns mouse, focus and
 * text input into selection and editing requests on that model. When the data context changes, the
 * view detaches from the old model's layout and selection events, attaches to the new one and
 * rebuilds every row, column and label. The model owns the selection: handlers call
 * SetSelectedRange, and borders are redrawn only when SelectionChanged comes back. Labels come
 * first among the grid's children, followed by the status image and the movable text box. The
 * highlight border is inserted before the labels and the selection border is appended after
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Converters;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for ArrayGrid.xaml
    /// </summary>
    public partial class ArrayGridView : UserControl
    {
        /// <summary>
        /// Label at the start of the last reported selection, or null before the first one;
        /// Shift-clicks and drags extend the selection from it.
        /// </summary>
        private Label _currentLabel;

        /// <summary>
        /// Both borders are resource instances that are moved in and out of _rootGrid and never
        /// recreated.
        /// </summary>
        private Border _selectionBorder;
        private Border _selectionHighlightBorder;

        public ArrayGridView()
        {
            InitializeComponent();
            // Both resources must be Border elements: a failed as cast gives null, and the next
            // line would then throw.
            _selectionBorder = this.Resources["SelectionBorder"] as Border;
            _selectionHighlightBorder = this.Resources["SelectionHighlightBorder"] as Border;
            _selectionHighlightBorder.Background = SelectedHighlightBrush;
            DataContextChanged += new DependencyPropertyChangedEventHandler(ArrayGridDataContextChanged);
        }

        public void FocusMovableTextBoxAndSelectText()
        {
            _movableTextBox.Focus();
            _movableTextBox.SelectAll();
        }

        private ArrayGridViewModel ArrayGridViewModel
        {
            // Throws InvalidCastException if the data context is another type; a null data context
            // stays null.
            get { return (ArrayGridViewModel)DataContext; }
        }

        private ArrayGridCellViewModel CurrentLabelViewModel
        {
            get { return _currentLabel?.DataContext as ArrayGridCellViewModel; }
        }

        private Brush SelectedHighlightBrush
        {
            get
            {
                // Starts from the system highlight color passed through
                // ColorUtil.ModifySaturation, then adjusts it by HSL luminance: below 0.1 or above
                // 0.95 sets brightness to 0.66; from 0.1 to under 0.3 (say 0.2) goes through
                // ModifyBrightness with 2.9; from 0.3 up to 0.95 keeps the color as is.
                System.Drawing.Color c = ColorUtil.ModifySaturation(System.Drawing.SystemColors.Highlight, 0.33333);

                if ((ColorUtil.RGB_to_HSL(c).Luminance < 0.1) || (ColorUtil.RGB_to_HSL(c).Luminance > 0.95))
                {
                    c = ColorUtil.SetBrightness(c, 0.66);
                }
                else if (ColorUtil.RGB_to_HSL(c).Luminance < 0.3)
                {
                    c = ColorUtil.ModifyBrightness(c, 2.9);
                }
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
        }

        private void ArrayGridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old model first keeps a model that is no longer shown from
            // rebuilding or reselecting this view.
            if (e.OldValue != null)
            {
                ClearChildren();

                ((ArrayGridViewModel)e.OldValue).LayoutChanged -= ArrayGridViewModel_ArrayGridLayoutChanged;
                ((ArrayGridViewModel)e.OldValue).SelectionCleared -= ArrayGridViewModel_SelectionCleared;
                ((ArrayGridViewModel)e.OldValue).SelectionChanged -= ArrayGridViewModel_SelectionChanged;
            }

            if (e.NewValue != null)
            {
                ArrayGridViewModel.LayoutChanged += ArrayGridViewModel_ArrayGridLayoutChanged;
                ArrayGridViewModel.SelectionCleared += ArrayGridViewModel_SelectionCleared;
                ArrayGridViewModel.SelectionChanged += ArrayGridViewModel_SelectionChanged;

                ArrayGridViewModel_ArrayGridLayoutChanged();
            }
        }

        /// <summary>
        /// The selection borders, status image and text box are taken out first so that every
        /// remaining child is a Label; the foreach casts each child to Label and would throw
        /// InvalidCastException on anything else.
        /// </summary>
        private void ClearChildren()
        {
            ClearSelection();
            
            _rootGrid.Children.Remove(_statusImage);
            _rootGrid.Children.Remove(_movableTextBox);

            foreach (Label label in _rootGrid.Children)
            {
                label.MouseDown -= ValueLabel_MouseDown;
                label.MouseMove -= ValueLabel_MouseMove;
                label.MouseDoubleClick -= ValueLabel_MouseDoubleClick;
            }

            _rootGrid.Children.Clear();
        }

        private void ClearSelection()
        {
            _rootGrid.Children.Remove(_selectionBorder);
            _rootGrid.Children.Remove(_selectionHighlightBorder);
        }

        private int GetColumn(Label label)
        {
            return Grid.GetColumn(label);
        }

        private int GetRow(Label label)
        {
            return Grid.GetRow(label);
        }

        private Label GetLabel(int row, int column)
        {
            // First throws InvalidOperationException when no label sits at that row and column, so
            // callers must pass coordinates inside the current layout.
            return _rootGrid.Children.OfType<Label>().First(lbl => Grid.GetRow(lbl) == row && Grid.GetColumn(lbl) == column);
        }

        private void SelectCellRange(Label startLabel, Label endLabel)
        {
            if (!ArrayGridViewModel.CanSelectCells)
            {
                return;
            }

            int startRow = GetRow(startLabel);
            int startColumn = GetColumn(startLabel);

            int endRow = GetRow(endLabel);
            int endColumn = GetColumn(endLabel);

            // Start and end go in the order given; for example, dragging from (2,3) back to (0,1)
            // sends 2, 3, 0, 1.
            ArrayGridViewModel.SetSelectedRange(startRow, startColumn, endRow, endColumn);
        }

        private void ArrayGridViewModel_ArrayGridLayoutChanged()
        {
            ClearChildren();

            // These two are added first so that each new label can be inserted in front of them.
            _rootGrid.Children.Add(_statusImage);
            _rootGrid.Children.Add(_movableTextBox);

            _rootGrid.ColumnDefinitions.Clear();
            _rootGrid.RowDefinitions.Clear();

            for (int columnIndex = 0; columnIndex < ArrayGridViewModel.ColumnCount; columnIndex++)
            {
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Create Labels for all rows and columns in the ArrayGrid.
            int viewModelIndex = 0;

            // Cell view models are taken in row-major order: cell (row, column) uses index row *
            // ColumnCount + column, so with 3 columns cell (1, 2) gets CellViewModels[5].
            // CellViewModels must hold at least RowCount * ColumnCount entries.
            for (int rowIndex = 0; rowIndex < ArrayGridViewModel.RowCount; rowIndex++)
            {
                _rootGrid.RowDefinitions.Add(new RowDefinition());

                for (int columnIndex = 0; columnIndex < ArrayGridViewModel.ColumnCount; columnIndex++)
                {
                    Label label = new Label();

                    // Only cells after the first column get a left border, and only cells after
                    // the first row get a top border. Neighbors therefore share one 1-pixel
                    // divider, and the outer edge has none.
                    Thickness borderThickness = new Thickness()
                    {
                        Left = (columnIndex > 0) ? 1 : 0,
                        Top = (rowIndex > 0) ? 1 : 0
                    };

                    label.MinHeight = ArrayGridViewModel.RowHeight;
                    label.BorderThickness = borderThickness;

                    label.SetValue(Grid.RowProperty, rowIndex);
                    label.SetValue(Grid.ColumnProperty, columnIndex);

                    label.MouseDown += ValueLabel_MouseDown;
                    label.MouseMove += ValueLabel_MouseMove;
                    label.MouseDoubleClick += ValueLabel_MouseDoubleClick;

                    // Insert the Label just before the _statusImage element so that the connection status will render on top.
                    _rootGrid.Children.Insert(_rootGrid.Children.Count - 2, label);
                    label.DataContext = ArrayGridViewModel.CellViewModels[viewModelIndex];

                    // Set any view model specific bindings.
                    var parameterValueBinding = new System.Windows.Data.Binding()
                    {
                        Source = label.DataContext,
                        Path = new PropertyPath("ParameterValue"),
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        NotifyOnValidationError = true
                    };

                    // Two-way with a PropertyChanged trigger, so a change to the label's Content
                    // is written straight back to ParameterValue, and validation errors raise
                    // Validation.Error.
                    label.SetBinding(ContentControl.ContentProperty, parameterValueBinding);

                    var cellBackgroundColorBinding = new System.Windows.Data.Binding()
                    {
                        Source = label.DataContext,
                        Path = new PropertyPath("Background"),
                        Converter = new ArrayGridCellBackgroundStateToSolidColorBrushConverter(),
                        ConverterParameter = ArrayGridViewModel,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    };

                    label.SetBinding(Control.BackgroundProperty, cellBackgroundColorBinding);

                    label.Name = string.Format("_cellText_{0}_{1}", rowIndex, columnIndex);

                    viewModelIndex++;
                }
            }
        }

        private void ArrayGridViewModel_SelectionChanged(int startRow, int startColumn, int rowCount, int columnCount)
        {
            // HasFocus is cleared on the previous current cell before it is set on the new start
            // cell.
            if (CurrentLabelViewModel != null)
            {
                CurrentLabelViewModel.HasFocus = false;
            }

            _currentLabel = GetLabel(startRow, startColumn);

            CurrentLabelViewModel.HasFocus = true;
            Focus();

            // Old borders are removed before they are placed again, because adding an element that
            // already has a parent throws.
            ClearSelection();

            // A single selected cell shows only the outline; the shaded highlight appears for two
            // or more cells, such as a 2 x 3 range of 6.
            if (ArrayGridViewModel.SelectedCellCount > 1)
            {
                Grid.SetRow(_selectionHighlightBorder, startRow);
                Grid.SetColumn(_selectionHighlightBorder, startColumn);
                Grid.SetRowSpan(_selectionHighlightBorder, rowCount);
                Grid.SetColumnSpan(_selectionHighlightBorder, columnCount);

                // Insert at the top of the column related children to prevent the Selection Highlight from covering up the texts and prevent it from covering _statusImage
                _rootGrid.Children.Insert(0, _selectionHighlightBorder);
            }

            Grid.SetRow(_selectionBorder, startRow);
            Grid.SetColumn(_selectionBorder, startColumn);
            Grid.SetRowSpan(_selectionBorder, rowCount);
            Grid.SetColumnSpan(_selectionBorder, columnCount);

            // Appended last, so the outline draws above the labels, the status image and the text
            // box.
            _rootGrid.Children.Add(_selectionBorder);
        }

        private void ArrayGridViewModel_SelectionCleared()
        {
            ClearSelection();
        }

        private void ValueLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ArrayGridViewModel.RequestStartEditing(null);
        }

        private void ValueLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Extending by drag needs the left button held and selection allowed, and does nothing
            // while the pointer is still over the current label.
            if ((e.LeftButton != MouseButtonState.Pressed) ||
                (!ArrayGridViewModel.CanSelectCells) ||
                (_currentLabel == e.Source))
            {
                return;
            }

            SelectCellRange(_currentLabel, (Label)e.Source);
        }

        private void ValueLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!ArrayGridViewModel.CanSelectCells)
            {
                return;
            }

            int row = Grid.GetRow((UIElement)e.Source);
            int column = Grid.GetColumn((UIElement)e.Source);

            if (e.ChangedButton == MouseButton.Right &&
                ArrayGridViewModel.IsInSelectedRange(row, column))
            {
                // We only care about right-clicks outside of the selection range.
                return;
            }

            // Shift-click extends the selection from the current label, or selects only the
            // clicked cell if no label is current yet. Any other click, including a right-click
            // outside the selection, selects the clicked cell alone.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SelectCellRange(_currentLabel ?? (Label)e.Source, (Label)e.Source);
            }
            else
            {
                SelectCellRange((Label)e.Source, (Label)e.Source);
            }
        }

        /// <summary>
        /// Leaving the text box ends editing. The selection is then cleared only if the view is
        /// visible and its window's focused element is not the grid itself, so focus returning to
        /// the grid keeps the selection.
        /// </summary>
        private void _movableTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ArrayGridViewModel.StopEditing();

            if (IsVisible &&
                FocusManager.GetFocusedElement(Window.GetWindow(this)) != this)
            {
                ArrayGridViewModel.ClearSelection();
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focusing a non-empty grid with nothing selected selects cell (0, 0); the size checks
            // keep GetLabel from being asked for a cell that doesn't exist.
            if (ArrayGridViewModel.SelectedCellCount == 0 &&
                ArrayGridViewModel.RowCount > 0 &&
                ArrayGridViewModel.ColumnCount > 0)
            {
                Label firstCell = GetLabel(0, 0);
                SelectCellRange(firstCell, firstCell);
            }

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // While a cell is being edited, the selection is kept.
            if (!ArrayGridViewModel.IsEditingCell)
            {
                ArrayGridViewModel.ClearSelection();
            }

            base.OnLostFocus(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Any held modifier, Shift included, makes the input return without starting an edit
            // or calling the base handler.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                // We only care about keys that represent new values.
                return;
            }

            ArrayGridViewModel.RequestStartEditing(e.Text);
            base.OnPreviewTextInput(e);
        }
    }
}
