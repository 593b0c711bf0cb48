/*
 * Records navigation history as a current item, back and forward stacks, and a newest-first list
 * of every item added. Each stack and list is held twice: a full copy, and a filtered copy rebuilt
 * by CreateFilteredHistories. Navigation reads only the filtered copies and trims the full ones to
 * keep them in step. ReverseOne and AdvanceOne set a flag, so the next Add only logs the item in
 * the entire history instead of treating it as a new visit.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Obtanix.ToolKit
{
    public class History
    {
        private const int MaxPageHistoryCount = 100;
        private Stack<IHistoryItem> _fullBackHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _filteredBackHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _fullForwardHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _filteredForwardHistory = new Stack<IHistoryItem>();
        private List<IHistoryItem> _fullEntireHistory = new List<IHistoryItem>();
        private List<IHistoryItem> _filteredEntireHistory = new List<IHistoryItem>();
        private IHistoryItem _currentHistoryItem;
        private bool _isRecentNavigation;

        #region Public Methods

        private bool HasBackwardHistory
        {
            get { return _filteredBackHistory.Count > 0; }
        }

        private bool HasForwardHistory
        {
            get { return _filteredForwardHistory.Count > 0; }
        }
        #endregion

        #region Internal Members
        internal void Add(IHistoryItem historyItem)
        {
            if (historyItem == null)
            {
                return;
            }

            AddToHistory(historyItem);

            // After a navigation step the current item and stacks are already in place, so this
            // Add only clears the flag. Any other Add is a new visit: it discards forward history
            // and pushes the previous current item onto both back stacks.
            if (_isRecentNavigation)
            {
                _isRecentNavigation = false;
            }
            else
            {
                _fullForwardHistory.Clear();
                _filteredForwardHistory.Clear();
                if (_currentHistoryItem != null)
                {
                    _fullBackHistory.Push(_currentHistoryItem);
                    _filteredBackHistory.Push(_currentHistoryItem);
                }
                _currentHistoryItem = historyItem;
            }
        }

        internal void Remove(IHistoryItem historyItem)
        {
            // Each Contains check guards RemoveFromHistory, which pops until it finds the item and
            // would otherwise pop an empty stack. Only the topmost copy in each stack and the
            // first copy in each list is removed.
            if (_fullBackHistory.Contains(historyItem))
            {
                RemoveFromHistory(historyItem, _fullBackHistory);
            }
            if (_fullForwardHistory.Contains(historyItem))
            {
                RemoveFromHistory(historyItem, _fullForwardHistory);
            }
            if (_fullEntireHistory.Contains(historyItem))
            {
                _fullEntireHistory.Remove(historyItem);
            }

            if (_filteredBackHistory.Contains(historyItem))
            {
                RemoveFromHistory(historyItem, _filteredBackHistory);
            }
            if (_filteredForwardHistory.Contains(historyItem))
            {
                RemoveFromHistory(historyItem, _filteredForwardHistory);
            }
            if (_filteredEntireHistory.Contains(historyItem))
            {
                _filteredEntireHistory.Remove(historyItem);
            }

            if (_currentHistoryItem == historyItem)
            {
                _currentHistoryItem = null;
            }
        }

        internal void CreateFilteredHistories(Func<IHistoryItem, bool> includeHistoryItem)
        {
            // The filtered copies are always rebuilt from the full ones, so a later, wider filter
            // shows hidden items again, except those the navigation steps have already trimmed
            // from the full stacks.
            CreateFilteredHistoryStack(includeHistoryItem, _filteredBackHistory, _fullBackHistory);
            CreateFilteredHistoryStack(includeHistoryItem, _filteredForwardHistory, _fullForwardHistory);
            _filteredEntireHistory.Clear();
            foreach (var historyItem in _fullEntireHistory)
            {
                if (includeHistoryItem(historyItem))
                {
                    _filteredEntireHistory.Add(historyItem);
                }
            }
        }

        internal IHistoryItem[] BackwardHistory
        {
            get { return _filteredBackHistory.ToArray(); }
        }

        internal IHistoryItem[] ForwardHistory
        {
            get { return _filteredForwardHistory.ToArray(); }
        }

        internal IHistoryItem[] EntireHistory
        {
            get { return _filteredEntireHistory.ToArray(); }
        }

        internal IHistoryItem ReverseOne()
        {
            if (HasBackwardHistory)
            {
                if (_currentHistoryItem != null)
                {
                    _fullForwardHistory.Push(_currentHistoryItem);
                    _filteredForwardHistory.Push(_currentHistoryItem);
                }
                // Example: the full back stack from the top is C, B, A, and the filter hides C, so
                // the filtered stack is B, A. ReverseOne makes B current, and PopToItem drops both
                // C and B from the full stack, leaving A; the hidden C is discarded, not moved
                // forward.
                _currentHistoryItem = _filteredBackHistory.Pop();
                PopToItem(_fullBackHistory);
                _isRecentNavigation = true;
                return _currentHistoryItem;
            }
            return null;
        }

        internal IHistoryItem AdvanceOne()
        {
            if (HasForwardHistory)
            {
                if (_currentHistoryItem != null)
                {
                    _fullBackHistory.Push(_currentHistoryItem);
                    _filteredBackHistory.Push(_currentHistoryItem);
                }
                _currentHistoryItem = _filteredForwardHistory.Pop();
                PopToItem(_fullForwardHistory);
                _isRecentNavigation = true;
                return _currentHistoryItem;
            }
            return null;
        }

        internal IHistoryItem NavigateToRecentHistoryItem(Guid historyGuid)
        {
            // Positions count from the top of the stack. Example: the filtered back stack from the
            // top is C, B, A and the target is B, which gives 2, so ReverseOne runs twice and B
            // becomes current. Back history is searched first.
            var index = GetOneBasedItemIndexFromHistory(historyGuid, _filteredBackHistory);
            if (index > -1)
            {
                for (var i = 0; i < index; i++)
                {
                    ReverseOne();
                }
                return _currentHistoryItem;
            }

            index = GetOneBasedItemIndexFromHistory(historyGuid, _filteredForwardHistory);
            if (index > -1)
            {
                for (var i = 0; i < index; i++)
                {
                    AdvanceOne();
                }
                return _currentHistoryItem;
            }

            return null;
        }

        internal IHistoryItem GetHistoryItem(Guid historyGuid)
        {
            // Positions start at 1 and absence gives -1, so subtracting one from a positive result
            // yields a list index where 0 is the newest item.
            var index = GetOneBasedItemIndexFromHistory(historyGuid, _filteredEntireHistory);
            if (index > 0)
            {
                return _filteredEntireHistory[index - 1];
            }

            return null;
        }

        internal void Reset()
        {
            // Reset keeps the current item; Clear also drops it.
            _fullBackHistory.Clear();
            _filteredBackHistory.Clear();
            _fullForwardHistory.Clear();
            _filteredForwardHistory.Clear();
            _fullEntireHistory.Clear();
            _filteredEntireHistory.Clear();
        }

        internal void Clear()
        {
            Reset();
            _currentHistoryItem = null;
        }
        #endregion

        #region Private Implementation
        private int GetOneBasedItemIndexFromHistory(Guid guid, IEnumerable<IHistoryItem> history)
        {
            // Counting from 1 lets the result serve directly as a step count. Stacks enumerate
            // from their top, and the lists from their newest entry.
            var totalCount = 1;
            foreach (var historyItem in history)
            {
                if (historyItem.Guid.Equals(guid))
                {
                    return totalCount;
                }
                totalCount++;
            }
            return -1;
        }

        private void AddToHistory(IHistoryItem historyItem)
        {
            _fullEntireHistory.Insert(0, historyItem);
            _filteredEntireHistory.Insert(0, historyItem);
        }

        private void RemoveFromHistory(IHistoryItem historyItem, Stack<IHistoryItem> historyStack)
        {
            Stack<IHistoryItem> tempStack = new Stack<IHistoryItem>();

            do
            {
                // Items move to the temporary stack down to and including the first match, which
                // is dropped; pushing the rest back restores their order. Example: from the top C,
                // B, A, removing B yields C, A.
                tempStack.Push(historyStack.Pop());
            } while (!tempStack.Peek().Equals(historyItem));

            tempStack.Pop();

            while (tempStack.Count > 0)
            {
                historyStack.Push(tempStack.Pop());
            }
        }

        private void PopToItem(Stack<IHistoryItem> historyStack)
        {
            // Compares by reference. This relies on the current item lying in this full stack,
            // which holds when the filtered stack it came from is an ordered subset of it. The
            // entries above it are hidden by the filter and are discarded.
            while (historyStack.Peek() != _currentHistoryItem)
            {
                historyStack.Pop();
            }
            // Pop the current item off.
            historyStack.Pop();
        }

        private void CreateFilteredHistoryStack(Func<IHistoryItem, bool> includeHistoryItem, Stack<IHistoryItem> filteredHistoryStack, Stack<IHistoryItem> fullHistoryStack)
        {
            // We need to reverse the order so we can rebuild in the same order of navigation.
            filteredHistoryStack.Clear();
            // Example: the full stack from the top is C, B, A, with B excluded. Reversing pushes
            // A, then C, giving C, A.
            foreach (var historyItem in fullHistoryStack.Reverse())
            {
                if (includeHistoryItem(historyItem))
                {
                    filteredHistoryStack.Push(historyItem);
                }
            }
        }
        #endregion

        public delegate void HistoryChangedDelegate(History history, IHistoryItem changed);
    }
}
