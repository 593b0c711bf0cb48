/*
 * Keeps undo and redo stacks of change operations and raises an event whenever either changes. New
 * operations enter through AddChangeOperation, which clears the redo stack and may merge rapid
 * edits of one property into an AggregateOperation. Undo and Redo move a single entry between the
 * stacks and run it. While an entry is being replayed, reported operations are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class ChangeHistory
    {
        private enum State
        {
            Ready,
            Undo,
            Redo,
        };

        public event Action UndoHistoryChanged;
        public event Action RedoHistoryChanged;

        private readonly Stack<IChangeOperation> _undoHistory = new Stack<IChangeOperation>();
        private readonly Stack<IChangeOperation> _redoHistory = new Stack<IChangeOperation>();
        private State _currentState = State.Ready;
        /// <summary>
        /// Two edits merge only if the second arrives within this many milliseconds of the previous
        /// addition.
        /// </summary>
        private const int MaxAggregationTimeMilliseconds = 100;
        /// <summary>
        /// MinValue makes the first operation too old to merge.
        /// </summary>
        private DateTime _lastAddedOperationTime = DateTime.MinValue;
        private AggregateOperation _aggregateOperation;

        /// <summary>
        /// On the first merge the top undo entry is popped, wrapped in an AggregateOperation named
        /// after the property, and pushed back, so the stack depth is unchanged. Later merges just
        /// append to that aggregate.
        /// </summary>
        private void AggregateEditOperation(IChangeOperation operation)
        {
            if (_aggregateOperation == null)
            {
                IChangeOperation last = _undoHistory.Pop();
                _aggregateOperation = new AggregateOperation("Change " + ((INonGenericEditOperation)operation).PropertyName);
                _aggregateOperation.Aggregate(last);
                _undoHistory.Push(_aggregateOperation);
                if (UndoHistoryChanged != null) UndoHistoryChanged();
            }
            _aggregateOperation.Aggregate(operation);
        }


        /// <summary>
        /// Only an INonGenericEditOperation qualifies, and only if its PropertyName matches the top
        /// entry's or the aggregate's last operation's. For example, two Width edits 40 ms apart
        /// merge, a third Width edit 150 ms later starts a new entry, and Width followed by Height
        /// never merges.
        /// </summary>
        private bool ShouldAggregate(IChangeOperation changeOperation)
        {
            if ((DateTime.Now.Subtract(_lastAddedOperationTime)).TotalMilliseconds > MaxAggregationTimeMilliseconds)
                return false;
            if (!(changeOperation is INonGenericEditOperation))
                return false;
            if(_aggregateOperation == null)
            {
                INonGenericEditOperation nonGeneric = _undoHistory.Peek() as INonGenericEditOperation;
                if (nonGeneric == null)
                    return false;
                return nonGeneric.PropertyName == ((INonGenericEditOperation)changeOperation).PropertyName;
            }
            else
            {
                return ((INonGenericEditOperation)_aggregateOperation.LastOperation).PropertyName == ((INonGenericEditOperation)changeOperation).PropertyName;
            }
        }

        public void Undo()
        {
            // The entry moves to the redo stack before it runs, and the state flag stops any
            // operation reported during the replay from being recorded or from clearing the redo
            // stack.
            IChangeOperation op = _undoHistory.Pop();
            _redoHistory.Push(op);
            _currentState = State.Undo;
            op.Undo();
            if (UndoHistoryChanged != null) UndoHistoryChanged();
            if (RedoHistoryChanged != null) RedoHistoryChanged();
            _currentState = State.Ready;
        }

        public void UndoTo(IChangeOperation changeOperation)
        {
            // Undoes entries until the given one has been undone too; it must be in the undo
            // history, since Peek throws once the stack is empty.
            while(_undoHistory.Peek() != changeOperation)
            {
                Undo();
            }
            Undo();
        }

        public void Redo()
        {
            IChangeOperation op = _redoHistory.Pop();
            _undoHistory.Push(op);
            _currentState = State.Redo;
            op.Redo();
            if (RedoHistoryChanged != null) RedoHistoryChanged();
            if (UndoHistoryChanged != null) UndoHistoryChanged();
            _currentState = State.Ready;
        }

        public void RedoTo(IChangeOperation changeOperation)
        {
            while(_redoHistory.Peek() != changeOperation)
            {
                Redo();
            }
            Redo();
        }

        public IChangeOperation[] UndoHistory
        {
            get
            {
                return _undoHistory.ToArray();
            }
        }

        public IChangeOperation[] RedoHistory
        {
            get
            {
                return _redoHistory.ToArray();
            }
        }

        public void AddChangeOperation(IChangeOperation changeOperation)
        {
            if (_currentState == State.Ready)
            {
                if (ShouldAggregate(changeOperation))
                {
                    AggregateEditOperation(changeOperation);
                }
                else
                {
                    _undoHistory.Push(changeOperation);
                    if (UndoHistoryChanged != null) UndoHistoryChanged();
                    // Any addition that is not merged ends the current aggregate, so a later merge
                    // starts a new one.
                    _aggregateOperation = null;
                }

                _lastAddedOperationTime = DateTime.Now;
                // A new change discards everything that could have been redone.
                _redoHistory.Clear();
                if (RedoHistoryChanged != null) RedoHistoryChanged();
            }
        }
    }
}
