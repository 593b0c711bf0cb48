/*
 * A WPF row control that shows an editable numeric value with a units label, lets a host line up
 * the value column across rows, and commits typed text to its view model. Input is checked when
 * Return is pressed or keyboard focus leaves the text box; a rejected value shows a message box,
 * undoes the text and refocuses the box. A flag set on preview focus loss keeps the WinForms
 * focus-loss entry point from validating the same exit twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool.NumericView
{
    public partial class NumericViewControl : UserControl, IParameterGroupRowView, IValuePositioner
    {
        public event Action ValueAlignmentRequested;

        public NumericViewControl()
        {
            InitializeComponent();
        }

        public int ValueComponentLeftEdge
        {
            set
            {
                // Negative offsets are clamped to zero because GridLength rejects negative sizes.
                var left = Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(left);
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // Space left of the value grid and its horizontal margins, rounded up: width 300,
                // value grid 180, margins 5 and 5 give 110.
                return (int)Math.Ceiling(ActualWidth - _valueGrid.ActualWidth - _valueGrid.Margin.Left - _valueGrid.Margin.Right);
            }
        }

        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        private void ValidateInputTextBox(RoutedEventArgs e)
        {
            // Marking the event handled while a binding error exists stops the key press or focus
            // change.
            if (System.Windows.Controls.Validation.GetHasError(_inputTextBox))
            {
                e.Handled = true;
                return;
            }

            var viewModel = DataContext as NumericViewViewModel;
            // Only a parameter in Normal status is checked and committed; otherwise the event
            // passes untouched.
            if (viewModel == null || viewModel.Status != Obtanix.DataAccess.ParameterStatus.Normal)
                return;

            if (!viewModel.CanCommitValue(_inputTextBox.Text))
            {
                e.Handled = true;
                NotifyUserOfValueError(viewModel.Error);
                // Deferred so refocusing runs after the current focus change finishes.
                Dispatcher.BeginInvoke(new Action(() => _inputTextBox.Focus()));
            }
            else
            {
                viewModel.CommitValue(_inputTextBox.Text);
                _inputTextBox.SelectAll();
            }
        }

        private void NotifyUserOfValueError(string value)
        {
            MessageBox.Show(value, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            _inputTextBox.Undo();
        }

        private void _inputTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => _inputTextBox.Undo()));
        }

        private void _inputTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _inputTextBox.SelectAll();
            _previewLostFocusRaised = false;
        }

        private void _inputTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _previewLostFocusRaised = true;
            ValidateInputTextBox(e);
        }

        private void _inputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ValidateInputTextBox(e);
        }

        public void LostFocusToWinFormControl(object sender, EventArgs e)
        {
            // The preview handler already validated this exit, so the flag is consumed instead.
            if (_previewLostFocusRaised)
            {
                _previewLostFocusRaised = false;
                return;
            }
            // Synthetic arguments give ValidateInputTextBox something to mark handled; the result
            // is not read here.
            var focusChangeEventArgs = new KeyboardFocusChangedEventArgs(null, 0, null, null);
            focusChangeEventArgs.RoutedEvent = PreviewLostKeyboardFocusEvent;
            ValidateInputTextBox(focusChangeEventArgs);
        }

        private bool _previewLostFocusRaised;

        private void _unitsTextBlock_LayoutUpdated(object sender, EventArgs e)
        {
            // Raised after each layout pass of the units label so listeners can realign value
            // columns.
            if (ValueAlignmentRequested != null)
                ValueAlignmentRequested();
        }
    }
}
