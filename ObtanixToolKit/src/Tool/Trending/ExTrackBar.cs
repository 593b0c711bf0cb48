using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
	/// <summary>
	// Inherits from the standard <c ref="System.Windows.Forms.TrackBar"/> class to allow the user to operator the
	// scrolling via scroll bar on the mouse wheel.
    /// </summary>
	internal class ExTrackBar : TrackBar
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Summed as long because Value near int.MaxValue plus the wheel delta would overflow
            // int. Past Maximum, Value is clamped instead of calling the base handler.
            if (((long)e.Delta + (long)Value) > Maximum)
            {
                Value = Maximum;
            }
            else
            {
                base.OnMouseWheel(e);
            }
        }
    }
}
