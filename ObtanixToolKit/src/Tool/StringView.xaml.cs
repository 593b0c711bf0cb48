using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for StringView.xaml
    /// </summary>
    public partial class StringView : UserControl, IParameterGroupRowView
    {
        #region Constructor
        /// <summary>
        /// Creates a new <see cref="StringView"/>.
        /// </summary>
        public StringView()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region IParameterGroupRowView Methods
        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
        #endregion IParameterGroupRowView Methods

        #region Event Handlers
        void ValidateInputTextBox(RoutedEventArgs e)
        {
            // Binding validation errors block the focus change so the bad entry can be edited.
            if (System.Windows.Controls.Validation.GetHasError(_inputTextBox))
            {
                // Keep keyboard focus so user can make edits
                e.Handled = true;
                return;
            }

            var data = DataContext as StringViewModel;
            // Entries are checked and committed only while the parameter status is Good; otherwise
            // focus moves on and nothing is committed.
            if (data == null || data.Status != Obtanix.DataAccess.ParameterStatus.Good)
                return;

            if (!data.CanCommitValue(_inputTextBox.Text))
            {
                e.Handled = true;
                // The message box is shown and the text reverted before focus is restored.
                NotifyUserOfValueError(data.Error);
                    
                // Post callback to set focus so user can adjust invalid value
                Dispatcher.BeginInvoke(new Action(() => _inputTextBox.Focus()));
            }
            else
            {
                data.CommitValue(_inputTextBox.Text);
                // Selecting all after a commit lets the next keystroke replace the whole value.
                _inputTextBox.SelectAll();
            }
        }

        private void NotifyUserOfValueError(string value)
        {
            MessageBox.Show(value, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            // Reverts the last edit in the text box.
            _inputTextBox.Undo();
        }

        private void _inputTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // Post undo in order to make sure we are out of the validation tree when we call it. 
            // Will cause an infinite error loop otherwise.
            Dispatcher.BeginInvoke(new Action(() => _inputTextBox.Undo()));
        }

        private void _inputTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _inputTextBox.SelectAll();
        }

        private void _inputTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ValidateInputTextBox(e);
        }

        private void _inputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ValidateInputTextBox(e);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape does not revert the text; it only selects it so the next keystroke
                // replaces it.
                _inputTextBox.SelectAll();
            }
        }

        private void _inputTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Backspace raises no text input, so deleting is never checked here and can produce text
            // the model would refuse; that is caught on Enter or focus loss.
            // Validate by fake typing
            var text = _inputTextBox.Text.Remove(_inputTextBox.SelectionStart, _inputTextBox.SelectionLength);
            // The composed text is inserted just as the keystroke would insert it.
            text = text.Insert(_inputTextBox.SelectionStart, e.Text);

            var data = DataContext as StringViewModel;
            if (data == null || data.Status != Obtanix.DataAccess.ParameterStatus.Good)
                return;

            // Marking the key handled stops it reaching the text box, so the character is
            // never inserted.
            if (!data.CanCommitValue(text))
            {
                e.Handled = true;
            }
        }
        #endregion Event Handlers
    }
}
