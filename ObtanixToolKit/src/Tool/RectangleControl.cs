/*
 * Draws a rounded shape from four 12x12 corner arcs and an inner rectangle, strokes it with a
 * border pen, and centres optional text on it. Every appearance property stores its value and
 * calls Refresh, so OnPaint redraws at once. All geometry comes from the current Width and Height,
 * which is why ResizeRedraw is on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
	public class RectangleControl : Control
	{
		private Color _fillColor = SystemColors.Control;
		private Color _borderColor = SystemColors.InactiveBorder;
		private Color _textColor = SystemColors.WindowText;
		private string _text = string.Empty;
		private const int BorderWidth = 2;

		public RectangleControl()
		{
			// Transparent back colour support must be set before InitializeComponent assigns
			// Color.Transparent, because WinForms rejects a transparent BackColor on a control
			// without this style.
			base.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			InitializeComponent();
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		public Color FillColor
		{
			get { return _fillColor; }
			set
			{
				_fillColor = value;
				Refresh();
			}
		}

		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				_borderColor = value;
				Refresh();
			}
		}

		public Color TextColor
		{
			get { return _textColor; }
			set
			{
				_textColor = value;
				Refresh();
			}
		}

		public string TextString
		{
			get { return _text; }
			set
			{
				_text = value;
				Refresh();
			}
		}

		private bool _gradientFill;

		[DefaultValue(false)]
		public bool GradientFill
		{
			get { return _gradientFill; }
			set
			{
				_gradientFill = value;
				Refresh();
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			DrawRectangle(pe.Graphics);
			// The shape is painted before base.OnPaint, so Paint event handlers draw on top of it.
			base.OnPaint(pe);
		}

		private void DrawRectangle(Graphics g)
		{
			const float angle = 90f;
			var dimension = new Size {Width = 12, Height = 12};
			const int x1 = 6;
			const int y1 = 6;
			int x2 = Width;
			int y2 = Height;
			// For a 100x50 control, x3 = 100 - 18 = 82 and y3 = 50 - 18 = 32, so the corner boxes
			// start at (6,6), (82,6), (6,32) and (82,32).
			int x3 = Convert.ToInt32(x2 - (x1 + dimension.Width));
			int y3 = Convert.ToInt32(y2 - (y1 + dimension.Height));
			var topLeftCorner = new Rectangle(x1, y1, dimension.Width, dimension.Height);
			var topRightCorner = new Rectangle(x3, y1, dimension.Width, dimension.Height);
			var bottomLeftCorner = new Rectangle(x1, y3, dimension.Width, dimension.Height);
			var bottomRightCorner = new Rectangle(x3, y3, dimension.Width, dimension.Height);

			// With the same 100x50 size this is (6,12) sized 88x26; rectFill grows it by 24 above
			// and below to (6,-12) sized 88x74, and serves as the gradient bounds and the text
			// box.
			var rectHollow = new Rectangle(x1, dimension.Width, x1 + x3, y3 - y1);
			Rectangle rectFill = new Rectangle(rectHollow.Location, rectHollow.Size);
			rectFill.Inflate(0, 24);
			var gPath = new GraphicsPath();
			gPath.AddArc(topLeftCorner, 180, angle);
			gPath.AddArc(topRightCorner, 270, angle);

			gPath.AddRectangle(rectHollow);

			gPath.AddArc(bottomLeftCorner, 90, angle);
			gPath.AddArc(bottomRightCorner, 360, angle);
			Brush fillBrush = new SolidBrush(_fillColor);
			if (_gradientFill)
			{
				fillBrush.Dispose();
				// Vertical mode runs from WhiteSmoke at the top of rectFill to the fill colour at
				// its bottom.
				fillBrush = new LinearGradientBrush(rectFill, Color.WhiteSmoke, _fillColor,
					LinearGradientMode.Vertical);
			}

			gPath.CloseAllFigures();
			g.FillPath(fillBrush, gPath);

			var pen = new Pen(_borderColor, BorderWidth);
			// One pixel wider than the 2-pixel border pen, so the lines drawn with it cover the
			// top and bottom edges of rectHollow that DrawPath stroked and leave them in the fill.
			var shadingPen = new Pen(_fillColor, BorderWidth + 1);
			var hollowTopLeft = new PointF(rectHollow.Left + 1, rectHollow.Top);
			var hollowTopRight = new PointF(rectHollow.Width + (x1 - 1), rectHollow.Top);
			var hollowBottomLeft = new PointF(rectHollow.Left + 1, rectHollow.Bottom);
			var hollowBottomRight = new PointF(rectHollow.Width + (x1 - 1), rectHollow.Bottom);

			if (_gradientFill)
			{
				shadingPen.Dispose();
				shadingPen = new Pen(fillBrush, BorderWidth + 1);
			}

			g.DrawPath(pen, gPath);
			g.DrawLine(shadingPen, hollowTopLeft, hollowTopRight);
			g.DrawLine(shadingPen, hollowBottomLeft, hollowBottomRight);

			fillBrush.Dispose();
			shadingPen.Dispose();
			pen.Dispose();

			if (_text.Length > 0)
			{
				var textBrush = new SolidBrush(_textColor);
				var sf = new StringFormat();
				sf.Alignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				sf.LineAlignment = StringAlignment.Center;
				// Dynamically sets the font of the string object to match parent control.
				g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				// The text is centred both ways in rectFill and cut with an ellipsis when it does
				// not fit.
				g.DrawString(_text, Font, textBrush, rectFill, sf);
				textBrush.Dispose();
				sf.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (_components != null))
			{
				_components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			BackColor = Color.Transparent;
			ResumeLayout(false);
		}

		private IContainer _components;
	}
}
