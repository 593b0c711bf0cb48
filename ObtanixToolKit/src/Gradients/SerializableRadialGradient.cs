/*
 * Describes a radial gradient by the base stops plus two radii, a gradient origin and a center,
 * all in WPF relative units. WpfBrush passes all four values and every stop to a WPF
 * RadialGradientBrush. GetDrawingBrush instead fills the ellipse inscribed in the given rectangle,
 * with PrimaryColor at a center point taken from the origin and SecondaryColor on the edge. That
 * leaves the radii, the center and any stops past the second out of GDI+ drawing. Clone copies
 * every field through the copy constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;
using Point = System.Windows.Point;

namespace Obtanix.ToolKit.Gradients
{
	[Serializable]
	[Editor(typeof(SerializableGradientEditor), typeof(UITypeEditor))]
	public class SerializableRadialGradient : SerializableGradient
	{
		private double _radiusX;
		private double _radiusY;
		private Point _gradientOrgin;
		private Point _center;
		public SerializableRadialGradient(RadialGradientBrush radialGradientBrush)
			: base(radialGradientBrush.GradientStops)
		{
			_radiusX = radialGradientBrush.RadiusX;
			_radiusY = radialGradientBrush.RadiusY;
			_gradientOrgin = radialGradientBrush.GradientOrigin;
			_center = radialGradientBrush.Center;
		}

		/// <summary>
		/// One radius is used for both axes, and the same point serves as both origin and center,
		/// which gives a circular gradient centered on the origin.
		/// </summary>
		public SerializableRadialGradient(Point gradientOrgin, double radius, SerializableColor startColor, SerializableColor endColor)
			: base(startColor, endColor)
		{
			_radiusX = radius;
			_radiusY = radius;
			_gradientOrgin = gradientOrgin;
			_center = gradientOrgin;
		}

		public SerializableRadialGradient(SerializableRadialGradient serializableRadialGradient) : base(serializableRadialGradient)
		{
			_radiusX = serializableRadialGradient._radiusX;
			_radiusY = serializableRadialGradient._radiusY;
			_gradientOrgin = serializableRadialGradient._gradientOrgin;
			_center = serializableRadialGradient._center;
		}

		public override System.Drawing.Brush GetDrawingBrush(System.Drawing.Rectangle rectangle)
		{
			GraphicsPath path = new GraphicsPath();
			// The ellipse comes from the rectangle alone, so _radiusX, _radiusY and _center have
			// no effect on this brush.
			path.AddEllipse(rectangle);
			PathGradientBrush brush = new PathGradientBrush(path);
			brush.CenterColor = PrimaryColor.DrawingColor;
			// A single surround color applies to every point of the ellipse boundary.
			System.Drawing.Color[] colors = { SecondaryColor.DrawingColor };
			brush.SurroundColors = colors;
			// The origin is relative. For example, (0.5,0.5) in an 80x40 rectangle at (0,0) gives (40,20).
			brush.CenterPoint = new PointF(rectangle.X + (float)_gradientOrgin.X * rectangle.Width, rectangle.Y + (float)_gradientOrgin.Y * rectangle.Height);
			return brush;
		}

		public override System.Windows.Media.Brush WpfBrush { get { return new System.Windows.Media.RadialGradientBrush(WpfGradientStops) { GradientOrigin = _gradientOrgin, RadiusX = _radiusX, RadiusY = _radiusY, Center = _center }; } }

		public override SerializableGradient Clone()
		{
			return new SerializableRadialGradient(this);
		}

		public override string ToString()
		{
			return "Radial Gradient";
		}

		public override bool Equals(object obj)
		{
			var sGrad = obj as SerializableRadialGradient;

			if (sGrad == null) return false;

			// All four geometry values are compared with exact equality, on top of the base
			// comparison of the stops.
			return base.Equals(sGrad) && _radiusX == sGrad._radiusX && _radiusY == sGrad._radiusY && _gradientOrgin == sGrad._gradientOrgin && _center == sGrad._center;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
