/*
 * Tracks what is selected in the tool designer in two lists. Graph-node selections are paths of
 * Nodes from a view down to the selected node; non-graph selections are arbitrary objects keyed by
 * an owner. NavigateToAndSelect, CheckForOfflineEditor and ClearSelection push selection changes
 * out to the online view or settings editors through IComponentSelectionService.
 * SignalUserSelectionInDesignerChanged takes selections reported back by designers, diffs them
 * against the current list and raises UserSelectionInDesignerChanged with the added and removed
 * paths. A flag set during outgoing calls makes the service ignore reports those calls trigger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design
{
    public class ToolKitSelectionService
    {
        private readonly ToolDocument _toolDocument;
        private readonly PagesViewModel _onlinePagesViewModel;
        private readonly SettingsManagerService _settingsManagerService;
        private readonly IComponentSelectionService _onlineComponentSelectionService;
        /// <summary>
        /// Set during NavigateToAndSelect, Select, Deselect and ClearSelection so
        /// SignalUserSelectionInDesignerChanged drops the selection reports those calls cause;
        /// CheckForOfflineEditor does not set it.
        /// </summary>
        private bool _navigationOrClearInProcess;

        public ToolKitSelectionService(ToolDocument toolDocument,
                       SettingsManagerService settingsManagerService,
                       PagesViewModel onlinePagesViewModel,
                       IComponentSelectionService onlineComponentSelectionService)
        {
            _toolDocument = toolDocument;
            _onlinePagesViewModel = onlinePagesViewModel;
            _settingsManagerService = settingsManagerService;
            _onlineComponentSelectionService = onlineComponentSelectionService;
        }

        /// <summary>
        /// Each entry holds a navigation stack in top-first order: the view, then the page, then
        /// deeper nodes, ending at the selected node.
        /// </summary>
        private List<GraphNodeSelection> _currentGraphNodeSelections = new List<GraphNodeSelection>();
        private List<NonGraphNodeSelection> _currentNonGraphNodeSelections = new List<NonGraphNodeSelection>();
        private event Action<ICollection<Stack<Node>>, ICollection<Stack<Node>>> _userSelectionInDesignerChanged;
        public event Action<ICollection<Stack<Node>>, ICollection<Stack<Node>>> UserSelectionInDesignerChanged
        {
            add 
            { 
                _userSelectionInDesignerChanged += value;
                // Adding a handler replays the current graph selections as additions to every
                // subscriber, so a new subscriber starts in sync.
                SynchronizeToolTreeWithDesignerSelections();
            }
            remove { _userSelectionInDesignerChanged -= value; }
        }

        public Action SelectionChanged;

        /// <summary>
        /// For each offline editor button, the path above the button (view, page and so on).
        /// Selections reported from inside the offline editor start at the button, and this prefix
        /// turns them into full paths.
        /// </summary>
        private Dictionary<OfflineEditorButtonDescriptor, GraphNodeSelection> _offlineEditorParentStacks = new Dictionary<OfflineEditorButtonDescriptor, GraphNodeSelection>();

        /// <summary>
        /// Non-graph selection objects come first, then the selected node of each graph selection;
        /// null rather than an empty array when nothing is selected.
        /// </summary>
        public object[] CurrentSelections
        {
            get
            {
                List<object> allSelections = new List<object>();

                allSelections.AddRange(_currentNonGraphNodeSelections.ConvertAll(selection => selection.Selection));
                allSelections.AddRange(_currentGraphNodeSelections.ConvertAll(selection => (object)selection.SelectedNode));

                if (allSelections.Count == 0)
                    return null;

                return allSelections.ToArray();
            }
        }

        public void NavigateToAndSelect(Stack<Node> navigationStack)
        {
            // The whole path is recorded before the pops below consume the stack; ToArray keeps it
            // in top-first order.
            _currentGraphNodeSelections.Add(new GraphNodeSelection(navigationStack.ToArray()));

            _navigationOrClearInProcess = true;
            Node navigationTarget = navigationStack.Pop();
            IComponentSelectionService newSelectedComponentService = null;
            // Checked after the view is popped: if only the view was given, no component inside
            // the editor is selected.
            bool isAskingSelectedTreeToSynchronize = navigationStack.Count > 0;
            if (navigationTarget is OnlineView)
            {
                this._toolDocument.CurrentOnlineView = (OnlineView)navigationTarget;
                // With no page in the stack, the online view's current page is kept.
                Node pagesNavigationNode = navigationStack.Count > 0 ? navigationStack.Pop() : this._onlinePagesViewModel.CurrentPage;
                // Navigate is true only when this is the sole graph selection. For example, with
                // one selection already present, adding a second makes the count 2, so the page is
                // not switched during multi-select.
                if (Navigate)
                    this._onlinePagesViewModel.CurrentPage = (Page)pagesNavigationNode;

                newSelectedComponentService = _onlineComponentSelectionService;
            }
            else
            {
                // A settings view given without a page falls back to its first child as the page.
                Node navigationNode = navigationStack.Count > 0 ? navigationStack.Pop() : navigationTarget.Children[0];
                // A single selection opens the settings editor on that page; otherwise only an
                // editor that is already open is used, and the result may be null.
                if (Navigate)
                    newSelectedComponentService = this._settingsManagerService.ActivateDesignedSettingsEditorToPage((SettingsView)navigationTarget, (Page)navigationNode);
                else
                    newSelectedComponentService = this._settingsManagerService.ActivateDesignedSettingsEditorIfOpen((SettingsView)navigationTarget, this);
            }

            // After the pops, the stack holds only the path below the page, which the editor
            // resolves against the view.
            if (isAskingSelectedTreeToSynchronize && newSelectedComponentService != null)
                newSelectedComponentService.SelectComponent(navigationStack, navigationTarget);

            SelectionChanged.InvokeIfNotNull();
            _navigationOrClearInProcess = false;
        }

        public void Select(object owner, object selection)
        {
            _navigationOrClearInProcess = true;

            _currentNonGraphNodeSelections.Add(new NonGraphNodeSelection(owner, selection));
            SelectionChanged.InvokeIfNotNull();

            _navigationOrClearInProcess = false;
        }

        public void Deselect(object owner)
        {
            _navigationOrClearInProcess = true;

            // Owners are matched by reference, and only the first match is removed; with no match,
            // nothing is removed but SelectionChanged still fires.
            _currentNonGraphNodeSelections.Remove(_currentNonGraphNodeSelections.FirstOrDefault(ngnSelection => ngnSelection.Owner == owner));
            SelectionChanged.InvokeIfNotNull();

            _navigationOrClearInProcess = false;
        }

        /// <summary>
        /// Compares by the exact node sequence. Hashing XORs the node hashes, so equal paths hash
        /// equally, which the Except calls in SignalUserSelectionInDesignerChanged need.
        /// </summary>
        private class GraphNodeSelection
        {
            private readonly Node[] _selectionHierarchy;
            private readonly int _hashCode;

            public GraphNodeSelection(Node[] selectionHierarchy)
            {
                this._selectionHierarchy = selectionHierarchy;

                foreach (Node node in _selectionHierarchy)
                {
                    // XOR ignores order, so paths with the same nodes in another order share a
                    // hash; Equals still tells them apart.
                    _hashCode ^= node.GetHashCode();
                }
            }

            public Stack<Node> SelectionStack
            {
                // Reversing and then pushing restores the original stack, with the first array
                // element (the view) on top, as a new instance each time.
                get { return new Stack<Node>(_selectionHierarchy.Reverse()); }
            }

            public Node SelectedNode
            {
                get { return _selectionHierarchy.Last(); }
            }

            public override bool Equals(Object obj)
            {
                GraphNodeSelection otherSelection = obj as GraphNodeSelection;
                if (otherSelection == null)
                    return false;

                // Return true if the fields match:
                return Enumerable.SequenceEqual(this._selectionHierarchy, otherSelection._selectionHierarchy);
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }

            /// <summary>
            /// Exact path match, not a prefix or subset test.
            /// </summary>
            public bool Contains(Node[] selectionHierarchy)
            {
                return Enumerable.SequenceEqual(this._selectionHierarchy, selectionHierarchy);
            }

            public bool Contains(Node node)
            {
                return this._selectionHierarchy.Contains(node);
            }
        }

        private class NonGraphNodeSelection
        {
            public readonly object Owner;
            public readonly object Selection;

            public NonGraphNodeSelection(object owner, object selection)
            {
                this.Owner = owner;
                // A null selection becomes a placeholder with no properties, so CurrentSelections
                // never gets a null from this list.
                this.Selection = selection ?? new NoPropertiesObject();
            }
        }

        private class NoPropertiesObject
        {}

        public bool Navigate { get { return _currentGraphNodeSelections.Count == 1; } }

        /// <summary>
        /// Handles only a stack whose top is an offline editor button with a page below it, and
        /// returns true. Otherwise the popped node is pushed back so the caller gets the stack
        /// unchanged, and it returns false; an empty stack returns false at once.
        /// </summary>
        public bool CheckForOfflineEditor(Stack<Node> navigationStack, bool deselecting)
        {
            if (navigationStack.Count == 0)
                return false;

            Node navigationTarget = navigationStack.Pop();
            if (navigationTarget is OfflineEditorButtonDescriptor && navigationStack.Count > 0)
            {
                OfflineEditorButtonDescriptor offlineEditorButtonDescriptor = (OfflineEditorButtonDescriptor)navigationTarget;

                Node pagesNavigationNode = navigationStack.Pop();
                IComponentSelectionService newSelectedComponentService = null;

                // As in NavigateToAndSelect, only a single selection opens the offline editor for
                // designing on that page; deselecting or multi-select uses the editor only if it
                // is already open.
                if (Navigate && !deselecting)
                {
                    newSelectedComponentService = this._settingsManagerService.ActivateOfflineSettingsEditorForDesigning(offlineEditorButtonDescriptor, this, (Page)pagesNavigationNode);

                    // The button's parent path is recorded here so later reports from inside this
                    // editor can be prefixed in SignalUserSelectionInDesignerChanged. This
                    // requires a current graph selection containing the button.
                    AddOfflineEditorButtonParentStack(offlineEditorButtonDescriptor);
                }
                else
                {
                    newSelectedComponentService = this._settingsManagerService.ActivateOfflineSettingsEditorIfOpen(offlineEditorButtonDescriptor, this);
                }

                if (deselecting)
                {
                    if (newSelectedComponentService !=null)
                        newSelectedComponentService.DeselectComponent(navigationStack);
                }
                else if (newSelectedComponentService != null)
                    newSelectedComponentService.SelectComponent(navigationStack, pagesNavigationNode);

                SelectionChanged.InvokeIfNotNull();
                return true;
            }

            navigationStack.Push(navigationTarget);
            return false;
        }

        public void CloseOfflineSettingsEditor(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            _settingsManagerService.CloseOfflineSettingsEditor(offlineEditorButtonDescriptor);
        }

        /// <summary>
        /// Replaces the graph selection list with what the designers report and raises
        /// UserSelectionInDesignerChanged with only the differences.
        /// </summary>
        public void SignalUserSelectionInDesignerChanged(ICollection<Stack<Node>> selections)
        {
            if (_navigationOrClearInProcess)
                return;

            List<GraphNodeSelection> newSelections = new List<GraphNodeSelection>();
            foreach (Stack<Node> selection in selections)
            {
                // A path that contains an offline editor button but does not end at one was
                // reported from inside that offline editor, so its stack starts at the button
                // rather than at a view. Last() on a Stack is its bottom element, the deepest
                // node.
                if (selection.Any(node => node is OfflineEditorButtonDescriptor) && !(selection.Last() is OfflineEditorButtonDescriptor))
                {
                    OfflineEditorButtonDescriptor offlineEditorButtonDescriptor = (OfflineEditorButtonDescriptor)selection.First(node => node is OfflineEditorButtonDescriptor); ;
                    List<Node> newSelectionToInsert = new List<Node>();
                    // The parent path must already have been recorded by CheckForOfflineEditor;
                    // the dictionary indexer throws if it was not.
                    newSelectionToInsert.AddRange(_offlineEditorParentStacks[offlineEditorButtonDescriptor].SelectionStack.ToArray());
                    newSelectionToInsert.AddRange(selection.ToArray());
                    newSelections.Add(new GraphNodeSelection(newSelectionToInsert.ToArray())); 
                }
                else
                {
                    newSelections.Add(new GraphNodeSelection(selection.ToArray()));
                }
            }

            // Except relies on GraphNodeSelection equality, so only paths that truly changed are
            // listed, and duplicates collapse.
            List<GraphNodeSelection> selectionsToAdd = newSelections.Except(_currentGraphNodeSelections).ToList();
            List<GraphNodeSelection> selectionsToRemove = _currentGraphNodeSelections.Except(newSelections).ToList();

            // Same set in a different order counts as no change, and no events fire.
            if (selectionsToAdd.Count ==0 && selectionsToRemove.Count == 0)
                return;

            this._currentGraphNodeSelections = newSelections;

            _userSelectionInDesignerChanged.InvokeIfNotNull(
                selectionsToAdd.ConvertAll(selection => selection.SelectionStack),
                selectionsToRemove.ConvertAll(selection => selection.SelectionStack));
            SelectionChanged.InvokeIfNotNull();
        }
        
        public void SynchronizeToolTreeWithDesignerSelections()
        {
            // Every current path is sent as an addition with an empty removal list, so all
            // subscribers rebuild from scratch.
            _userSelectionInDesignerChanged.InvokeIfNotNull(
                _currentGraphNodeSelections.ConvertAll(selection => selection.SelectionStack),
                new List<Stack<Node>>());

            SelectionChanged.InvokeIfNotNull();
        }

        /// <summary>
        /// Removes the graph selection whose path exactly matches the stack and deselects its
        /// component in the owning editor. SelectionChanged fires even when no matching selection
        /// is found.
        /// </summary>
        public void ClearSelection(Stack<Node> navigationStack)
        {
            _navigationOrClearInProcess = true;

            GraphNodeSelection selectionToClear = _currentGraphNodeSelections.FirstOrDefault(selection => selection.Contains(navigationStack.ToArray()));
            if (selectionToClear != null)
            {
                _currentGraphNodeSelections.Remove(selectionToClear);

                Node target = navigationStack.Pop();
                IComponentSelectionService newSelectedComponentService = null;

                // The view and, if present, the page are popped so that DeselectComponent gets
                // only the path below the page.
                if (target is OnlineView)
                {
                    Node page = navigationStack.Count > 0 ? navigationStack.Pop() : this._onlinePagesViewModel.CurrentPage;
                    newSelectedComponentService = _onlineComponentSelectionService;
                }
                else
                {
                    Node navigationNode = navigationStack.Count > 0 ? navigationStack.Pop() : target.Children[0];
                    // Deselecting never opens a settings editor; if the editor is closed, the
                    // result is null and nothing is deselected there.
                    newSelectedComponentService = this._settingsManagerService.ActivateDesignedSettingsEditorIfOpen((SettingsView)target, this);
                }

                if (newSelectedComponentService != null)
                    newSelectedComponentService.DeselectComponent(navigationStack);
            }

            SelectionChanged.InvokeIfNotNull();
            _navigationOrClearInProcess = false;
        }

        private void AddOfflineEditorButtonParentStack(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
        {
            // Throws if no current selection contains the button. The loop pops nodes above the
            // button in top-first order and stops with the button on top, so the button is not
            // part of the stored path.
            Stack<Node> selectionStack = _currentGraphNodeSelections.First(selection => selection.Contains(offlineEditorButtonDescriptor)).SelectionStack;

            List<Node> parentStackList = new List<Node>();

            while (selectionStack.Peek() != offlineEditorButtonDescriptor)
            {
                parentStackList.Add(selectionStack.Pop());
            }

            GraphNodeSelection selection = new GraphNodeSelection(parentStackList.ToArray());

            // A later designing activation of the same button replaces its stored parent path.
            if (_offlineEditorParentStacks.Keys.Contains(offlineEditorButtonDescriptor))
                _offlineEditorParentStacks[offlineEditorButtonDescriptor] = selection;
            else
                _offlineEditorParentStacks.Add(offlineEditorButtonDescriptor, selection);
        }
    }
}
