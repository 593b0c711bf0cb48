namespace Obtanix.ToolKit.WpfUtility.MultiSelectTreeView {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    public class MultiSelectionTreeView : ItemsControl, IDisposable {
        private const int SearchTimeout = 200;
        public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register("AllowMultiSelect", typeof(bool), typeof(MultiSelectionTreeView), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowShiftSelectionAcrossParentsProperty = DependencyProperty.Register("AllowShiftSelectionAcrossParents", typeof(bool), typeof(MultiSelectionTreeView), new PropertyMetadata(true));
        private static Dictionary<Key, string> _keyToStringValueDictionary = new Dictionary<Key, string>() {
            { Key.A, "A" },
            { Key.B, "B" },
            { Key.C, "C" },
            { Key.D, "D" },
            { Key.Decimal, "." },
            { Key.D0, "0" },
            { Key.D1, "1" },
            { Key.D2, "2" },
            { Key.D3, "3" },
            { Key.D4, "4" },
            { Key.D5, "5" },
            { Key.D6, "6" },
            { Key.D7, "7" },
            { Key.D8, "8" },
            { Key.D9, "9" },
            { Key.E, "E" },
            { Key.F, "F" },
            { Key.G, "G" },
            { Key.H, "H" },
            { Key.I, "I" },
            { Key.J, "J" },
            { Key.K, "K" },
            { Key.L, "L" },
            { Key.M, "M" },
            { Key.N, "N" },
            { Key.NumPad0, "0" },
            { Key.NumPad1, "1" },
            { Key.NumPad2, "2" },
            { Key.NumPad3, "3" },
            { Key.NumPad4, "4" },
            { Key.NumPad5, "5" },
            { Key.NumPad6, "6" },
            { Key.NumPad7, "7" },
            { Key.NumPad8, "8" },
            { Key.NumPad9, "9" },
            { Key.O, "O" },
            { Key.OemMinus, "-" },
            { Key.OemPeriod, "." },
            { Key.P, "P" },
            { Key.Q, "Q" },
            { Key.R, "R" },
            { Key.S, "S" },
            { Key.Subtract, "-" },
            { Key.T, "T" },
            { Key.U, "U" },
            { Key.V, "V" },
            { Key.W, "W" },
            { Key.X, "X" },
            { Key.Y, "Y" },
            { Key.Z, "Z" },
        };
        private MultiSelectionTreeViewItem _lastClickedItem;
        private System.Timers.Timer _searchTimer;
        private string _searchCriteria = string.Empty;
        public MultiSelectionTreeView() {
            this.SelectedItems = new ObservableCollection<MultiSelectionTreeViewItem>();
            this.InitializeSearchTimer();
        }
        public void Dispose() {
            // The timer itself is not stopped or disposed here; OnKeyUp after Dispose would
            // dereference the null field.
            this._searchTimer.Elapsed -= new ElapsedEventHandler(this.SearchTimerElapsed);
            this._searchTimer = null;
        }
        public bool AllowMultiSelect {
            get {
                return (bool)this.GetValue(AllowMultiSelectProperty);
            }
            set {
                this.SetValue(AllowMultiSelectProperty, value);
            }
        }
        public bool AllowShiftSelectionAcrossParents {
            get {
                return (bool)this.GetValue(AllowShiftSelectionAcrossParentsProperty);
            }
            set {
                this.SetValue(AllowShiftSelectionAcrossParentsProperty, value);
            }
        }
        public ObservableCollection<MultiSelectionTreeViewItem> SelectedItems { get; private set; }
        public void UnselectAll() {
            if (this.Items == null || this.Items.Count == 0) {
                return;
            }
            foreach (var item in this.Items) {
                if (item is MultiSelectionTreeViewItem) {
                    var expandedItem = (MultiSelectionTreeViewItem)item;
                    expandedItem.UnselectAllChildren();
                    expandedItem.IsSelected = false;
                    this.OnSelectionChanges(expandedItem);
                }
                else {
                    // Items that are data objects rather than containers are looked up through the
                    // generator; unrealized ones return null and are skipped.
                    var collapsedItem = this.ItemContainerGenerator.ContainerFromItem(item) as MultiSelectionTreeViewItem;
                    if (collapsedItem != null) {
                        collapsedItem.UnselectAllChildren();
                        collapsedItem.IsSelected = false;
                        this.OnSelectionChanges(collapsedItem);
                    }
                }
            }
        }
        protected override DependencyObject GetContainerForItemOverride() {
            return new MultiSelectionTreeViewItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is MultiSelectionTreeViewItem;
        }
        internal void OnSelectionChanges(MultiSelectionTreeViewItem viewItem) {
            if (viewItem == null) {
                return;
            }
            if (viewItem.IsSelected) {
                this.AddItemToSelection(viewItem);
            }
            else {
                this.RemoveItemFromSelection(viewItem);
            }
        }
        internal void OnViewItemClicked(MultiSelectionTreeViewItem viewItem) {
            var newItem = viewItem;
            if (this.AllowMultiSelect) {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                    this.ManageShiftSelection(newItem);
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    this.ManageCtrlSelection(newItem);
                }
                else {
                    this.ManageSingleSelection(newItem);
                }
            }
            else {
                this.ManageSingleSelection(newItem);
            }
            // The anchor for the next Shift-click is kept only while the clicked item stays
            // selected.
            this._lastClickedItem = viewItem.IsSelected ? viewItem : null;
        }
        private void AddItemToSelection(MultiSelectionTreeViewItem newItem) {
            if (!this.SelectedItems.Contains(newItem)) {
                this.SelectedItems.Add(newItem);
            }
        }
        private void RemoveItemFromSelection(MultiSelectionTreeViewItem newItem) {
            if (this.SelectedItems.Contains(newItem)) {
                this.SelectedItems.Remove(newItem);
            }
        }
        private void ManageCtrlSelection(MultiSelectionTreeViewItem viewItem) {
            if (viewItem.IsSelected) {
                this.AddItemToSelection(viewItem);
                // Selecting a parent clears its descendants, so a parent and its children are
                // never both in the selection.
                viewItem.UnselectAllChildren();
            }
            else {
                this.RemoveItemFromSelection(viewItem);
            }
        }
        private void ManageShiftSelection(MultiSelectionTreeViewItem viewItem) {
            // With no anchor, or an anchor under a different parent when cross-parent selection is
            // off, Shift-click acts like a plain click.
            if (this._lastClickedItem == null || !this.CanShiftSelect(viewItem)) {
                this.ManageSingleSelection(viewItem);
                return;
            }
            var lowIndex = this.VisibleTreeViewItems.IndexOf(this._lastClickedItem);
            var highIndex = this.VisibleTreeViewItems.IndexOf(viewItem);
            if (lowIndex > highIndex) {
                this.SelectRange(highIndex, lowIndex, this._lastClickedItem.ParentItemsControl);
            }
            else {
                this.SelectRange(lowIndex, highIndex, this._lastClickedItem.ParentItemsControl);
            }
        }
        private void SelectRange(int lowIndex, int highIndex, ItemsControl parent) {
            // The upper bound is inclusive, so the item at highIndex is set here as well.
            for (var i = lowIndex; i <= highIndex; i++) {
                var selectedViewItem = this.VisibleTreeViewItems[i];
                // Every visible item's Header is cast to ITreeNode; a header of another type
                // throws here.
                if (!((ITreeNode)selectedViewItem.Header).MatchesCriteria) {
                    continue;
                }
                if (this.CanShiftSelect(selectedViewItem)) {
                    selectedViewItem.IsSelected = true;
                    this.AddItemToSelection(selectedViewItem);
                    selectedViewItem.UnselectAllChildren();
                }
            }
        }
        private bool CanShiftSelect(MultiSelectionTreeViewItem viewItem) {
            if (this.AllowShiftSelectionAcrossParents) {
                return true;
            }
            // Requires _lastClickedItem to be non-null; ManageShiftSelection checks this before
            // the first call.
            return (this._lastClickedItem.ParentItemsControl == viewItem.ParentItemsControl);
        }
        private void ManageSingleSelection(MultiSelectionTreeViewItem viewItem) {
            // UnselectAll clears IsSelected on this item too, so the state is captured first and
            // restored after.
            var state = viewItem.IsSelected;
            this.UnselectAll();
            if (state) {
                viewItem.IsSelected = state;
                this.AddItemToSelection(viewItem);
            }
        }
        protected override void OnKeyUp(KeyEventArgs e) {
            base.OnKeyUp(e);
            // Each key release restarts the 200 ms window, so keys typed less than 200 ms apart
            // build one search string; keys absent from the table stop the timer without
            // restarting it, dropping the pending search and its typed text.
            this._searchTimer.Stop();
            var stringValue = _keyToStringValueDictionary.ContainsKey(e.Key) ? _keyToStringValueDictionary[e.Key] : string.Empty;
            if (!string.IsNullOrEmpty(stringValue)) {
                this._searchCriteria += stringValue;
                this._searchTimer.Start();
            }
            else {
                this._searchCriteria = string.Empty;
            }
        }
        private void InitializeSearchTimer() {
            this._searchTimer = new System.Timers.Timer();
            this._searchTimer.Interval = MultiSelectionTreeView.SearchTimeout;
            this._searchTimer.Elapsed += new ElapsedEventHandler(this.SearchTimerElapsed);
            // One-shot: the search runs once per pause in typing, not repeatedly.
            this._searchTimer.AutoReset = false;
        }
        private void SearchTimerElapsed(object sender, ElapsedEventArgs e) {
            this._searchTimer.Stop();
            // The timer fires on a thread-pool thread, so all tree and selection work is
            // marshalled back to the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() => {
                // Matches the first visible item whose Name starts with the typed text, ignoring
                // case under the current culture; for typed "AB" an item named "abc" matches and
                // "cab" does not.
                var newItem = this.VisibleTreeViewItems.FirstOrDefault(item => CultureInfo.CurrentCulture.CompareInfo.IndexOf(((ITreeNode)item.Header).Name, this._searchCriteria, CompareOptions.IgnoreCase) == 0);
                if (newItem != null) {
                    this.UnselectAll();
                    newItem.IsSelected = true;
                    this.AddItemToSelection(newItem);
                    newItem.BringIntoView();
                }
                // Cleared inside the dispatched action, after the search, whether or not an item
                // matched.
                this._searchCriteria = string.Empty;
            }));
        }
        private IList<MultiSelectionTreeViewItem> VisibleTreeViewItems {
            get {
                var treeViewItems = new List<MultiSelectionTreeViewItem>();
                // Only the top-level items that are ITreeNode are counted, while containers are
                // fetched by index, so the walk assumes node items come first in Items.
                this.AddAllTreeViewItems(null, Items.OfType<ITreeNode>().Count(), treeViewItems);
                return treeViewItems;
            }
        }
        private void AddVisibleChildren(MultiSelectionTreeViewItem parent, IList<MultiSelectionTreeViewItem> treeViewItems) {
            var node = parent.Header as ITreeNode;
            if (node == null || node.ChildCount == 0) {
                return;
            }
            this.AddAllTreeViewItems(parent, node.ChildCount, treeViewItems);
        }
        private void AddAllTreeViewItems(MultiSelectionTreeViewItem parent, int nodeChildCount, IList<MultiSelectionTreeViewItem> treeViewItems) {
            for (var i = 0; i < nodeChildCount; i++) {
                // Containers exist only for generated (realized) items, so collapsed or
                // virtualized children are skipped; the list is in top-to-bottom display order.
                var childItem = parent == null ? this.ItemContainerGenerator.ContainerFromIndex(i) as MultiSelectionTreeViewItem : parent.ItemContainerGenerator.ContainerFromIndex(i) as MultiSelectionTreeViewItem;
                if (childItem != null) {
                    treeViewItems.Add(childItem);
                    this.AddVisibleChildren(childItem, treeViewItems);
                }
            }
        }
    }
}
