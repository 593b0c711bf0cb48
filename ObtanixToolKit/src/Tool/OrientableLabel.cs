/*
 * A Label that paints its own text so the text can be drawn normally, upside down, or turned 90
 * degrees to the left or right. Trimming and a small set of format flags are kept in one shared
 * StringFormat, and its alignment is recomputed from TextAlign and RightToLeft before each paint.
 * Setting TextDirection, TextTrimming or TextFormat on a created control repaints at once through
 * CreateGraphics and then raises the matching change event. OnCreateControl reassigns all three so
 * that values set before the handle existed are drawn. Disabled text is drawn twice, offset by one
 * pixel, to mimic the grayed look of a standard label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    public class OrientableLabel : Label
    {
        /// <summary>
        /// Holds trimming, format flags and alignment together; TextTrimming and TextFormat read
        /// and write this object directly instead of separate fields.
        /// </summary>
        private readonly StringFormat _stringFormat = new StringFormat();
        private System.ComponentModel.Container _components;
        private ToolLabelDescriptor.TextDir _textDirection;

        public event EventHandler TextDirectionChanged;
        public event EventHandler TextTrimmingChanged;
        public event EventHandler TextFormatChanged;

        public OrientableLabel()
        {
            InitializeComponent();
            // With UserPaint and AllPaintingInWmPaint the control draws itself in OnPaint, and
            // DoubleBuffer keeps the clear-and-redraw from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            // Keeps '&' characters from being treated as access-key markers.
            UseMnemonic = false;
            // The layout rectangle depends on the control's size, so the whole control is
            // repainted after every resize.
            ResizeRedraw = true;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Assigning each property to itself now that Created is true runs each setter: the
            // text is painted and all three change events are raised.
            TextDirection = _textDirection;
            TextTrimming = TextTrimming;
            TextFormat = TextFormat;
        }

        /// <summary>
        /// Text Orientation.
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        [Description("Orientation of the Text.")]
        [DefaultValue(ToolLabelDescriptor.TextDir.Normal)]
        [DisplayName("Text Direction")]
        public ToolLabelDescriptor.TextDir TextDirection
        {
            get
            {
                return _textDirection;
            }
            set
            {
                _textDirection = value;

                if (Created)
                {
                    // Clears and redraws immediately on a fresh Graphics instead of invalidating
                    // and waiting for the next paint.
                    Graphics g = CreateGraphics();
                    g.Clear(BackColor);

                    PaintText(g);
                }

                // Raised whether or not the control has been created yet.
                if(TextDirectionChanged != null) TextDirectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the text trimming.
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        [Description("How the text is displayed if it exceeds the length of label.")]
        [DefaultValue(StringTrimming.Character)]
        [DisplayName("Text Trimming")]
        public StringTrimming TextTrimming
        {
            get
            {
                return _stringFormat.Trimming;
            }
            set
            {
                _stringFormat.Trimming = value;

                if(Created)
                {
                    Graphics g = CreateGraphics();
                    g.Clear(BackColor);

                    PaintText(g);
                }

                if(TextTrimmingChanged != null) TextTrimmingChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the text format.
        /// </summary>
        [Category("Appearance")]
        [Description("Specifies the display and layout information for label.")]
        [DefaultValue(StringFormats.None)]
        [DisplayName("Text Format")]
        public StringFormats TextFormat
        {
            get
            {
                // The cast works because StringFormats uses the same bit values as
                // StringFormatFlags for NoClip and NoWrap; a flag set by any other means shows up
                // as an undefined StringFormats value.
                return (StringFormats)_stringFormat.FormatFlags;
            }
            set
            {
                _stringFormat.FormatFlags = (StringFormatFlags)value;

                if (Created)
                {
                    Graphics g = CreateGraphics();
                    g.Clear(BackColor);

                    PaintText(g);
                }

                if (TextFormatChanged != null) TextFormatChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit dispose of a control that is not yet
            // disposed.
            if (!IsDisposed & disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // base.OnPaint is not called, so the base Label does not draw its own unrotated text
            // under this one.
            PaintText(pe.Graphics);
        }

        private void PaintText(Graphics g)
        {
            // Alignment is refreshed on every paint so changes to TextAlign or RightToLeft show up
            // without a separate handler.
            SetStringFormat();

            if (_textDirection == ToolLabelDescriptor.TextDir.UpsideDown)
            {
                // The translate is applied to points before the rotation, so point (x, y) ends up
                // at (W - x, H - y); for a 100 by 20 client area, (0, 0) maps to (100, 20), which
                // fills the client area with the text upside down.
                g.RotateTransform(180);
                g.TranslateTransform(-ClientRectangle.Width, -ClientRectangle.Height);
            }
            else if (_textDirection == ToolLabelDescriptor.TextDir.Left)
            {
                // A point (x, y) ends up at (y, H - x); for a client area 20 wide and 100 tall the
                // drawing rectangle is 100 by 20, its corner (0, 0) lands at (0, 100) and (100, 0)
                // at (0, 0), so the text reads bottom to top.
                g.RotateTransform(270);
                g.TranslateTransform(-ClientRectangle.Height, 0);
            }
            else if (_textDirection == ToolLabelDescriptor.TextDir.Right)
            {
                // A point (x, y) ends up at (W - y, x); with a width of 20, (0, 0) lands at (20,
                // 0), so the text runs top to bottom along the right edge.
                g.RotateTransform(90);
                g.TranslateTransform(0, -ClientRectangle.Width);
            }

            if (Enabled == true)
            {
                g.DrawString(Text, Font, new SolidBrush(ForeColor), GetModifiedClientRectangle(), _stringFormat);
            }
            else
            {
                //shifting the rectangle down to the right, and painting the white before the dark
                //will result in emulating the grayed out look found in label controls.
                Rectangle factory = GetModifiedClientRectangle();
                // The light copy is drawn first, one pixel right and down, so the dark copy drawn
                // next at the original spot sits on top and only a light edge shows.
                Rectangle rectangle = new Rectangle(factory.X + 1, factory.Y + 1,
                                                  factory.Width, factory.Height);
                g.DrawString(Text, Font, new SolidBrush(ControlPaint.LightLight(BackColor)), rectangle, _stringFormat);

                //if the backcolor is the default, we shall use the contrast dark else use the normal dark.
                if (BackColor == SystemColors.Control)
                    g.DrawString(Text, Font, new SolidBrush(ControlPaint.ContrastControlDark), factory, _stringFormat);
                else
                    g.DrawString(Text, Font, new SolidBrush(ControlPaint.Dark(BackColor)), factory, _stringFormat);

                /*note, to approximate the look of a windows label, it's best not to use the 50% colors,
                * but instead the contrastcontrolDark*/
            }

            // Clears the rotation so later drawing on the same Graphics is not turned.
            g.ResetTransform();
        }

        private Rectangle GetModifiedClientRectangle()
        {
            // For Left and Right, width and height are swapped to match the rotated drawing; a 20
            // by 100 client area becomes a 100 by 20 layout rectangle.
            if(TextDirection == ToolLabelDescriptor.TextDir.Normal || TextDirection == ToolLabelDescriptor.TextDir.UpsideDown)
            {
                return ClientRectangle;
            }
            else
            {
                return new Rectangle(ClientRectangle.Y, ClientRectangle.X, ClientRectangle.Height, ClientRectangle.Width);
            }
        }

        private void SetStringFormat()
        {
            ContentAlignment alignment = TextAlign;
            //this is because the vertical alignement is correct, we only have to swap the horizontal.
            if (RightToLeft == RightToLeft.Yes)
            {
                if (alignment == ContentAlignment.BottomLeft)
                {
                    alignment = ContentAlignment.BottomRight;
                }
                else if (alignment == ContentAlignment.BottomRight)
                {
                    alignment = ContentAlignment.BottomLeft;
                }
                else if (alignment == ContentAlignment.MiddleLeft)
                {
                    alignment = ContentAlignment.MiddleRight;
                }
                else if (alignment == ContentAlignment.MiddleRight)
                {
                    alignment = ContentAlignment.MiddleLeft;
                }
                else if (alignment == ContentAlignment.TopLeft)
                {
                    alignment = ContentAlignment.TopRight;
                }
                else if (alignment == ContentAlignment.TopRight)
                {
                    alignment = ContentAlignment.TopLeft;
                }
            }

            // The horizontal part of the alignment goes to Alignment and the vertical part to
            // LineAlignment, where Near is left or top and Far is right or bottom; each of the
            // nine ContentAlignment values has a case.
            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case ContentAlignment.BottomLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Far;

                    break;

                case ContentAlignment.BottomRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case ContentAlignment.MiddleCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.MiddleLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.MiddleRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    break;

                case ContentAlignment.TopCenter:
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;

                case ContentAlignment.TopLeft:
                    _stringFormat.Alignment = StringAlignment.Near;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;

                case ContentAlignment.TopRight:
                    _stringFormat.Alignment = StringAlignment.Far;
                    _stringFormat.LineAlignment = StringAlignment.Near;
                    break;
            }
        }

        /// <summary>
        /// The values match StringFormatFlags.NoClip and StringFormatFlags.NoWrap, so TextFormat
        /// can cast between the two types.
        /// </summary>
        public enum StringFormats
        {
            None = 0x00000000,
            NoClip = 0x00004000,
            NoWrap = 0x00001000
        }
    }
}
