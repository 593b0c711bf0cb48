/*
 * A TextBox that remembers its text each time it gains focus, in OldText. Enter commits by
 * replaying lost-focus and got-focus, and Escape restores the remembered text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.TextBoxes
{
   public class KeyStrokeTextBoxHandler : TextBox
   {
      private string _oldText;

      public string OldText
      {
         get { return _oldText; }
         set { _oldText = value; }
      }

      protected override void OnKeyDown(KeyEventArgs e)
      {
         // Enter and Escape stay handled. The default branch leaves only Backspace handled and
         // every other key unhandled.
         e.Handled = true;

         switch (e.Key)
         {
            // Save the new value.
            case Key.Return:
                // The preview call comes first so that a subclass, such as FilteredTextBox, treats
                // this as a keyboard loss and validates. OnGotFocus then stores the committed text
                // as the new OldText.
                OnPreviewLostKeyboardFocus(new KeyboardFocusChangedEventArgs(Keyboard.PrimaryDevice, 0, this, this));
                this.OnLostFocus(new RoutedEventArgs(UIElement.LostFocusEvent));
                this.OnGotFocus(new RoutedEventArgs(UIElement.GotFocusEvent));
               break;

            // Resets the display value to the old value.
            case Key.Escape:
               this.Text = _oldText;
               break;

            default:
               e.Handled = e.Key == Key.Back;
               break;
         }

         base.OnKeyDown(e);
      }

      protected override void OnGotFocus(RoutedEventArgs e)
      {
         _oldText = this.Text;

         this.SelectAll();

         base.OnGotFocus(e);
      }

      protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
      {   
         // The first click only focuses the box. Handling it stops the caret from being placed, so
         // the select-all from OnGotFocus stays in effect.
         if (!IsKeyboardFocusWithin)
         {
            this.Focus();
            e.Handled = true;
         }

         base.OnPreviewMouseLeftButtonDown(e);
      }
   }
}
