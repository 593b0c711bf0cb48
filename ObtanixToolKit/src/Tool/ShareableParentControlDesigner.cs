/*
 * Gives a shareable scrollable container its design-time behavior. It refuses WPF-hosted children
 * unless they show a chart or one of a few known view models. It also paints the same dashed
 * outline and sharing icon as the control designer: base adornments first, then the border, then
 * the icon. The icon appears only when the container's Tag node is shared at any level.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Media.TextFormatting;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Custom designer for a shareable parent panel in visual Studio designer
  /// </summary>
  public class ShareableParentControlDesigner : ScrollableControlDesigner
  {
    /// <summary>
    /// Only an ElementHost whose child's DataContext is not an XYChartViewModel is filtered here.
    /// Such a host is accepted only when that DataContext is a tool properties panel, numeric view
    /// or enumeration view view model. For example, a host showing any other view model returns
    /// false. Other controls, and accepted hosts, go to the base check.
    /// </summary>
    public override bool CanParent(Control control)
    {
      IToolDocumentProvider provider = (IToolDocumentProvider)GetService(typeof(IToolDocumentProvider));
      var toolDocument = provider.ToolDocument;

      ElementHost elementHost = control as ElementHost;
      if ((elementHost != null) && !((elementHost.Child as System.Windows.FrameworkElement)?.DataContext is XYChartViewModel))
      {
        System.Windows.FrameworkElement frameworkElement = elementHost.Child as System.Windows.FrameworkElement;

        IComponent component = (IComponent)frameworkElement.DataContext;
        if (!(component is ToolPropertiesPanelViewModel) && !(component is NumericView.NumericViewViewModel) && !(component is EnumerationView.EnumerationViewViewModel))
        {
          return false;
        }
      }

      return base.CanParent(control);
    }

    protected override void OnPaintAdornments(PaintEventArgs pe)
    {
      base.OnPaintAdornments(pe);
      this.DrawBorder(pe.Graphics);
      this.DrawSharingIndicator(pe.Graphics);
    }

    protected virtual void DrawBorder(Graphics graphics)
    {
      if ((this.Control != null) && this.Control.Visible)
      {
        Pen borderPen = this.BorderPen;

        Rectangle borderRectangle = this.Control.ClientRectangle;
        // DrawRectangle spans Width+1 by Height+1 pixels, so shrinking by one keeps the right and
        // bottom edges inside the client area.
        borderRectangle.Width--;
        borderRectangle.Height--;

        graphics.DrawRectangle(borderPen, borderRectangle);
        borderPen.Dispose();
      }
    }

    /// <summary>
    /// Returns a new dashed Pen owned by the caller: lighter than a dark background (brightness
    /// under 0.5), darker than a light one.
    /// </summary>
    protected Pen BorderPen
    {
      get
      {
        // Pen to make a dashed rectangle on the outline of this control
        Pen result = new Pen(this.Control.BackColor.GetBrightness() < 0.5 ? ControlPaint.Light(this.Control.BackColor) : ControlPaint.Dark(this.Control.BackColor));
        result.DashStyle = DashStyle.Dash;
        return result;
      }
    }

    private void DrawSharingIndicator(Graphics graphics)
    {
      if ((this.Control != null) && this.Control.Visible && ((Node)Control.Tag).IsSharedAtAnyLevel)
      {
        // Offset by 1 in both directions to account for focus border
        Point location = this.Control.ClientRectangle.Location;
        location.X++;
        location.Y++;

        // Drawn unscaled, so the resource image keeps its own pixel size over the container.
        graphics.DrawImageUnscaled(Properties.Resources.Sharing, location);
      }
    }
  }
}
