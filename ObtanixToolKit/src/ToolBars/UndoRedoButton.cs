namespace Obtanix.ToolKit.ToolBars {
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls;

    using Obtanix.ToolKit.Tool.UndoRedo;


    /// <summary>
    /// This is a button with a drop down list box attached to it.  This pops up
    /// when there are changes to the UndoRedoItemsSource that can be undone
    /// </summary>
    public partial class UndoRedoButton : Button {
        /// <summary>
        /// The value is typed as object so any item from the list can be stored, but the selection
        /// handler only ever assigns an IChangeOperation.
        /// </summary>
        public static readonly DependencyProperty SelectedChangeOperationProperty =
            DependencyProperty.Register("SelectedChangeOperation", typeof(object), typeof(UndoRedoButton));

        public static readonly DependencyProperty EditTypeProperty =
            DependencyProperty.Register("EditType", typeof(string), typeof(UndoRedoButton));

        public static readonly DependencyProperty EditTextProperty =
            DependencyProperty.Register("EditText", typeof(string), typeof(UndoRedoButton), new PropertyMetadata(" "));

        public static readonly DependencyProperty UndoRedoItemsSourceProperty =
            DependencyProperty.Register("UndoRedoItemsSource",
                                        typeof(ObservableCollection<IChangeOperation>),
                                        typeof(UndoRedoButton));

        public static readonly DependencyProperty ImageSourceProperty =
          DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(UndoRedoButton));

        /// <summary>
        /// Constructor
        /// </summary>
        public UndoRedoButton()
            : base() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Dependency Property for the SelectedChangeOperation
        /// </summary>
        public object SelectedChangeOperation {
            get {
                return this.GetValue(SelectedChangeOperationProperty);
            }
            set {
                this.SetValue(SelectedChangeOperationProperty, value);
            }
        }

        /// <summary>
        /// Dependency Property for the EditType
        /// </summary>
        public string EditType {
            get { return (string)this.GetValue(EditTypeProperty); }
            set { this.SetValue(EditTypeProperty, value); }
        }

        /// <summary>
        /// Dependency Property for the EditText
        /// </summary>
		public string EditText {
            get { return (string)this.GetValue(EditTextProperty); }
            set { this.SetValue(EditTextProperty, value); }
        }

        /// <summary>
        /// This ObservableCollection is what is currently in a LIFO stack of
        /// changes that can undone tracked outside this control.
        /// </summary>
        public ObservableCollection<IChangeOperation> UndoRedoItemsSource {
            get { return (ObservableCollection<IChangeOperation>)this.GetValue(UndoRedoItemsSourceProperty); }
            set { this.SetValue(UndoRedoItemsSourceProperty, value); }
        }

        /// <summary>
        /// Dependency Property
        /// </summary>
        public ImageSource ImageSource {
            get { return (ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        ///  Event for when the mouse moves in the list box.  This event grabs the index to
        /// highlight and highlights that item and all items above it in the list
        /// </summary>
        private void ListBoxMouseMove(object sender, MouseEventArgs e) {
            bool wasAnItemHighlighted = false;
            // The drop-down's first item is expected to be the ListBox holding the operations;
            // every handler here casts it without a check.
            ListBox listBox = (ListBox)_comboBox.Items[0];

            for (int itemIndex = 0; itemIndex < listBox.Items.Count; itemIndex++) {
                // ContainerFromIndex returns null for items whose containers have not been
                // generated, so those rows are skipped rather than hit-tested.
                ListBoxItem listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListBoxItem;
                if (listBoxItem != null && this.IsMouseOverItem(listBoxItem, e.GetPosition(listBoxItem))) {
                    int index = listBox.ItemContainerGenerator.IndexFromContainer(listBoxItem);

                    // Every row is reset before painting so that moving the mouse upward shrinks
                    // the highlighted range instead of leaving older rows coloured.
                    foreach (object o in listBox.Items) {
                        this.SetDefaultColors(o);
                    }

                    // Rows from the top down to the hovered one are painted, because undoing or
                    // redoing the item at index N also applies every item above it.
                    for (int changedIndex = 0; changedIndex <= index; changedIndex++) {
                        ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromIndex(changedIndex) as ListBoxItem;
                        if (item != null) {
                            item.Background = SystemColors.HighlightBrush;
                            item.Foreground = SystemColors.HighlightTextBrush;
                        }
                    }
                    // The count is index + 1, so hovering the third row reads "{EditType} 3
                    // operations".
                    this.EditText = string.Format("{0} {1} operations", this.EditType, index + 1);
                    wasAnItemHighlighted = true;
                    break;
                }
            }

            // If the pointer is over no row, such as a gap or the edge, every highlight is cleared
            // and the text goes back to a single space.
            if (!wasAnItemHighlighted) {
                this.UnselectAllItems();
            }
        }

        /// <summary>
        /// Sets the list box items back to the default colors
        /// </summary>
        private void UnselectAllItems() {
            foreach (object o in ((ListBox)_comboBox.Items[0]).Items) {
                this.SetDefaultColors(o);
            }

            this.EditText = " ";
        }

        /// <summary>
        /// Sets the colors of a list box item back to the Windows default colors
        /// </summary>
        /// <param name="item"></param>
        private void SetDefaultColors(object item) {
            // Items whose containers are not generated have no colours to reset and are ignored.
            var listBoxItem = ((ListBox)_comboBox.Items[0]).ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (listBoxItem == null) {
                return;
            }
            listBoxItem.Background = SystemColors.WindowBrush;
            listBoxItem.Foreground = SystemColors.WindowTextBrush;
        }

        /// <summary>
        /// Determines if the mouse is over the listbox item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool IsMouseOverItem(Visual item, Point p) {
            // The bounds are in the item's own coordinates, which is why callers pass the position
            // relative to that item.
            return VisualTreeHelper.GetDescendantBounds(item).Contains(p);
        }

        /// <summary>
        /// Event handler to set the current selection to the selected item in the list box
        /// </summary>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            ListBox listBox = (ListBox)_comboBox.Items[0];

            // Highlight colours are set directly on the containers and the ListBox selection does
            // not clear them, so they are reset here by hand.
            foreach (object o in listBox.Items) {
                this.SetDefaultColors(o);
            }

            // Only change operations are passed on, so a selection of any other kind of item
            // leaves SelectedChangeOperation as it was.
            if (listBox.SelectedItem is IChangeOperation) {
                this.SelectedChangeOperation = listBox.SelectedItem;
            }
        }

        /// <summary>
        /// This event clears the current selection of the combo box and all the items in the list box
        /// </summary>
        private void ComboBoxDropDownClosed(object sender, EventArgs e) {
            // Both selections are cleared so that picking the same row the next time the list
            // opens still raises SelectionChanged.
            _comboBox.SelectedItem = null;
            ((ListBox)_comboBox.Items[0]).SelectedItem = null;
            this.UnselectAllItems();
        }
    }
}
