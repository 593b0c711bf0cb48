using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Represents the base class that should be used as the ViewModel of a framework element
    /// taking part of an iTool
    /// </summary>
    public abstract class ToolControlViewModelBase
    {
        protected ToolControlViewModelBase()
        {
        }

        /// <summary>
        /// Side on which a control places its identifier.
        /// </summary>
        public enum IdentifierPosition
        {
            Left,
            Top,
            Right,
            Bottom
        }
    }
}
