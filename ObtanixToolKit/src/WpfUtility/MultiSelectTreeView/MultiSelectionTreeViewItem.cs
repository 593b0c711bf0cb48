namespace Obtanix.ToolKit.WpfUtility.MultiSelectTreeView {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    public class MultiSelectionTreeViewItem : TreeViewItem {
        private bool _signalOnMouseUp;
        public ItemsControl ParentItemsControl {
            get {
                return ItemsControl.ItemsControlFromItemContainer(this);
            }
        }
        public MultiSelectionTreeView ParentMultipleSelectionTreeView {
            get {
                // Walks up through nested item containers until the owning tree is found,
                // returning null when the item is not hosted in one.
                for (var parent = ParentItemsControl; parent != null; parent = ItemsControl.ItemsControlFromItemContainer(parent)) {
                    var multiSelTreeView = parent as MultiSelectionTreeView;
                    if (multiSelTreeView != null) {
                        return multiSelTreeView;
                    }
                }
                return null;
            }
        }
        public MultiSelectionTreeViewItem ParentMultipleSelectionTreeViewItem {
            get {
                return ParentItemsControl as MultiSelectionTreeViewItem;
            }
        }
        public void UnselectAllChildren() {
            if (this.Items == null || this.Items.Count == 0) {
                return;
            }
            foreach (var item in this.Items) {
                if (item is MultiSelectionTreeViewItem) {
                    var expandedItem = (MultiSelectionTreeViewItem)item;
                    expandedItem.UnselectAllChildren();
                    expandedItem.IsSelected = false;
                    this.ParentMultipleSelectionTreeView.OnSelectionChanges(expandedItem);
                }
                else {
                    var collapsedItem = this.ItemContainerGenerator.ContainerFromItem(item) as MultiSelectionTreeViewItem;
                    if (collapsedItem != null) {
                        collapsedItem.UnselectAllChildren();
                        collapsedItem.IsSelected = false;
                        this.ParentMultipleSelectionTreeView.OnSelectionChanges(collapsedItem);
                    }
                }
            }
            // Reports this item's own IsSelected to the owning tree; throws if the item is not
            // inside a MultiSelectionTreeView.
            this.ParentMultipleSelectionTreeView.OnSelectionChanges(this);
        }
        protected override DependencyObject GetContainerForItemOverride() {
            return new MultiSelectionTreeViewItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is MultiSelectionTreeViewItem;
        }
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            // Ignored when the item has no owning tree, on a right-button-only press, or on a
            // Shift/Ctrl click below an already selected ancestor, since descendants of a selected
            // item are not added.
            if (this.ParentMultipleSelectionTreeView == null || (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Pressed) || (this.UserRequestingMultiSelection() && this.IsParentSelected())) {
                return;
            }
            if (!this.IsSelected) {
                this.IsSelected = true;
                this.ParentMultipleSelectionTreeView.OnViewItemClicked(this);
            }
            else {
                // Ctrl on a selected item toggles it off; OnViewItemClicked then removes it from
                // SelectedItems.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    this.IsSelected = false;
                }
                // An already selected item is handled on mouse-up instead, so pressing on it
                // without releasing does not collapse the selection.
                this._signalOnMouseUp = true;
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e) {
            if (this._signalOnMouseUp) {
                this._signalOnMouseUp = false;
                this.ParentMultipleSelectionTreeView.OnViewItemClicked(this);
            }
        }
        private bool UserRequestingMultiSelection() {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }
        private bool IsParentSelected() {
            for (var parent = this.ParentMultipleSelectionTreeViewItem; parent != null; parent = parent.ParentMultipleSelectionTreeViewItem) {
                if (parent.IsSelected) {
                    return true;
                }
            }
            return false;
        }
    }
}
