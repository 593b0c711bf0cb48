using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
  ///<summary>
  ///  A Separator is a drawn line, vertical or horizontal, that can be use
  /// to create some separation within another container
  ///</summary>
  public class Separator : Control
  {
    #region Members

    // Orientation
    private Directions _orientation = Directions.Horizontal;

    // Dispose context
    private Container _components;

    //drawing elements
    private readonly Pen _drawingPen = new Pen(SystemColors.Control);

    /// <summary>
    /// The main line defaults to the dark contrast colour, and the highlight always uses
    /// ControlLightLight.
    /// </summary>
    private Color _lineColor = ControlPaint.ContrastControlDark;

    #endregion

    #region Constructor/Destructor

    ///<summary>
    /// Default constructor
    ///</summary>
    public Separator()
    {
      // Required by the VS Managed Component designer
      InitializeComponent();

      // User paint with double buffering avoids flicker, and ResizeRedraw repaints the whole line
      // whenever the size changes.
      SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
               ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
      ResizeRedraw = true;
    }

    ///<summary>
    ///  Clean up any resources being used.
    ///</summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_components != null)
          _components.Dispose();
      }

      // The pen is released on both the dispose and finalizer paths, since it is created in the
      // field initializer.
      _drawingPen.Dispose();
      base.Dispose(disposing);
    }

    #endregion

    #region Component Designer generated code

    ///<summary>
    /// Required method for Designer support. 
    /// These values cannot be changed through 
    /// the designer.
    ///</summary>
    private void InitializeComponent()
    {
      //set a default size to act like a line
      //until the user set a orientation
      Size = new Size(100, 2);
      TabStop = false;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Text to be displayed within the line, default is no text displayed
    /// </summary>
    public override string Text
    {
      get { return base.Text; }
      set
      {
        base.Text = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Horizontal or Vertical direction, default is Horizontal
    /// </summary>
    [DefaultValue(Directions.Horizontal)]
    public Directions Orientation
    {
      get { return _orientation; }
      set
      {
        _orientation = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Color of the main line, the second line is drawn with a white default color
    /// </summary>
    public Color LineColor
    {
      get { return _lineColor; }
      set
      {
        _lineColor = value;
        Invalidate();
      }
    }


    /// <summary>
    /// Tab Stop property. You cannot set this property in 
    /// the Properties windows in design mode - use SetStyle()
    /// method instead
    /// </summary>
    [Browsable(false)]
    public new bool TabStop
    {
      get { return base.TabStop; }
      set { base.TabStop = value; }
    }

    #endregion

    #region Helper functions

    private SizeF DrawTitle(Graphics graphics)
    {
      Brush stringBrush = SystemBrushes.ControlText;

      var f = new StringFormat(StringFormatFlags.NoWrap);
      //if the usr size is too small, trim the text (add ... at the end)
      f.Trimming = StringTrimming.EllipsisCharacter;

      //this is where we will print the text
      SizeF needsSize = graphics.MeasureString(Text, Font);
      // The text box is limited to the control width, so the ellipsis trimming takes effect when
      // the title does not fit.
      var width = (int) Math.Min(Math.Ceiling(needsSize.Width), Math.Ceiling((float) Width));
      var stringRect = new RectangleF(0, 0, width, needsSize.Height);

      //draw the text
      graphics.DrawString(Text, Font, stringBrush, stringRect, f);
      // The full measured size is returned, not the trimmed width, so the line starts after the
      // untrimmed text.
      return needsSize;
    }

    private void DrawSeparator(Graphics graphics, int x, int y)
    {
      //dont draw the separator if it hit the end of the control
      if (x >= Right)
        return;

      var from = new Point(x, y);
      var to = new Point(ClientRectangle.Width, y);
      if (Orientation == Directions.Vertical)
      {
        // The vertical line is drawn two pixels in from the right edge, leaving room for the one
        // pixel highlight.
        from = new Point(ClientRectangle.Width - 2, 0);
        to = new Point(ClientRectangle.Width - 2, Height);
      }
      _drawingPen.Color = _lineColor;

      //draw the main line
      graphics.DrawLine(_drawingPen, from, to);

      //draw the highlight line next to it
      _drawingPen.Color = SystemColors.ControlLightLight;
      // The highlight sits one pixel below the main line, giving an etched look.
      from.Offset(0, 1);
      to.Offset(0, 1);
      if (Orientation == Directions.Vertical)
      {
        // In vertical mode the highlight also moves one pixel right, so it lands diagonally next
        // to the main line rather than directly beside it.
        from.Offset(1, 0);
        to.Offset(1, 0);
      }
      graphics.DrawLine(_drawingPen, from, to);
    }

    #endregion

    ///<summary>
    ///	Overrides base OnPaint.
    ///</summary>
    ///<param name="pe">
    ///	A <see cref="PaintEventArgs"/> that contains the event data.
    ///</param>
    protected override void OnPaint(PaintEventArgs pe)
    {
      int top = ClientRectangle.Top;
      int left = ClientRectangle.Left;
      var needsSize = new SizeF(0, 0);

      //if in horinzontal mode, need to draw the text
      if (Text != null && Text.Length > 0 && Orientation == Directions.Horizontal)
      {
        needsSize = DrawTitle(pe.Graphics);
        // The line is drawn through the vertical middle of the title, for example at y 7 for text
        // 13.2 pixels high.
        top += (int)Math.Ceiling(needsSize.Height/2);
        left += (int) Math.Ceiling(needsSize.Width);
        // Painting resizes the control to the text height, so in horizontal mode with a title the
        // height is set by the font and not by the user.
        Height = (int) Math.Ceiling(needsSize.Height);
      }

      //now the line itself
      DrawSeparator(pe.Graphics, left, top);
      base.OnPaint(pe);
    }

    #region Nested type: Directions

    /// <summary>
    /// Direction enum to control orientation of the line and the text
    /// </summary>
    public enum Directions
    {
      ///<summary>
      /// Depicts Horizontal Alignment
      ///</summary>
      Horizontal,

      ///<summary>
      /// Depicts Vertical Alignment
      ///</summary>        
      Vertical
    }

    #endregion
  }
}
