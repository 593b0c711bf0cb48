/*
 * Draws a round indicator light that shows TrueColor or FalseColor according to IsTrue, or the
 * system ControlDark color while the control is disabled. Each state or color change calls
 * Refresh, and OnPaint fills an ellipse spanning the control with a slightly darkened base before
 * overlaying a radial gradient that runs from a darker shade at the rim to white near the upper
 * left.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary/>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This code is generated.")]
    public class LED : UserControl
    {
        /// <summary/>
        public LED()
        {
            InitializeComponent();
            // Transparent back colors are allowed, so the corners outside the ellipse can show the
            // parent's background.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary/>
        public bool IsTrue
        {
            get
            {
                return _isTrue;
            }
            set
            {
                // Setting the same state returns early and avoids a repaint.
                if (_isTrue == value)
                {
                    return;
                }

                _isTrue = value;
                this.Refresh();
            }
        }

        /// <summary/>
        public Color TrueColor
        {
            get
            {
                return _trueColor;
            }
            set
            {
                // The color setters repaint on every assignment, even when the color is unchanged.
                _trueColor = value;
                this.Refresh();
            }
        }

        /// <summary/>
        public Color FalseColor
        {
            get
            {
                return _falseColor;
            }
            set
            {
                _falseColor = value;
                this.Refresh();
            }
        }

        #region Overrides

        /// <summary/>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "GC.SuppressFinalize() in base class.")]
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Antialiasing is set before drawing so the ellipse edges are smooth.
            pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            DrawLed(pe.Graphics);
            base.OnPaint(pe);
        }

        private void DrawLed(Graphics g)
        {
            // The base ellipse uses the current color darkened by 0.1, and it spans the control
            // less one pixel on each axis so the outline fits inside the client area.
            Brush brush = new SolidBrush(ControlPaint.Dark(LEDColor, 0.1f));
            g.FillEllipse(brush, new Rectangle(0, 0, Width - 1, Height - 1));
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(0, 0, Width - 1, Height - 1);
            // The gradient brush follows the same ellipse as the base fill.
            PathGradientBrush pathGradientBrush = new PathGradientBrush(path);
            ColorBlend colorBlend = new ColorBlend();

            // LedColors yields four colors, matching the four positions below; a ColorBlend needs
            // equal counts. For a path gradient, position 0 is the ellipse boundary and 1 is the
            // center point, so white lands at the center.
            colorBlend.Colors = LedColors;
            colorBlend.Positions = new[] {
                0.0f,  // These position values must be
                0.4f,  // ascending
                0.7f,  // and must be between 0.0F and 1.0F
                1.0f
            };
            pathGradientBrush.CenterColor = Color.White;
            // The center point sits at 30 percent of the width and height, placing the highlight
            // toward the upper left. For a 40 by 40 control it is at (12, 12).
            pathGradientBrush.CenterPoint = new PointF((float)(Width * 0.3), (float)(Height * 0.3));
            pathGradientBrush.InterpolationColors = colorBlend;

            // The full client rectangle is filled with the gradient brush built on the ellipse.
            g.FillRectangle(pathGradientBrush, 0, 0, Width, Height);
            pathGradientBrush.Dispose();
            brush.Dispose();
        }

        private Color[] LedColors
        {
            get
            {
                // Ordered from the rim to the center: the darkened color, the color itself, a
                // lightened color and then white.
                return new[] {ControlPaint.Dark(LEDColor, 0.1f),
                              LEDColor,
                              ControlPaint.Light(LEDColor),
                              Color.White};
            }
        }
        private Color LEDColor
        {
            get
            {
                // A disabled LED always uses ControlDark, whatever its state and configured
                // colors.
                if (Enabled)
                {
                    if (!_isTrue)
                    {
                        return _falseColor;
                    }
                    else
                    {
                        return _trueColor;
                    }
                }
                else
                {
                    return SystemColors.ControlDark;
                }
            }
        }

        #endregion

        #region Generated Code

        /// <summary/>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "GC.SuppressFinalize() in base class.")]
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose, not on
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

        #region Private Fields

        private IContainer components;
        private Color _trueColor = Color.Red;
        /// <summary>
        /// The default off color is a very dark red, given as red 25 with no green or blue.
        /// </summary>
        private Color _falseColor = Color.FromArgb(25, 0, 0);
        private bool _isTrue;
        #endregion
    }
}
