/*
 * Stores one reversible action as an undo delegate, a redo delegate, the object they act on and
 * the argument arrays passed to each. Undo and Redo call their delegate with the stored object and
 * arguments, and do nothing when that delegate is null.
 */
using System;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Common.Managers
{
    public class UndoRedoUnit
    {
        private Action<ISupportsUndo, object[]> mUndoFunction;
        private Action<ISupportsUndo, object[]> mRedoFunction;
        private ISupportsUndo mInstance;
        private Object[] mUndoArgs;
        private Object[] mRedoArgs;

        /// <summary>
        /// A unit built with a null undo delegate is still valid; Undo then does nothing.
        /// </summary>
        public bool CanUndo { get { return mUndoFunction != null; } }

        public bool CanRedo { get { return mRedoFunction != null; } }


        public UndoRedoUnit(Action<ISupportsUndo, Object[]> undoFunction, Action<ISupportsUndo, Object[]> redoFunction, ISupportsUndo instance, Object[] undoArgs, Object[] redoArgs)
        {
            mUndoFunction = undoFunction;
            mRedoFunction = redoFunction;
            mInstance = instance;
            mUndoArgs = undoArgs;
            mRedoArgs = redoArgs;
        }

        /// <summary>
        /// Each single argument is wrapped in a one-element array, so a null argument reaches the
        /// delegate as an array holding null, not as a null array.
        /// </summary>
        public UndoRedoUnit(Action<ISupportsUndo, Object[]> undoFunction, Action<ISupportsUndo, Object[]> redoFunction, ISupportsUndo instance, Object undoArg, Object redoArg)
        {
            mUndoFunction = undoFunction;
            mRedoFunction = redoFunction;
            mInstance = instance;
            mUndoArgs = new Object[] { undoArg };
            mRedoArgs = new Object[] { redoArg };
        }

        /// <summary>
        /// One delegate serves both directions; only the argument arrays differ, e.g. undo with the
        /// old value and redo with the new one.
        /// </summary>
        public UndoRedoUnit(Action<ISupportsUndo, Object[]> undoAndRedoFunction, ISupportsUndo instance, Object[] undoArgs, Object[] redoArgs)
        {
            mUndoFunction = undoAndRedoFunction;
            mRedoFunction = undoAndRedoFunction;
            mInstance = instance;
            mUndoArgs = undoArgs;
            mRedoArgs = redoArgs;
        }

        public UndoRedoUnit(Action<ISupportsUndo, Object[]> undoAndRedoFunction, ISupportsUndo instance, Object undoArg, Object redoArg)
        {
            mUndoFunction = undoAndRedoFunction;
            mRedoFunction = undoAndRedoFunction;
            mInstance = instance;
            mUndoArgs = new Object[] { undoArg };
            mRedoArgs = new Object[] { redoArg };
        }

        /// <summary>
        /// The delegate receives the same stored arrays on every call, so a change the delegate
        /// makes to an array carries over to the next call.
        /// </summary>
        public void Undo()
        {
            if(CanUndo)
            {
                mUndoFunction(mInstance, mUndoArgs);
            }
        }

        public void Redo()
        {
            if(CanRedo)
            {
                mRedoFunction(mInstance, mRedoArgs);
            }
        }
    }
}
