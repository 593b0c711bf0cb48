/*
 * A user control for picking one of nine content alignments: top, center or bottom combined with
 * left, center or right. The control handles SelectAlignmentCommand through its own command
 * binding. Its string parameter becomes a SerializableContentAlignment, which is copied into
 * SelectedAlignment and its split WPF properties before AlignmentSelected is raised. Every change
 * of SelectedAlignment, whether from the command or from a binding, runs a callback that marks
 * only the matching button as IsDefault. CurrentAlignment is hover state: it previews the
 * alignment of the button under the mouse and returns to SelectedAlignment when the pointer
 * leaves.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using Obtanix.ToolKit.Alignment;

    public partial class AlignmentPicker : UserControl
    {
        public static RoutedUICommand SelectAlignmentCommand = new RoutedUICommand("SelectAlignmentCommand", "SelectAlignmentCommand", typeof(AlignmentPicker));
        public static DependencyProperty SelectedVerticalAlignmentProperty = DependencyProperty.Register("SelectedVerticalAlignment", typeof(VerticalAlignment), typeof(AlignmentPicker), new PropertyMetadata(VerticalAlignment.Top));
        public static DependencyProperty SelectedHorizontalAlignmentProperty = DependencyProperty.Register("SelectedHorizontalAlignment", typeof(HorizontalAlignment), typeof(AlignmentPicker), new PropertyMetadata(HorizontalAlignment.Left));
        /// <summary>
        /// Both the default instance here and the one for CurrentAlignment are created once and
        /// shared by every picker. WPF does not run the change callback for a default value, so no
        /// button is marked IsDefault until SelectedAlignment is first set.
        /// </summary>
        public static DependencyProperty SelectedAlignmentProperty = DependencyProperty.Register("SelectedAlignment", typeof(SerializableContentAlignment), typeof(AlignmentPicker), new PropertyMetadata(new SerializableContentAlignment(), SelectedAlignmentChanged));
        /// <summary>
        /// There is no callback here. Only the mouse handlers below write this property, so it is
        /// for display only.
        /// </summary>
        public static DependencyProperty CurrentAlignmentProperty = DependencyProperty.Register("CurrentAlignment", typeof(SerializableContentAlignment), typeof(AlignmentPicker), new PropertyMetadata(new SerializableContentAlignment()));

        /// <summary>
        /// This is raised only from the command handler. Setting SelectedAlignment directly, for
        /// example through a binding, moves the IsDefault mark but does not raise this event.
        /// </summary>
        public event Action<SerializableContentAlignment> AlignmentSelected;

        public AlignmentPicker()
        {
            // This creates the nine named buttons that SelectedAlignmentChanged writes to, so it
            // has to run before any value reaches that callback.
            this.InitializeComponent();

            // Add the SelectAlignmentCommand to the command bindings.
            this.CommandBindings.Add(new CommandBinding(SelectAlignmentCommand, SelectAlignmentCommandExecute));
        }

        public VerticalAlignment SelectedVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(SelectedVerticalAlignmentProperty); }
            set { SetValue(SelectedVerticalAlignmentProperty, value); }
        }

        public HorizontalAlignment SelectedHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(SelectedHorizontalAlignmentProperty); }
            set { SetValue(SelectedHorizontalAlignmentProperty, value); }
        }

        public SerializableContentAlignment SelectedAlignment
        {
            get { return (SerializableContentAlignment)GetValue(SelectedAlignmentProperty); }
            set { SetValue(SelectedAlignmentProperty, value); }
        }

        public SerializableContentAlignment CurrentAlignment
        {
            get { return (SerializableContentAlignment)GetValue(CurrentAlignmentProperty); }
            set { SetValue(CurrentAlignmentProperty, value); }
        }

        /// <summary>
        /// The callback clears all nine marks and then sets the one button whose row matches the
        /// vertical part and whose column matches the horizontal part. For example, Center with
        /// Right marks _centerRightButton. A Stretch value in either part matches no branch, so
        /// every button is left unmarked.
        /// </summary>
        private static void SelectedAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AlignmentPicker picker = d as AlignmentPicker;
            SerializableContentAlignment newAlignment = e.NewValue as SerializableContentAlignment;
            // All nine buttons are reset first so that the previously selected button does not
            // stay marked next to the new one.
            picker._topLeftButton.IsDefault = picker._topCenterButton.IsDefault = picker._topRightButton.IsDefault = picker._centerLeftButton.IsDefault = picker._centerCenterButton.IsDefault = picker._centerRightButton.IsDefault = picker._bottomLeftButton.IsDefault = picker._bottomCenterButton.IsDefault = picker._bottomRightButton.IsDefault = false;

            if (newAlignment.VerticalAlignmentWpf == VerticalAlignment.Top)
            {
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Left)
                {
                    picker._topLeftButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Center)
                {
                    picker._topCenterButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Right)
                {
                    picker._topRightButton.IsDefault = true;
                }
            }
            else if (newAlignment.VerticalAlignmentWpf == VerticalAlignment.Center)
            {
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Left)
                {
                    picker._centerLeftButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Center)
                {
                    picker._centerCenterButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Right)
                {
                    picker._centerRightButton.IsDefault = true;
                }
            }
            else if (newAlignment.VerticalAlignmentWpf == VerticalAlignment.Bottom)
            {
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Left)
                {
                    picker._bottomLeftButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Center)
                {
                    picker._bottomCenterButton.IsDefault = true;
                }
                if (newAlignment.HorizontalAlignmentWpf == HorizontalAlignment.Right)
                {
                    picker._bottomRightButton.IsDefault = true;
                }
            }
        }

        private void SelectAlignmentCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // SelectedAlignment is set first so that the change callback has already updated the
            // buttons. The split properties below are then read from it, so all three agree before
            // any subscriber is notified.
            SelectedAlignment = SerializableContentAlignment.Create(e.Parameter.ToString());
            SelectedHorizontalAlignment = SelectedAlignment.HorizontalAlignmentWpf;
            SelectedVerticalAlignment = SelectedAlignment.VerticalAlignmentWpf;
            // When nothing has subscribed, the event is skipped; subscribers receive the
            // already-stored SelectedAlignment.
            if (AlignmentSelected != null)
            {
                AlignmentSelected(SelectedAlignment);
            }
        }

        /// <summary>
        /// The hovered button's CommandParameter is parsed the same way as in the command handler,
        /// so the preview shows exactly what a click would select. Senders that are not Buttons
        /// leave CurrentAlignment unchanged.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            Button alignButton = sender as Button;
            if (alignButton == null)
            {
                return;
            }
            CurrentAlignment = SerializableContentAlignment.Create(alignButton.CommandParameter.ToString());
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            // This restores the preview to the committed choice, so CurrentAlignment never keeps a
            // hovered value once the pointer is off the buttons.
            CurrentAlignment = SelectedAlignment;
        }
    }
}
