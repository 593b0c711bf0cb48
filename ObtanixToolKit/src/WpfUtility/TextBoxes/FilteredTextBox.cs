using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.TextBoxes
{
    /// <summary>
    /// The filtered text box only allows certain characters typed in to it.  It also
    /// validates input and allows the developer to specify methods that the input must pass.
    /// </summary>
    public class FilteredTextBox : KeyStrokeTextBoxHandler
    {
        public static readonly DependencyProperty ValidationCommandProperty = DependencyProperty.Register("ValidationCommand", typeof(ICommand), typeof(FilteredTextBox));
        public static readonly DependencyProperty ValidationErrorProperty = DependencyProperty.Register("ValidationError", typeof(string), typeof(FilteredTextBox));
        /// <summary>
        /// Regex.IsMatch is unanchored, so "." accepts any non-empty text and a pattern only needs
        /// to match some substring. For example, "[0-9]" accepts "a1". Add ^ and $ to constrain the
        /// whole value.
        /// </summary>
        public static readonly DependencyProperty InputPatternProperty = DependencyProperty.Register("InputPattern", typeof(string), typeof(FilteredTextBox), new PropertyMetadata("."));
        public static readonly DependencyProperty ValidationConverterProperty = DependencyProperty.Register("ValidationConverter", typeof(System.ComponentModel.TypeConverter), typeof(FilteredTextBox), new PropertyMetadata(new System.ComponentModel.StringConverter()));
        /// <summary>
        /// Set by OnPreviewLostKeyboardFocus and read by OnLostFocus. Only while it is true does
        /// focus loss validate.
        /// </summary>
        private bool _focusLostFromKeyboardEvent;

        public FilteredTextBox()
        {
            // Limit pasting.
            DataObject.AddPastingHandler(this, OnPaste);
        }

        /// <summary>
        /// This method will be checked for each typed character.  ICommand.Execute has a parameter
        /// we're ignoring and setting to the value in Text.
        /// </summary>
        public ICommand ValidationCommand
        {
            get { return (ICommand) GetValue(ValidationCommandProperty); }
            set { SetValue(ValidationCommandProperty, value); }
        }

        /// <summary>
        /// If ValidationCommand.CanExecute returns false, then this error will
        /// be shown to the user.
        /// </summary>
        public string ValidationError
        {
            get { return (string) GetValue(ValidationErrorProperty); }
            set { SetValue(ValidationErrorProperty, value); }
        }

        /// <summary>
        /// This is just a string containig a regex.  By default it allows
        /// any character to be typed in to the text box.  It's taking advantage
        /// of a feature of the Regex class that allows me to test partial input
        /// against the regex.
        /// </summary>
        public string InputPattern
        {
            get { return (string) GetValue(InputPatternProperty); }
            set { SetValue(InputPatternProperty, value); }
        }

        /// <summary>
        /// keeps the keyboard with the user if the textbox is clicked outside of the scope of the text (white space to the right)
        /// </summary>
        public void ForceLostFocus()
        {
            // The preview call sets the keyboard flag first, so the focus loss that follows counts
            // as user-driven and is validated.
            var args = new KeyboardFocusChangedEventArgs(Keyboard.PrimaryDevice, 0, this, this);
            this.OnPreviewLostKeyboardFocus(args);
            this.OnLostKeyboardFocus(args);
        }

        /// <summary>
        /// This is a way to convert the data being passed in TextBox.Text to your own 
        /// type before validating it.  By default it will test TextBox.Text to
        /// String.  It's up to you to assign a different valid TypeConverter that
        /// accepts string types if you wish to test you data using this method.
        ///
        /// By default no extra validation will occur.
        /// </summary>
        public System.ComponentModel.TypeConverter ValidationConverter
        {
            get { return (System.ComponentModel.TypeConverter) GetValue(ValidationConverterProperty); }
            set { SetValue(ValidationConverterProperty, value); }
        }

        /// <summary>
        /// If we see a space coming in, we want to test to see if it's valid.
        /// I'm checking the space bar because it needs to be handled differently
        /// than the rest of the characters.  The default behavior is to scroll the text.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = !Regex.IsMatch(Text + " ", InputPattern);

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// With a regex, you can restrict one or more characters in certain locations.
        /// As an example, the IP address will validate with this regex expression:
        /// 
        /// [1-9]([.][0-9]{0,3}){3}
        /// 
        /// This restricts the first character to a number between 1 and 9.  It then allows
        /// 3 numbers separated by '.'  The expression is set in the InputPattern Dependency Property.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            e.Handled = true;

            // Remove highlighted text as it would be replaced on paste
            // Remove text based on the cursor position.
            string newText = Text.Remove(SelectionStart, SelectionLength);
            // Tests the text as it would be after the keystroke. For example, Text "12345" with
            // SelectionStart 1 and SelectionLength 2, typing "9", gives "1" + "9" + "45" = "1945".
            newText = newText.Insert(SelectionStart, e.Text);

            // Check validity of the character
            e.Handled = !Regex.IsMatch(newText, InputPattern);

            base.OnTextInput(e);
        }

        /// <summary>
        /// I have to set this flag bacause the OnLostKeyboardFocus is called in other
        /// instances.  I don't want the validation happening if the focus has been
        /// lost programatically.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            _focusLostFromKeyboardEvent = true;
            base.OnPreviewLostKeyboardFocus(e);
        }

        /// <summary>
        /// Validate input when the filtered text box loses focus.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Ignore this event if the focus wasn't lost from a keyboard command
            if (!_focusLostFromKeyboardEvent)
                return;

            // Don't check if nothing has changed.
            if (Text == OldText)
            {
                base.OnLostFocus(e);
                return;
            }

            // With a command, the command alone decides validity and the converter is not used.
            if (ValidationCommand != null)
            {
                if (ValidationCommand.CanExecute(Text))
                    ValidationCommand.Execute(Text);

                else
                {
                    SelectAll();
                    // Captured before the rollback, so the default message shows what the user
                    // typed rather than the restored value.
                    string oldUserValue = Text;
                    // This MessageBox is the WPF one (MessageBoxButton/MessageBoxImage). The
                    // caption comes from the Windows Forms ProductName.
                    Text = OldText;    // for UIs who do not support input validation, roll back to Old Text

                    // If there is a custom message to show, use it instead of the default.
                    if (!String.IsNullOrWhiteSpace(ValidationError))
                        MessageBox.Show(ValidationError, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        NotifyUserOfValueError(oldUserValue);
                }
            }
            else
            {
                // Without a command, validity depends only on whether ValidationConverter can
                // convert the text.
                ValidateInput(e);
            }

            // Cleared so that a later focus loss not preceded by a keyboard preview skips
            // validation.
            _focusLostFromKeyboardEvent = false;

            base.OnLostFocus(e);
        }

        /// <summary>
        /// This allows us to test pasted text before validation.  Pasting is one of
        /// those commands that can do the most damage to the textbox.  We want to 
        /// be able to prevent a user from placing any invalid playload in the text
        /// box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only text data is checked; other formats pass through. The pasted string is tested
            // on its own, not merged with the existing text as OnTextInput does.
            if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
                if (!Regex.IsMatch(text, InputPattern))
                {
                    e.CancelCommand();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The converted value is discarded; only whether ConvertFrom throws matters. The default
        /// StringConverter accepts any string.
        /// </summary>
        private void ValidateInput(RoutedEventArgs e)
        {
            try
            {
                /**
                 * 
                 * "Validation"
                 * this checks to see if the actual value of what was typed into the textbox
                 * is valid not the format.  IE if you want the numbers between 0-360 this
                 * will catch a 365.  The other validators above only check that it is a 3
                 * digit number only, which will allow 365 to be input.  This also allows 
                 * a validator to be used to lightly convert strings to other object 
                 * types without duplicating the convertion code elsewhere.
                 * 
                 **/
                ValidationConverter.ConvertFrom(Text);
            }
            catch (Exception ex)
            {
                // Marks the routed LostFocus args handled, then shows the converter's exception
                // message and restores the focus-time text.
                e.Handled = true;
                SelectAll();
                // Show a message box if any of the validation fails.
                MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Text = OldText;   // for UIs who do not support input validation, roll back to Old Text
                return; //exit the function
            }
        }

        /// <summary>
        /// value is the rejected text captured before rollback.
        /// </summary>
        private void NotifyUserOfValueError(string value)
        {
            // Use a helpful message.
            var message = String.Format("The value {0} is either invalid, incomplete, or out of range.", value);
            MessageBox.Show(message, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
