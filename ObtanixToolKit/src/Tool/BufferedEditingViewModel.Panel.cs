using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The members the Windows Forms BufferedEditingPanel reads: write progress, completion and
    /// pending-change notifications, and the invalid (nested panel) state.
    /// </summary>
    public partial class BufferedEditingViewModel
    {
        public event Action<int> ParameterWritten;
        public event Action<bool, string> WriteFinished;
        public event Action<BufferedEditingViewModel> HasBufferedChangesChanged;
        public event Action<bool> InvalidStateChanged;

        /// <summary>
        /// True while the panel is nested in another buffered editing panel, which is not allowed.
        /// </summary>
        public bool IsInvalidState
        {
            get { return _invalidState; }
            set
            {
                if (_invalidState == value)
                    return;
                _invalidState = value;
                InvalidStateChanged?.Invoke(value);
            }
        }

        public ParameterDocumentUserRegistry GetParameterDocumentUserRegistry()
        {
            return ParameterDocumentUserRegistry;
        }
    }
}
