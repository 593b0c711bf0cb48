/*
 * Commits typed numeric text to the view model when the box loses keyboard focus or Return is
 * pressed. Input is rejected if it has a binding validation error or if the view model refuses it.
 * On rejection the event is marked handled, the view model's error is shown, the edit is undone
 * and focus is requested back. The _previewLostFocusRaised flag lets LostFocusToWinFormControl
 * skip a second check when WPF already raised PreviewLostKeyboardFocus. Otherwise that method runs
 * the same validation through a synthetic event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public partial class NumericTextBoxView
    {
	    private bool _previewLostFocusRaised;

        public NumericTextBoxView()
		{
            InitializeComponent();
        }

        private void ValidateInput(RoutedEventArgs e)
        {
            if (System.Windows.Controls.Validation.GetHasError(this))
            {
                e.Handled = true;
                return;
            }

            var vm = DataContext as NumericTextBoxViewModel;
            // With no view model or a non-Valid status nothing is committed, and the event stays
            // unhandled so focus can move on.
            if (null == vm || ParameterStatus.Valid != vm.Status)
                return;

            if (!vm.CanCommitValue(Text))
            {
                e.Handled = true;
                NotifyUserOfValueError(vm.Error);
                // Focus is requested through the dispatcher, so it runs after the current focus
                // event has finished.
                Dispatcher.BeginInvoke((Action)(() => Focus()));
                return;
            }

            vm.CommitValue(Text);
            SelectAll();
        }

        private void NotifyUserOfValueError(string value)
        {
            MessageBox.Show(value, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Undo();
        }

	    private void OnError(object sender, ValidationErrorEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() => Undo()));
        }

        private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectAll();
            _previewLostFocusRaised = false;
        }

        private void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _previewLostFocusRaised = true;
            ValidateInput(e);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
                ValidateInput(e);
        }

        public void LostFocusToWinFormControl(object sender, EventArgs e)
        {
            if (_previewLostFocusRaised)
            {
                _previewLostFocusRaised = false;
                return;
            }

            // This event has no device or elements and exists only so ValidateInput has
            // RoutedEventArgs to work on. Its Handled flag is not read afterwards.
            var evt = new KeyboardFocusChangedEventArgs(null, 0, null, null);
            evt.RoutedEvent = PreviewLostKeyboardFocusEvent;
            ValidateInput(evt);
        }
    }
}
