using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    public partial class EnumerationViewControl : IParameterGroupRowView, IValuePositioner
    {
        public event System.Action ValueAlignmentRequested;

        public EnumerationViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Negative edges are clamped to zero, giving the identifier column a fixed width.
        /// </summary>
        public int ValueComponentLeftEdge
        {
            set
            {
                int edge = System.Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(edge);
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // Preferred edge is the width left for the identifier: e.g. 250 total minus a 90
                // wide value grid with no margin gives 160, rounded up.
                return (int)System.Math.Ceiling(ActualWidth - _valueGrid.ActualWidth - _valueGrid.Margin.Left - _valueGrid.Margin.Right);
            }
        }

        public void ClearSizeLocationBindings()
        {
            System.Windows.Data.BindingOperations.ClearBinding(this, FrameworkElement.WidthProperty);
            System.Windows.Data.BindingOperations.ClearBinding(this, FrameworkElement.HeightProperty);
            System.Windows.Data.BindingOperations.ClearBinding(this, System.Windows.Controls.Canvas.TopProperty);
            System.Windows.Data.BindingOperations.ClearBinding(this, System.Windows.Controls.Canvas.LeftProperty);
        }

        /// <summary>
        /// Every layout pass of the units text asks the group to re-align, so a changed value width
        /// moves the shared edge.
        /// </summary>
        private void OnLayoutUpdated(object sender, System.EventArgs e)
        {
            if (ValueAlignmentRequested != null)
                ValueAlignmentRequested();
        }
    }

    public class EnumerationComboBox : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// While closed the wheel is marked handled before the base runs, so scrolling over the box
        /// does not change the selection.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (!IsDropDownOpen)
            {
                // Mark handled.
                e.Handled = true;
            }

            base.OnPreviewMouseWheel(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsDropDownOpen)
            {
                // If the alt key is pressed (with the dropdown list closed), handle the key event so
                // that it doesn't get send to the main window and incorrectly toggle the menu pane visibility.
                // If the keydown isn't the alt key, and the modifier didn't change the state of the dropdown
                // closed, prevent the user from changing the combobox selection with the arrow keys.
                bool altModifierKey = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
                if (!altModifierKey)
                {
                    // Mark key event as handled unless the user is using a modifier key to change the visibility
                    // of the dropdown list.
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Non-blocked keys pass on to the base preview handler, and the ComboBox key
            // handling runs in the bubbling phase.
            base.OnPreviewKeyDown(e);
        }
    }
}
