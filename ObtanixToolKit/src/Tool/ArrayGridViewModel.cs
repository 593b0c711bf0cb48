/*
 * Drives a two-dimensional grid of cell view models over one flat array parameter, where cell
 * (row, column) maps to element row * columnCount + column. CellSelectionRange keeps the anchor
 * and the moving end of a selection together with its sorted corners. ArrayGridViewModel uses that
 * selection for keyboard moves, growing a range, copying, pasting and the edit dialog.
 * UpdateLayout rebuilds the cell view models for a new size and shape, and the constructor runs it
 * before Initialize. SetSelectedRange and ClearSelection switch the write constraint on and off,
 * the editing fields track the cell being typed into, and events tell the view about layout and
 * selection changes.
 */
using System;
using Obtanix.DataAccess;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obtanix.Sid;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Firmware;


namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Zero-based row and column of a grid cell.
    /// </summary>
    public struct CellReference
    {
        public int Row;
        public int Column;
        public CellReference(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    /// <summary>
    /// Start is the anchor that range moves keep fixed and End is the corner that moves. LeftUpper
    /// and RightLower describe the same rectangle with each axis sorted.
    /// </summary>
    public class CellSelectionRange
    {
        private CellReference _start;
        private CellReference _end;
        private CellReference _leftUpper;
        private CellReference _rightLower;

        public CellSelectionRange(CellReference cell)
        {
            _start = cell;
            _end = cell;
            _leftUpper = cell;
            _rightLower = cell;
        }
        
        public CellSelectionRange(CellReference cell1, CellReference cell2)
        {
            _start = cell1;
            _end = cell2;
            _leftUpper = cell1;
            _rightLower = cell2;
            // Rows and columns are sorted separately, so a selection dragged in any direction
            // works. For example, cell1 (3, 1) and cell2 (0, 4) give LeftUpper (0, 1) and
            // RightLower (3, 4), that is 4 rows, 4 columns and a CellCount of 16.
            if (_leftUpper.Row > _rightLower.Row)
            {
                _leftUpper.Row = cell2.Row;
                _rightLower.Row = cell1.Row;
            }
            if (_leftUpper.Column > _rightLower.Column)
            {
                _leftUpper.Column = cell2.Column;
                _rightLower.Column = cell1.Column;
            }
        }

        public CellReference SelectionStart
        {
            get { return _start; }
        }

        public CellReference SelectionEnd
        {
            get { return _end; }
        }

        public CellReference LeftUpper
        {
            get { return _leftUpper; }
        }

        public CellReference RightLower
        {
            get { return _rightLower; }
        }

        public int Rows
        {
            // Bounds are inclusive, so a one-cell range has 1 row and 1 column, and the sorted
            // corners keep both counts at least 1.
            get { return _rightLower.Row - _leftUpper.Row + 1; }
        }

        public int Columns
        {
            get { return _rightLower.Column - _leftUpper.Column + 1; }
        }

        public int CellCount
        {
            get { return Rows * Columns; }
        }
    }

    public class ArrayGridViewModel : SingleParameterComponentViewModel
    {
        private readonly Func<NumberFormat> _numberFormatProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly AbstractClipboard _clipboard;

        public event Action LayoutChanged;
        public event Action SelectionCleared;
        public event Action<int, int, int, int> SelectionChanged;
        

        /// <summary>
        /// Number of cell view models and therefore of addressable elements; ParameterAssigned
        /// compares it with the parameter's size.
        /// </summary>
        private int _arrayDescriptorSize;
        private ArrayGridCellViewModel[] _cellViewModels;
        private int _rowCount;
        private int _columnCount;
        private readonly int _rowHeight;
        /// <summary>
        /// Null means nothing is selected.
        /// </summary>
        private CellSelectionRange _selectedCellRange;
        private bool _isEditingCell;
        private int _editingRow;
        private int _editingColumn;
        /// <summary>
        /// The cell currently open for typing; RequestStartEditing sets it and StopEditing clears
        /// it.
        /// </summary>
        private ArrayGridCellViewModel _editingCellViewModel;
        private SerializableColor _highlightColor;
        
        public ArrayGridViewModel(Node controlDescriptor,
            int arrayDescriptorSize, 
            int rowHeight,
            SerializableColor highlightColor,
            AbstractClipboard clipboard,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            Func<NumberFormat> numberFormatProvider,
            int rowCount,
            int columnCount,
            IUserInteraction userInteraction,
            IServiceProvider serviceProvider)
            : base(controlDescriptor, 
                   registry, 
                   pollingGroupProvider,
                   serviceProvider)
        {
            _highlightColor = highlightColor;
            _clipboard = clipboard;
            _rowHeight = rowHeight;
            _numberFormatProvider = numberFormatProvider;
            _userInteraction = userInteraction;
            // Builds the cell view models before Initialize runs, so _cellViewModels already
            // exists for the methods that loop over it.
            UpdateLayout(arrayDescriptorSize, rowCount, columnCount);
            Initialize();
        }
        
        private IArrayParameter ArrayParameter
        {
            // A direct cast, so it throws InvalidCastException for a parameter of another type and
            // yields null when Parameter is null.
            get { return (IArrayParameter)Parameter; }
        }

        #region Properties

        public int RowCount
        {
            get { return _rowCount; }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
        }

        public ArrayGridCellViewModel[] CellViewModels
        {
            get { return _cellViewModels; }
        }

        public int RowHeight
        {
            get { return _rowHeight; }
        }

        public bool IsEditingCell
        {
            get { return _isEditingCell; }
            set
            {
                _isEditingCell = value; 
                SignalPropertyChanged(() => IsEditingCell);
            }
        }

        public ArrayGridCellViewModel EditingCellViewModel
        {
            get { return _editingCellViewModel; }
            set
            {
                _editingCellViewModel = value;
                SignalPropertyChanged(() => EditingCellViewModel);
            }
        }

        public int EditingRow
        {
            get { return _editingRow; }
            set
            {
                _editingRow = value;
                SignalPropertyChanged(() => EditingRow);
            }
        }

        public int EditingColumn
        {
            get { return _editingColumn; }
            set
            {
                _editingColumn = value;
                SignalPropertyChanged(() => EditingColumn);
            }
        }

        public int SelectedCellCount
        {
            get { return _selectedCellRange == null ? 0 : _selectedCellRange.CellCount; }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set 
            {
                _highlightColor = value;
                // Each cell recomputes its background so that views pick up the color. No change
                // event is raised for HighlightColor itself.
                foreach (var cvm in _cellViewModels)
                {
                    cvm.HighlightColorChanged();
                }
            }
        }

        #endregion

        #region Public methods

        public void HighlightCells(CellReference[] highlightedCells)
        {
            // All marks are cleared first, so a call replaces the highlights rather than adding to
            // them, and an empty array just clears them. A reference whose flat index lies past
            // the array throws IndexOutOfRangeException.
            foreach (var cvm in _cellViewModels)
            {
                cvm.IsHighlighted = false;
            }
            foreach (var cr in highlightedCells)
            {
                _cellViewModels[cr.Row * _columnCount + cr.Column].IsHighlighted = true;
            }
        }

        public void RequestStartEditing(string text)
        {
            // Editing needs exactly one selected cell, a grid that is not read-only, an OK status,
            // a value and no edit already open. A SelectedCellCount of 1 also guarantees that
            // _selectedCellRange is not null below.
            if (ReadOnly || SelectedCellCount != 1 || Status != ParameterStatus.OK || string.IsNullOrEmpty(ParameterValue) || IsEditingCell)
            {
                // not okay to start editing
                return;
            }
            // A non-empty text, such as the first key typed, must be a valid partial value in the
            // current culture; null or empty text just opens the editor.
            if (!string.IsNullOrEmpty(text) && !IsPartialValueValid(text, System.Globalization.CultureInfo.CurrentCulture))
            {
                // not a well-formed potential value
                return;
            }
            // With one cell selected, SelectionStart is that cell; for example, (2, 1) in a
            // 3-column grid opens cell view model 7.
            EditingCellViewModel = _cellViewModels[_selectedCellRange.SelectionStart.Row * _columnCount + _selectedCellRange.SelectionStart.Column];
            EditingRow = _selectedCellRange.SelectionStart.Row;
            EditingColumn = _selectedCellRange.SelectionStart.Column;
            IsEditingCell = true;
        }

        public void StopEditing()
        {
            IsEditingCell = false;
            EditingCellViewModel = null;
        }
        
        public bool CanSelectCells { get { return Status == ParameterStatus.OK && ! ReadOnly; } }

        public void UpdateLayout(int arrayDescriptorSize, int rowCount, int columnCount)
        {
            // An open edit refers to a cell view model that is about to be discarded, so it is
            // closed first.
            StopEditing();
            _arrayDescriptorSize = arrayDescriptorSize;
            _rowCount = rowCount;
            _columnCount = columnCount;
            _cellViewModels = new ArrayGridCellViewModel[_arrayDescriptorSize];

            for (uint i = 0; i < _arrayDescriptorSize; i++)
            {
                // Every cell is recreated. Each new cell gets its element index, this grid as its
                // context menu view model, and a callback that closes editing after a successful
                // write.
                _cellViewModels[i] = new ArrayGridCellViewModel(i, this, Descriptor, () => { IsEditingCell = false; }, Registry, PollingGroupProvider, _numberFormatProvider, ServiceProvider);
            }

            if (LayoutChanged != null)
            {
                LayoutChanged();
            }

            // The new cells have not yet seen the current parameter, so assignment, the size check
            // and the value are applied again. With no parameter, the view is told that the
            // selection is cleared.
            if (Parameter == null) 
            { 
                ParameterUnassigned(); 
            }
            else 
            {
                ParameterAssigned(Parameter);
                if (Parameter.IsValued)
                {
                    SetValue(Parameter);
                }
            }
        }

        /// <summary>
        /// Single-cell moves start from SelectionStart and collapse any range to one cell. Each Can
        /// method requires a selection, an OK status, a grid that is not read-only and a neighbour
        /// inside the bounds.
        /// </summary>
        public bool CanSelectUp() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionStart.Row > 0; }
        public void SelectUp()
        {
            if (CanSelectUp())
            {
                SelectCell(_selectedCellRange.SelectionStart.Row - 1, _selectedCellRange.SelectionStart.Column);
            }
        }

        public bool CanSelectDown() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionStart.Row < RowCount - 1; }
        public void SelectDown()
        {
            if (CanSelectDown())
            {
                SelectCell(_selectedCellRange.SelectionStart.Row + 1, _selectedCellRange.SelectionStart.Column);
            }
        }

        public bool CanSelectLeft() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionStart.Column > 0; }
        public void SelectLeft()
        {
            if (CanSelectLeft())
            {
                SelectCell(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column - 1);
            }
        }

        public bool CanSelectRight() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionStart.Column < ColumnCount - 1; }
        public void SelectRight()
        {
            if (CanSelectRight())
            {
                SelectCell(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column + 1);
            }
        }

        private void SelectCell(int row, int column)
        {
            SetSelectedRange(row, column, row, column);
        }

        /// <summary>
        /// Range moves keep SelectionStart as the anchor and shift SelectionEnd. For example, with
        /// start and end at (2, 3), SelectRangeUp gives end (1, 3) and a range from LeftUpper (1,
        /// 3) to RightLower (2, 3), 2 rows by 1 column.
        /// </summary>
        public bool CanSelectRangeUp() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionEnd.Row > 0; }
        public void SelectRangeUp()
        {
            if (CanSelectRangeUp())
            {
                SetSelectedRange(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column, 
                    _selectedCellRange.SelectionEnd.Row - 1, _selectedCellRange.SelectionEnd.Column);
            }
        }

        public bool CanSelectRangeDown() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionEnd.Row < RowCount - 1; }
        public void SelectRangeDown()
        {
            if (CanSelectRangeDown())
            {
                SetSelectedRange(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column,
                    _selectedCellRange.SelectionEnd.Row + 1, _selectedCellRange.SelectionEnd.Column);
            }
        }

        public bool CanSelectRangeLeft() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionEnd.Column > 0; }
        public void SelectRangeLeft()
        {
            if (CanSelectRangeLeft())
            {
                SetSelectedRange(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column,
                    _selectedCellRange.SelectionEnd.Row, _selectedCellRange.SelectionEnd.Column - 1);
            }
        }

        public bool CanSelectRangeRight() { return _selectedCellRange != null && CanSelectCells && _selectedCellRange.SelectionEnd.Column < ColumnCount - 1; }
        public void SelectRangeRight()
        {
            if (CanSelectRangeRight())
            {
                SetSelectedRange(_selectedCellRange.SelectionStart.Row, _selectedCellRange.SelectionStart.Column,
                    _selectedCellRange.SelectionEnd.Row, _selectedCellRange.SelectionEnd.Column + 1);
            }
        }

        public void ClearSelection()
        {
            // Closes any edit and removes the selection before notifying the view, then switches
            // off the write constraint that SetSelectedRange switched on.
            StopEditing();
            _selectedCellRange = null;
            if (SelectionCleared != null)
            {
                SelectionCleared();
            }
            DeactivateWriteConstraint();
        }

        public void SetSelectedRange(int startRow, int startColumn, int endRow, int endColumn)
        {
            // Selecting the same start and end again does nothing, so an open edit stays open and
            // SelectionChanged does not fire.
            if (_selectedCellRange != null && 
                _selectedCellRange.SelectionStart.Row == startRow && _selectedCellRange.SelectionStart.Column == startColumn &&
                _selectedCellRange.SelectionEnd.Row == endRow && _selectedCellRange.SelectionEnd.Column == endColumn)
            {
                return;
            }
            StopEditing();
            // A one-cell range built this way has the same corners as one built with the two-cell
            // constructor.
            if (startRow == endRow && startColumn == endColumn)
            {
                _selectedCellRange = new CellSelectionRange(new CellReference(startRow, startColumn));
            }
            else
            {
                _selectedCellRange = new CellSelectionRange(
                    new CellReference(startRow, startColumn), 
                    new CellReference(endRow, endColumn));
            }
            if (SelectionChanged != null)
            {
                // The view gets the top-left corner and the size rather than the anchor; for
                // example, start (3, 1) and end (0, 4) report 0, 1, 4, 4.
                SelectionChanged(_selectedCellRange.LeftUpper.Row, _selectedCellRange.LeftUpper.Column,
                    _selectedCellRange.Rows, _selectedCellRange.Columns);
            }
            // Switches the write constraint on while something is selected; ClearSelection
            // switches it off.
            ActivateWriteConstraint();
        }

        public bool IsInSelectedRange(int row, int column)
        {
            // Tests against the sorted corners, so the direction of the selection does not matter;
            // returns false when nothing is selected.
            if ( _selectedCellRange != null 
                && row >= _selectedCellRange.LeftUpper.Row && row <= _selectedCellRange.RightLower.Row 
                && column >= _selectedCellRange.LeftUpper.Column && column <= _selectedCellRange.RightLower.Column)
            {
                return true;
            }
            return false;
        }

        public bool CanCopy()
        {
            // Does not look at the selection; Copy itself returns when nothing is selected.
            return Parameter != null && Parameter.IsValued;
        }

        public void Copy()
        {
            if (_selectedCellRange == null)
                return;
            // Puts both tab-delimited and comma-delimited text of the same selected block on the
            // clipboard in one call.
            SetClipboardData(new[] { AbstractClipboard.DataFormat.TabDelimited, AbstractClipboard.DataFormat.CommaDelimited });
        }

        public bool CanPaste()
        {
            return !ArrayParameter.IsMonotonicRestricted && !ReadOnly;
        }

        public void Paste()
        {
            // Repeats the CanPaste checks and also needs a selection, because the table shape and
            // the target indexes come from it.
            if (ArrayParameter.IsMonotonicRestricted || ReadOnly || _selectedCellRange == null)
                return;
            string[][] valueTable = null;
            try
            {
                valueTable = _clipboard.ExtractData();
            }
            catch (Exception e)
            {
                // Clipboard read errors are shown to the user, and nothing is written.
                _userInteraction.InformUser("ToolKit", string.Format("Error encountered while pasting values. {0}", e.Message));
                return;
            }

            // Nothing is pasted without a table. The pasted table must exactly match the selection's
            // shape: a larger or smaller block is rejected, not clipped.
            if (valueTable == null || !CheckImportedTableSize(valueTable))
                return;
            
            // Every value is checked against its target element before the first write, so one bad
            // value stops the whole paste.
            if (!IsValidValues(valueTable))
                return;

            TextValue[] values = null;
            var row = 0;
            // Each table row is written with one WriteValues call that starts at the flat index of
            // that row's left cell, because the cells of one grid row are consecutive elements.
            // For example, LeftUpper (1, 2) in a 5-column grid writes the first row from index 7
            // and the second from index 12.
            foreach (var rowValues in valueTable)
            {
                // Sized to the selection width; the shape check above made each row exactly that
                // long.
                values = new TextValue[_selectedCellRange.Columns];
                var column = 0;
                foreach (var valueString in rowValues)
                {
                    values[column] = new TextValue(valueString, System.Globalization.CultureInfo.CurrentCulture);
                    column++;
                }
                try
                {
                    ArrayParameter.WriteValues(GetValueIndex(
                            _selectedCellRange.LeftUpper.Row + row, _selectedCellRange.LeftUpper.Column), 
                        values, WriteFinished, null);
                }
                catch (Exception e)
                {
                    // A failing row is only traced, and the rows after it are still written.
                    Trace.WriteLine(string.Format("Paste failed: {0}", e.Message));
                }
                row++;
            }
        }

        public bool CanCalculate()
        {
            // Unlike CanEdit, this also refuses monotonic-restricted parameters.
            return Parameter != null && Parameter.IsValued && !ArrayParameter.IsMonotonicRestricted && !ArrayParameter.IsWriteRestricted;
        }

        public void Calculate()
        {
            ShowEditDialog(null);
        }

        public bool CanEdit()
        {
            return Parameter != null && Parameter.IsValued && !ArrayParameter.IsWriteRestricted;
        }

        public void Edit()
        {
            RequestStartEditing(null);
        }

        public void Calculate(object operatorKey)
        {
            ShowEditDialog((string)operatorKey);
        }

        public void ShowEditDialog(string operatorKey)
        {
            // Only the editing flag is cleared here, not EditingCellViewModel. The dialog receives
            // the parameter, the current selection, which may be null, and the column count.
            IsEditingCell = false;
            var avm = new ArrayGridEditViewModel(new ArrayGridEditView(), ArrayParameter, _selectedCellRange, ColumnCount, (IUserInteraction) GetService(typeof (IUserInteraction)));
            if (operatorKey != null) 
            { 
                // A given operator key is preset in the dialog; the parameterless Calculate passes
                // null for none.
                avm.SetOperator(operatorKey); 
            }
            avm.ShowDialog();
        }

        public bool CanSelectAll()
        {
            return true;
        }

        public void SelectAll()
        {
            // Selects from (0, 0) to the bottom-right cell, with the top-left cell as the anchor.
            SetSelectedRange(0, 0, RowCount - 1, ColumnCount - 1);
        }


        public override bool ReadOnly
        {
            // False when no parameter is assigned. With a parameter, the grid is read-only only
            // when the parameter is not writeable and the status is none of Monotonic, Limited or
            // DependencyNotSatisfied.
            get { return (Parameter != null) && !ArrayParameter.IsWriteable && Status != ParameterStatus.Monotonic && Status != ParameterStatus.Limited && Status != ParameterStatus.DependencyNotSatisfied; }
        }


        #endregion

        #region ViewModelBase overrides

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return (parameter.Descriptor.DataTypeDescriptor is ArrayDescriptor);
        }

        #endregion

        #region SingleParameterComponentViewModel overrides

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            return paramDocument.GetArrayParameter(ParameterName);
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // A parameter whose size differs from the cell count is put in the BadValue error
            // state, because the cells would not line up with its elements.
            if (ArrayParameter.Size != _arrayDescriptorSize)
            {
                SetInErrorState(ParameterStatus.BadValue);
            }
        }

        protected override void ParameterUnassigned()
        {
            // Tells the view to drop its selection display; _selectedCellRange itself is kept.
            if (SelectionCleared != null)
            {
                SelectionCleared();
            }
        }

        protected override string GetWriteConstraintString(IBasicOrArrayParameter parameter)
        {
            // Uses the focused cell, whose position in _cellViewModels equals its element index;
            // with no focused cell there is no constraint string.
            ArrayGridCellViewModel focusCvm = _cellViewModels.FirstOrDefault(vm => vm.HasFocus);
            if (focusCvm == null)
            {
                return null;
            }
            return ArrayParameter.GetWriteConstraintString((uint)Array.IndexOf(_cellViewModels, focusCvm),
                _numberFormatProvider().ToString(), System.Globalization.CultureInfo.CurrentCulture);
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            // ReadOnly depends on Status, so each cell's read-only flag is refreshed and the
            // change is announced on every status change.
            foreach (var cellViewModel in _cellViewModels)
            {
                cellViewModel.IsReadOnly = ReadOnly;
            }
            SignalPropertyChanged(() => ReadOnly);
        }

        #endregion

        #region Helper methods

        private void SetClipboardData(AbstractClipboard.DataFormat[] formats)
        {
            var formatData = new Dictionary<AbstractClipboard.DataFormat, string>();
            foreach (var dataFormat in formats)
            {
                string data = string.Empty;
                if (dataFormat == AbstractClipboard.DataFormat.TabDelimited)
                {
                    data = GetFormattedData('\t');
                }
                else if (dataFormat == AbstractClipboard.DataFormat.CommaDelimited)
                { 
                    // In cultures that write decimals with a comma, such as 1,5, the comma format
                    // uses semicolons so that values are not split apart.
                    if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Equals(","))
                        data = GetFormattedData(';');
                    else
                        data = GetFormattedData(',');
                }
                formatData.Add(dataFormat, data);
            }
            _clipboard.AddData(formatData);
        }

        private string GetFormattedData(char delimiter)
        {
            var sb = new StringBuilder();
            var tableData = new System.Collections.Generic.List<string>();
            // Walks the sorted corners row by row and reads each value with the "r" format string
            // in the current culture.
            for (var row = _selectedCellRange.LeftUpper.Row; row <= _selectedCellRange.RightLower.Row; row++)
            {
                for (var column = _selectedCellRange.LeftUpper.Column; column <= _selectedCellRange.RightLower.Column; column++)
                {
                    tableData.Add(ArrayParameter.GetValue(GetValueIndex(row, column), "r", System.Globalization.CultureInfo.CurrentCulture));
                }
                sb.Append(GetDelimitedString(tableData.ToArray(), delimiter));
                tableData.Clear();
            }
            // Each row ends with NewLine, and the last one is cut off. For example, a 2 by 2 block
            // with tabs gives a, tab, b, NewLine, c, tab, d.
            return sb.ToString(0, sb.Length - Environment.NewLine.Length);
        }

        public string GetDelimitedString(String[] values, char delimiter)
        {
            String value;
            var builder = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                // Null becomes empty. A value containing the delimiter or a double quote is
                // wrapped in quotes with inner quotes doubled; for example, a"b becomes "a""b",
                // and with ';' the value 1;5 becomes "1;5".
                value = values[i] != null ? values[i] : String.Empty;
                if (value.IndexOfAny(new[] { delimiter, '\"' }) >= 0)
                {
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                }
                builder.Append(value);
                if (i < values.Length - 1)
                {
                    builder.Append(delimiter);
                }
            }
            // Every row string, including the last, ends with NewLine; GetFormattedData trims the
            // final one.
            builder.Append(Environment.NewLine);
            return builder.ToString();
        }

        private bool CheckImportedTableSize(string[][] tableData)
        {
            string reason = null;

            // The row count is checked first and then each row's length; only the first mismatch
            // is reported to the user.
            if (tableData.Length == _selectedCellRange.Rows)
            {
                foreach (var rowData in tableData)
                {
                    if (rowData.Length != _selectedCellRange.Columns)
                    {
                        reason = "The selected number of columns do not match the data being pasted.";
                        break;
                    }
                }
            }
            else
            {
                reason = "The selected number of rows do not match the data being pasted.";
            }

            if (!string.IsNullOrEmpty(reason))
            {
                _userInteraction.InformUser("ToolKit", reason);
                return false;
            }

            return true;
        }

        private bool IsValidValues(string[][] valueTable)
        {
            for (var row = 0; row < valueTable.Length; row++)
            {
                var rowValues = valueTable[row];
                for (var column = 0; column < rowValues.Length; column++)
                {
                    // Maps a table position to an element index relative to the selection's
                    // top-left corner; the first invalid value ends the check.
                    var valueIndex = GetValueIndex(_selectedCellRange.LeftUpper.Row + row, _selectedCellRange.LeftUpper.Column + column);
                    if (!IsValidValue(valueIndex, new TextValue(rowValues[column], System.Globalization.CultureInfo.CurrentCulture)))
                        return false;
                }
            }

            return true;
        }

        private bool IsValidValue(uint valueIndex, TextValue value)
        {
            if (!ArrayParameter.IsValidValue(valueIndex, value))
            {
                // The message shows the rejected value and the allowed range for that element in
                // the current number format.
                _userInteraction.InformUser("Error", string.Format("The value {0} is either invalid, incomplete, or out of range. \n\nRange: {1}", 
                    value, ArrayParameter.GetWriteConstraintString(valueIndex, _numberFormatProvider().ToString(), System.Globalization.CultureInfo.CurrentCulture)));
                return false;
            }

            return true;
        }

        private uint GetValueIndex(int row, int column)
        {
            // Row-major index; for example, row 2, column 1 in a 3-column grid gives 7. Positions
            // are not range-checked here.
            return (uint)(row * _columnCount + column);
        }

        #endregion
    }
}
