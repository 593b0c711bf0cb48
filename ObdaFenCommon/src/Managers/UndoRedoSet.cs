/*
 * Groups several UndoRedoUnit objects so they are undone or redone as one step. Undo runs the
 * units from first to last, and redo runs them from last to first.
 */
using System.Collections.Generic;

namespace ObdaFen.Common.Managers
{
    public sealed class UndoRedoSet
    {
        private List<UndoRedoUnit> mUndoRedoUnits;

        public UndoRedoSet(params UndoRedoUnit[] units)
        {
            mUndoRedoUnits = new List<UndoRedoUnit>();

            // A null array gives an empty set; null elements inside the array are stored as they
            // are.
            if(units != null)
            {
                foreach(UndoRedoUnit unit in units)
                {
                    mUndoRedoUnits.Add(unit);
                }
            }
        }

        /// <summary>
        /// Passing one UndoRedoUnit selects this overload over the params form; a null unit gives
        /// an empty set.
        /// </summary>
        public UndoRedoSet(UndoRedoUnit unit)
        {
            mUndoRedoUnits = new List<UndoRedoUnit>();

            if(unit != null)
            {
                mUndoRedoUnits.Add(unit);
            }
        }

        public void ExecuteUndo()
        {
            for(int i = 0; i < mUndoRedoUnits.Count; i++)
            {
                mUndoRedoUnits[i].Undo();
            }
        }

        public void ExecuteRedo()
        {
            // Reverse order; e.g. units A, B, C redo as C, B, A after undoing as A, B, C.
            for (int i = mUndoRedoUnits.Count - 1; i >= 0; i--)
            {
                mUndoRedoUnits[i].Redo();
            }
        }
    }
}
