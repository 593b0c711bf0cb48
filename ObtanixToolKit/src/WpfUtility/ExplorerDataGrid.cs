/*
 * Data grid that lets users reorder rows by dragging. A left-button press on a row starts a
 * synchronous drag-and-drop of the distinct selected items. During the drag, the row under the
 * pointer gets a thicker border on the side facing the drop point, and the grid scrolls to the
 * neighbouring row. When the drop ends with a Move effect on a valid target, the sorted indexes of
 * the moved items and a step are passed to the MoveSelectedItems command, which does the actual
 * reordering. IsDragSourceValid and IsDropTargetValid are overridable hooks that let subclasses
 * forbid certain rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// Command parameter for a move. ItemsIndexes holds the moved items' positions in Items,
    /// ascending for upward moves and descending for downward ones. Step is how far to shift them:
    /// negative means up, positive means down.
    /// </summary>
    public struct MovedItemsIndexesAndStep
    {
        public List<int> ItemsIndexes;
        public int Step;

        public MovedItemsIndexesAndStep(int step, List<int> itemsIndexes)
        {
            Step = step;
            ItemsIndexes = itemsIndexes;
        }
    }

    public class ExplorerDataGrid : DataGrid
    {
        /// <summary>
        /// The grid never reorders items itself. The command does the move, and the call is skipped
        /// when the command is null or CanExecute returns false.
        /// </summary>
        public static readonly DependencyProperty MoveSelectedItemsProperty = DependencyProperty.Register("MoveSelectedItems",
                                                                                                          typeof(ICommand),
                                                                                                          typeof(ExplorerDataGrid),
                                                                                                          new PropertyMetadata(null));

        public static readonly DependencyProperty DropIndicatorHeightProperty = DependencyProperty.Register("DropIndicatorHeight",
                                                                                                            typeof(double),
                                                                                                            typeof(ExplorerDataGrid),
                                                                                                            new PropertyMetadata(2d));

        /// <summary>
        /// Registered as DropIndicatorColor, the same name as its CLR wrapper. It holds a Color,
        /// and a new brush is built from it for each indicator.
        /// </summary>
        public static readonly DependencyProperty DropIndicatorBrushProperty = DependencyProperty.Register("DropIndicatorColor",
                                                                                                           typeof(Color),
                                                                                                           typeof(ExplorerDataGrid),
                                                                                                           new PropertyMetadata(Colors.Black));

        /// <summary>
        /// Row currently under the pointer during a drag. It is internal so PageExplorerDataGrid
        /// can check its index.
        /// </summary>
        internal DataGridRow _dragOverRow;
        /// <summary>
        /// Row whose border was last changed to show the indicator. ClearOldLine restores this row.
        /// </summary>
        private DataGridRow _oldDragOverRow;
        /// <summary>
        /// Item of the row where the press started. Its index is the reference point for the
        /// indicator side and for the move step.
        /// </summary>
        private object _draggedItem;
        /// <summary>
        /// True from a press on a row until the drag finishes. IsDragSourceValid requires it, and
        /// it keeps _draggedItem from being latched again.
        /// </summary>
        private bool _dragStartedWithinBoundaries;
        /// <summary>
        /// Border values captured from the target row and written back by ClearOldLine.
        /// </summary>
        private Thickness _originalRowBorderThickness;
        private Brush _originalRowBorderBrush;
        /// <summary>
        /// Pointer Y when the drag started. OnDragOver scrolls up while the pointer is above this
        /// point and down otherwise.
        /// </summary>
        private double _lastMousePositionY;

        public ICommand MoveSelectedItems
        {
            get { return (ICommand)GetValue(MoveSelectedItemsProperty); }
            set { SetValue(MoveSelectedItemsProperty, value); }
        }

        public double DropIndicatorHeight
        {
            get { return (double)GetValue(DropIndicatorHeightProperty); }
            set { SetValue(DropIndicatorHeightProperty, value); }
        }

        public Color DropIndicatorColor
        {
            get { return (Color)GetValue(DropIndicatorBrushProperty); }
            set { SetValue(DropIndicatorBrushProperty, value); }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // DragEnter bubbles up from each child element the pointer enters, so the target row
            // and its indicator are refreshed as the pointer crosses rows.
            MarkDropTarget(e);
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            ClearOldLine();
            base.OnDragEnter(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Direction is measured from where the drag began. For example, a start at Y 120 with
            // the pointer at Y 80 gives deltaY -40, which scrolls toward the row above the target.
            double deltaY = e.GetPosition(this).Y - _lastMousePositionY;
            BringDropTargetIntoView(deltaY < 0 ? DragDirection.Up : DragDirection.Down);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // If SelectedItems holds an item more than once, the plain count exceeds the distinct
            // count and the selection is rebuilt. For example, [A, B, A] gives 3 against 2.
            object[] selectedItems = new object[SelectedItems.Count];
            SelectedItems.CopyTo(selectedItems, 0);
            if (SelectedItems.Count != selectedItems.Distinct().Count())
            {
                RemoveDuplicatedSelection();
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Double clicks, and clicks with exactly Ctrl or exactly Shift held, are left to
            // normal editing and selection, so no drag starts.
            if (e.ClickCount > 1 || Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                return;
            }
            // Get the visual object that was clicked.
            var row = TryFindFromPoint<DataGridRow>(e.GetPosition(this));
            // The dragged item is latched once per drag, from the row first pressed.
            if (!_dragStartedWithinBoundaries && row != null)
            {
                _dragStartedWithinBoundaries = true;
                _draggedItem = row.Item;
            }

            // A press outside any row, or on a row whose item is being edited, resets the drag
            // state and returns, so clicks used for editing work normally.
            if ((row == null) || _draggedItem == null || GetRow(_draggedItem).IsEditing)
            {
                _dragStartedWithinBoundaries = false;
                return;
            }

            // Pressing an unselected row replaces the selection with that row. Pressing a selected
            // row keeps the whole multi-selection so it can be dragged together.
            if (!SelectedItems.Contains(_draggedItem))
            {
                ClearSelection();
                SelectedItem = _draggedItem;
            }
            // Duplicates are dropped here so each item is moved only once.
            var itemsList = new List<object>();
            foreach (object item in SelectedItems)
            {
                if (!itemsList.Contains(item))
                {
                    itemsList.Add(item);
                }
            }
            var itemIndexesList = new List<int>();
            foreach (object item in itemsList)
            {
                itemIndexesList.Add(Items.IndexOf(item));
            }
            // Indexes are sorted ascending, and MoveDraggedItems reverses them for downward moves.
            itemIndexesList.Sort();
            if (IsDragSourceValid())
            {
                _lastMousePositionY = e.GetPosition(this).Y;
                var allowedEffects = DragDropEffects.Move;
                // DoDragDrop blocks until the drop or cancel. Items move only if the target is
                // still valid at that moment.
                if (DragDrop.DoDragDrop(this, itemsList, allowedEffects) == DragDropEffects.Move && IsDropTargetValid())
                {
                    MoveDraggedItems(itemIndexesList);
                }
            }
            else
            {
                // An invalid source still runs a drag, but with no allowed effect, so nothing can
                // be dropped.
                var allowedEffects = DragDropEffects.None;
                DragDrop.DoDragDrop(this, itemsList, allowedEffects);
            }
            // Clearing the flag lets the next press latch a new dragged item.
            _dragStartedWithinBoundaries = false;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            _dragStartedWithinBoundaries = false;
            ClearOldLine();
            base.OnDrop(e);
        }

        private void MarkDropTarget(DragEventArgs e)
        {
            _dragOverRow = TryFindFromPoint<DataGridRow>(e.GetPosition(this));
            // Original border values are captured only when the pointer reaches a different row. A
            // row already showing the indicator therefore never records the indicator as its
            // original border.
            if (_dragOverRow != null && _dragOverRow != _oldDragOverRow)
            {
                _originalRowBorderBrush = _dragOverRow.BorderBrush;
                _originalRowBorderThickness = _dragOverRow.BorderThickness;
            }
            // Over an invalid target, such as a selected row, any earlier indicator is removed and
            // _oldDragOverRow is left as it was.
            if (!IsDropTargetValid() || !IsDragSourceValid())
            {
                ClearOldLine();
                return;
            }
            DrawLineOnDropTarget();
            _oldDragOverRow = _dragOverRow;
        }

        private void DrawLineOnDropTarget()
        {
            ClearOldLine();
            // The sign of relativeIndex picks the indicator side. A target above the dragged item
            // (negative) gets a thick top border, and one below (positive) gets a thick bottom
            // border. For example, dragging row 5 over row 2 gives -3 and a top line of
            // DropIndicatorHeight.
            int relativeIndex = _dragOverRow.GetIndex() - Items.IndexOf(_draggedItem);
            _dragOverRow.BorderThickness = new Thickness(_originalRowBorderThickness.Left,
                                                          relativeIndex < 0 ? DropIndicatorHeight : _originalRowBorderThickness.Top,
                                                          _originalRowBorderThickness.Right,
                                                          relativeIndex > 0 ? DropIndicatorHeight : _originalRowBorderThickness.Bottom);
            _dragOverRow.BorderBrush = new SolidColorBrush(DropIndicatorColor);
        }

        private void ClearOldLine()
        {
            if (_oldDragOverRow != null)
            {
                _oldDragOverRow.BorderThickness = _originalRowBorderThickness;
                _oldDragOverRow.BorderBrush = _originalRowBorderBrush;
            }
        }

        private void BringDropTargetIntoView()
        {
            if (_dragOverRow == null)
            {
                return;
            }
            if (_oldDragOverRow == null)
            {
                _oldDragOverRow = _dragOverRow;
            }
            double deltaY = _dragOverRow.GetIndex() - _oldDragOverRow.GetIndex();
            BringDropTargetIntoView(deltaY < 0 ? DragDirection.Up : DragDirection.Down);
        }

        /// <summary>
        /// Scrolls the target's neighbour in the drag direction into view, so dragging near an edge
        /// reveals the next row. At the first row going up, or the last row going down, nothing
        /// scrolls.
        /// </summary>
        private void BringDropTargetIntoView(DragDirection direction)
        {
            if (_dragOverRow == null)
            {
                return;
            }
            int index = _dragOverRow.GetIndex();
            if (direction == DragDirection.Up && index >= 1)
            {
                ScrollIntoView(Items[index - 1]);
            }
            else if (direction == DragDirection.Down && index < Items.Count - 1)
            {
                ScrollIntoView(Items[index + 1]);
            }
        }

        private void ClearSelection()
        {
            // Works on a copy because the loop removes entries from SelectedItems. Rows that have
            // a generated container are also unselected directly.
            var selectedItems = new object[SelectedItems.Count];
            SelectedItems.CopyTo(selectedItems, 0);
            foreach (object selectedItem in selectedItems)
            {
                if (GetRow(selectedItem) != null)
                {
                    GetRow(selectedItem).IsSelected = false;
                }
                SelectedItems.Remove(selectedItem);
            }
        }

        private void RemoveDuplicatedSelection()
        {
            // Rebuilds the selection from a snapshot and adds each item once, so [A, B, A] becomes
            // [A, B].
            var selectedItems = new object[SelectedItems.Count];
            SelectedItems.CopyTo(selectedItems, 0);
            ClearSelection();
            foreach (object selectedItem in selectedItems)
            {
                if (!SelectedItems.Contains(selectedItem))
                {
                    SelectedItems.Add(selectedItem);
                }
            }
        }

        private void MoveDraggedItems(List<int> itemIndexesList)
        {
            int draggedItemIndex = Items.IndexOf(_draggedItem);
            // Step starts as the raw distance from the dragged item to the drop row. It then
            // shrinks by one for each selected item in between, since those items move with the
            // group. For example, with selection {2, 3}, dragging row 2 onto row 6 gives raw step
            // 4. Row 3 is selected, so step becomes 3, and the indexes are reversed to [3, 2].
            int step = _dragOverRow.GetIndex() - draggedItemIndex;
            if (step > 0)
            {
                for (int index = 1, end = step; index < end; index++)
                {
                    if (SelectedItems.Contains(Items[draggedItemIndex + index]))
                    {
                        step--;
                    }
                }
                itemIndexesList.Reverse();
            }
            else
            {
                // Upward moves mirror this and raise the negative step toward zero, while the
                // indexes stay ascending. For example, with selection {4, 5}, dragging row 5 onto
                // row 1 gives -4, and row 4 being selected makes it -3.
                for (int index = -1, end = step; index > end; index--)
                {
                    if (SelectedItems.Contains(Items[draggedItemIndex + index]))
                    {
                        step++;
                    }
                }
            }

            var moveItemsCommandParameter = new MovedItemsIndexesAndStep(step, itemIndexesList);
            if (MoveSelectedItems != null && MoveSelectedItems.CanExecute(moveItemsCommandParameter))
            {
                MoveSelectedItems.Execute(moveItemsCommandParameter);
            }
        }

        internal virtual bool IsDragSourceValid()
        {
            // A valid source needs a latched item that is still in Items and a drag that began on
            // a row.
            return _draggedItem != null && Items.Contains(_draggedItem) && _dragStartedWithinBoundaries;
        }

        internal virtual bool IsDropTargetValid()
        {
            // Dropping onto a selected row is refused, which also excludes the rows being dragged.
            return _dragOverRow != null && !_dragOverRow.IsSelected;
        }

        private T FindVisualParent<T>(DependencyObject child) where T : UIElement
        {
            // Walks up the visual tree starting at child's parent and returns the first ancestor
            // of type T, or null at the root.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {
                return null;
            }

            var parentT = parent as T;
            if (parentT != null)
            {
                return parentT;
            }
            else
            {
                return FindVisualParent<T>(parent);
            }
        }

        private enum DragDirection
        {
            Up,
            Down
        }

        private T TryFindFromPoint<T>(Point point) where T : UIElement
        {
            // Hit-tests a point relative to the grid and returns the element hit if it is a T,
            // otherwise its nearest T ancestor. For example, a press on a cell's text resolves to
            // its DataGridRow.
            DependencyObject element = InputHitTest(point) as DependencyObject;
            if (element == null)
            {
                return null;
            }
            else if (element is T)
            {
                return (T)element;
            }
            else
            {
                return FindVisualParent<T>(element);
            }
        }

        private DataGridRow GetRow(object item)
        {
            // Returns null when the item has no generated container, for example a row scrolled
            // out of a virtualized view.
            return (DataGridRow)ItemContainerGenerator.ContainerFromItem(item);
        }
    }
}
