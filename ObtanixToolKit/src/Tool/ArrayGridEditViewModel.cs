/*
 * Applies one operator and operand, typed into a dialog, to a rectangular block of cells in an
 * array parameter whose values are stored as one flat, row-major sequence. The view binds the
 * operator list, the selected index and Value, and key presses can also pick the operator through
 * SetOperator. CommitAndCloseAction works in two passes. The first pass computes every new cell
 * value as text and checks each one against the parameter's write rules, stopping at the first
 * failure. Only when every cell passes does the second pass write the block row by row, with
 * WriteFinished as the completion callback; IsValueSelected is set to true on each failure path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    public class ArrayGridEditViewModel : DialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Order matters: SelectedOperatorIndex indexes this array, and the keyboard handler
        /// hard-codes index 0 for "=" and 1 to 4 for "+", "-", "*" and "/".
        /// </summary>
        private static readonly String[] _operators = {"=", "+", "-", "*", "/"};

        private readonly IArrayParameter _arrayParam;
        private readonly CellSelectionRange _selectedCellRange;
        /// <summary>
        /// Column count of the whole array, not of the selection; GetValueIndex uses it to map a
        /// cell to its flat value index.
        /// </summary>
        private readonly int _numberOfColumns;
        private bool _isValueSelected;

        /// <summary>
        /// Stays null until ValidateValue first runs; after that it holds true or false.
        /// </summary>
        private bool? _isValueValid;
        /// <summary>
        /// Default-constructed format whose ToString() text is passed as the format argument to the
        /// parameter's arithmetic and constraint-text methods.
        /// </summary>
        private NumberFormat _numberFormat = new NumberFormat();
        private IUserInteraction _userInteraction;

        public ArrayGridEditViewModel(Window view, IArrayParameter arrayParam, CellSelectionRange selectedCellRange, int numberOfColumns, IUserInteraction userInteraction)
            : base(view, userInteraction, true)
        {
            this._arrayParam = arrayParam;
            this._selectedCellRange = selectedCellRange;
            this._numberOfColumns = numberOfColumns;
            this._userInteraction = userInteraction;
        }

        public IEnumerable<String> OperatorsList
        {
            get
            {
                return _operators;
            }
        }

        /// <summary>
        /// Index into _operators that CommitAndCloseAction uses to choose the operation.
        /// </summary>
        public int SelectedOperatorIndex 
        { get; set; }

        public string Value 
        { get; set; }
        
        public bool IsValueSelected
        { 
            get
            {
                return _isValueSelected;
            }
            set
            {
                _isValueSelected = value;
                SignalPropertyChanged(() => IsValueSelected);
            }
        }

        public bool? IsValueValid
        {
            get
            {
                return _isValueValid;
            }
            set
            {
                _isValueValid = value;
                SignalPropertyChanged(() => IsValueValid);
            }
        }

        /// <summary>
        /// True only when Value is non-blank and parses as the element data type under the current
        /// culture; this checks the operand alone, not the results of applying it to the cells.
        /// </summary>
        public void ValidateValue()
        {
            IsValueValid = !String.IsNullOrWhiteSpace(this.Value) && this._arrayParam.Descriptor.DataTypeDescriptor.CanParse(new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture));            
        }

        /// <summary>
        /// Same test as ValidateValue, but it returns the result instead of raising a property
        /// change; OkClick calls it before CommitAndCloseAction.
        /// </summary>
        public bool CanCommitAction()
        {
            return !String.IsNullOrWhiteSpace(this.Value) && this._arrayParam.Descriptor.DataTypeDescriptor.CanParse(new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture));            
        }

        public void SetOperator(string key)
        {
            // Array.IndexOf gives -1 for a key that is not in _operators.
            SelectedOperatorIndex = Array.IndexOf(_operators, key);
        }

        public void SetOperator(KeyEventArgs e)
        {
            // && binds tighter than ||, so Key.Add is enough on its own, while Key.OemPlus counts
            // only when a Shift key is held.
            if (e.Key == Key.Add || e.Key == Key.OemPlus && (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift)))
            {
                SelectedOperatorIndex = 1;
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                SelectedOperatorIndex = 2;
            }
            else if (e.Key == Key.Multiply || e.Key == Key.D8)
            {
                // Key.D8 selects "*" whether or not Shift is down.
                SelectedOperatorIndex = 3;
            }
            else if (e.Key == Key.Divide || e.Key == Key.Oem2)
            {
                SelectedOperatorIndex = 4;
            }
            else
            {
                // Any other key, including an unshifted OemPlus, selects "=".
                SelectedOperatorIndex = 0;
            }
        }        

        /// <summary>
        /// Checks one computed value against the parameter's constraints for that index; on failure
        /// it shows the value together with the constraint text for that index and returns false.
        /// </summary>
        private bool IsValidValue(uint valueIndex, TextValue value)
        {
            if (!this._arrayParam.IsValidValue(valueIndex, value))
            {
                this._userInteraction.InformUser("Error", "The value " + value + " is either invalid, incomplete, or out of range. \n\nRange: " + this._arrayParam.GetWriteConstraintString(valueIndex, this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));                
                
                return false;
            }

            return true;
        }

        public bool CommitAndCloseAction()
        {
            // Holds the new text for each selected cell, indexed relative to the selection's
            // upper-left corner, so nothing is written until every cell has passed.
            string[,] cellsNewValues = new string[_selectedCellRange.Rows, _selectedCellRange.Columns];
            // Declared outside the try so the catch can report the range of the cell that was
            // being processed.
            uint currentValueIndex = 0;

            try
            {
                for (int i = 0; i < _selectedCellRange.Rows; i++)
                {
                    for (int j = 0; j < _selectedCellRange.Columns; j++)
                    {
                        // Example: with _numberOfColumns 10 and a selection starting at row 2,
                        // column 3, cell (i=1, j=0) maps to 3*10 + 3 = 33.
                        currentValueIndex = GetValueIndex(_selectedCellRange.LeftUpper.Row + i, _selectedCellRange.LeftUpper.Column + j);

                        // "=" copies the operand text unchanged; the other operators ask the
                        // parameter to combine the cell's current value with the operand and
                        // return formatted text.
                        switch (_operators[SelectedOperatorIndex])
                        {
                            case "=":
                                {
                                    cellsNewValues[i, j] = Value;
                                    break;
                                }
                            case "+":
                                {
                                    cellsNewValues[i, j] = this._arrayParam.GetAddedValue(currentValueIndex, new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture), this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                    break;
                                }
                            case "-":
                                {
                                    cellsNewValues[i, j] = this._arrayParam.GetSubtractedValue(currentValueIndex, new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture), this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                    break;
                                }
                            case "*":
                                {
                                    cellsNewValues[i, j] = this._arrayParam.GetMultipliedValue(currentValueIndex, new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture), this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                    break;
                                }
                            // Reached for "/".
                            default:
                                {
                                    cellsNewValues[i, j] = this._arrayParam.GetDividedValue(currentValueIndex, new TextValue(this.Value, System.Globalization.CultureInfo.CurrentCulture), this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                    break;
                                }
                        }

                        // Each cell is validated right after it is computed, so the first invalid
                        // cell ends the commit before any write.
                        if (!IsValidValue(currentValueIndex, new TextValue(cellsNewValues[i, j], System.Globalization.CultureInfo.CurrentCulture)))
                        {
                            IsValueSelected = true;
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception during computation is reported with the operand text rather than a
                // computed value, plus the range of the current cell, and nothing is written.
                this._userInteraction.InformUser("Error", "The value " + Value + " is either invalid, incomplete, or out of range. \n\nRange: " + this._arrayParam.GetWriteConstraintString(currentValueIndex, this._numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));                

                IsValueSelected = true;
                return false;
            }
          
            try
            {
                for (int i = 0; i < _selectedCellRange.Rows; i++)
                {
                    // One write per selected row: a row's cells are contiguous in the flat index,
                    // so the row goes out as a single block starting at its leftmost selected
                    // column.
                    TextValue[] convertedCellNewValues = new TextValue[_selectedCellRange.Columns];

                    for (int j = 0; j < _selectedCellRange.Columns; ++j)
                    {
                        convertedCellNewValues[j] = new TextValue(cellsNewValues[i, j], System.Globalization.CultureInfo.CurrentCulture);
                    }

                    // Whether the device accepted the values is reported separately through
                    // WriteFinished.
                    this._arrayParam.WriteValues(GetValueIndex(_selectedCellRange.LeftUpper.Row + i, _selectedCellRange.LeftUpper.Column), convertedCellNewValues, WriteFinished, null);
                }
            }
            catch (Exception ex)
            {
                // An exception here is only traced; writes for the earlier rows have already been
                // issued.
                Trace.WriteLine(string.Format("Value edit failed: {0}", ex.Message));
                IsValueSelected = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passed to the write of every row, so a failure message can appear once for each row that
        /// fails.
        /// </summary>
        private void WriteFinished(bool succeeded)
        {
            if (!succeeded)
            {
                this._userInteraction.InformUser("Error", "Unable to write changes to the device.");
            }
        }

        /// <summary>
        /// Row-major mapping: row 4, column 2 of a 6-column array gives 4*6 + 2 = 26.
        /// </summary>
        private uint GetValueIndex(int row, int column)
        {
            return (uint)(row * _numberOfColumns + column);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the property named by the lambda, through the Notify
        /// extension.
        /// </summary>
        public void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }       
    }
}
