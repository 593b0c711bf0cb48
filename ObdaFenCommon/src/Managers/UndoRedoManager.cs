/*
 * Keeps undo and redo history as two stacks of UndoRedoSet. Undo moves the newest set from the
 * undo stack to the redo stack after running it, Redo does the reverse, and Add records a new set
 * while discarding all redo history. Both operations do nothing while IsEnabled is false, which
 * UndoRedoFactory switches so that only its current manager is enabled.
 */
using System;
using System.Collections.Generic;

namespace ObdaFen.Common.Managers
{
    public sealed class UndoRedoManager
    {
        private Stack<UndoRedoSet> mUndoStack;
        private Stack<UndoRedoSet> mRedoStack;

        /// <summary>
        /// Stored and exposed, but no method here reads it.
        /// </summary>
        private Nullable<int> mCapacity;
        private bool mIsEnabled;

        public Nullable<int> Capacity
        {
            get { return mCapacity; }
            set { mCapacity = value; }
        }
        /// <summary>
        /// Checked by Undo and Redo only; Add and Reset work whether or not the manager is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }

        public UndoRedoManager(Nullable<int> capacity = null)
        {
            mUndoStack = new Stack<UndoRedoSet>();
            mRedoStack = new Stack<UndoRedoSet>();

            mCapacity = capacity;
        }

        public bool Undo()
        {
            if(IsEnabled && mUndoStack.Count > 0)
            {
                // The set is popped before it runs, so if ExecuteUndo throws the set is on neither
                // stack.
                UndoRedoSet set = mUndoStack.Pop();
                set.ExecuteUndo();

                mRedoStack.Push(set);

                return true;
            }

            return false;
        }

        public bool Redo()
        {
            if (IsEnabled && mRedoStack.Count > 0)
            {
                UndoRedoSet set = mRedoStack.Pop();
                set.ExecuteRedo();

                mUndoStack.Push(set);

                return true;
            }

            return false;
        }

        public void Reset()
        { 
            mUndoStack.Clear();
            mRedoStack.Clear();
        }

        public void Add(UndoRedoSet set)
        {
            mUndoStack.Push(set);
            // A new action makes older redo history unreachable, so it is cleared.
            mRedoStack.Clear();
        }
    }
}
