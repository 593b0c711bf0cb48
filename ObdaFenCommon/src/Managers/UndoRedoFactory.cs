using System;
using System.Collections.Generic;


namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Very simple singleton class that handles the collecting of and Undo/Redo manager objects. 
    /// </summary>
    public static class UndoRedoFactory
    {
        private static Dictionary<String, UndoRedoManager> mUndoRedoManagers;
        private static UndoRedoManager mCurrent;

        /// <summary>
        /// Gets the current active UndoRedoManager instance.
        /// </summary>
        public static UndoRedoManager Current
        {
            get { return mCurrent; }
            // Keeps at most one manager enabled: the previous one is disabled before the new one
            // is enabled.
            private set
            {
                if (mCurrent != null)
                {
                    mCurrent.IsEnabled = false;
                }

                mCurrent = value;

                if (mCurrent != null)
                {
                    mCurrent.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        static UndoRedoFactory()
        {
            mUndoRedoManagers = new Dictionary<string, UndoRedoManager>();

            // A manager under the key "Default" exists from first use and starts as Current, so it
            // is the only enabled one.
            mUndoRedoManagers.Add("Default", new UndoRedoManager());
            Current = mUndoRedoManagers["Default"];
        }
    }
}
