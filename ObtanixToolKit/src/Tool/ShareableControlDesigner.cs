/*
 * Draws design-time adornments over a shareable control. After the base adornments it draws a
 * dashed outline just inside the client area, then a sharing icon near the top-left corner. The
 * icon appears only when the node held in the control's Tag is shared at any level.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Default designer for sharable controls
  /// </summary>
  internal class ShareableControlDesigner : AccessibleControlDesigner
  {
    protected override void OnPaintAdornments(PaintEventArgs pe)
    {
      base.OnPaintAdornments(pe);
      DrawBorder(pe.Graphics);
      DrawSharingIndicator(pe.Graphics);
    }

    protected virtual void DrawBorder(Graphics graphics)
    {
      if (Control != null && Control.Visible)
      {
        Pen borderPen = BorderPen;

        Rectangle borderRectangle = Control.ClientRectangle;
        // DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps the right and
        // bottom edges inside the client area; a 75x23 button gives a 74x22 rectangle.
        borderRectangle.Width--;
        borderRectangle.Height--;

        graphics.DrawRectangle(borderPen, borderRectangle);
        borderPen.Dispose();
      }
    }

    /// <summary>
    /// Each get returns a new Pen that the caller owns and must dispose, as DrawBorder does.
    /// </summary>
    protected Pen BorderPen
    {
      // Backgrounds with brightness under 0.5 get a lighter outline and the rest a darker one, so
      // the dashes stay visible.
      get
      {
        // Pen to make a dashed rectangle on the outline of this control
        Pen result = new Pen(Control.BackColor.GetBrightness() < 0.5 ? ControlPaint.Light(Control.BackColor) : ControlPaint.Dark(Control.BackColor));
        result.DashStyle = DashStyle.Dash;
        return result;
      }
    }

   
    /// <summary>
    /// Overridable, so derived designers can move the icon away from the default offset of one
    /// pixel right and down.
    /// </summary>
    protected virtual Point SharingIndicatorPoint
    {
      get
      {
        Point sharingIndicatorPoint = Control.ClientRectangle.Location;

        sharingIndicatorPoint.X++;
        sharingIndicatorPoint.Y++;

        return sharingIndicatorPoint;
      }
    }

    private void DrawSharingIndicator(Graphics graphics)
    {
      // Control.Tag must hold a Node, as the descriptor that creates the control sets it.
      if (Control != null && Control.Visible && ((Node)Control.Tag).IsSharedAtAnyLevel)
      {
        // Offset by 1 in both directions to account for focus border
        graphics.DrawImageUnscaled(Properties.Resources.Sharing, SharingIndicatorPoint);
      }
    }
  }
}
