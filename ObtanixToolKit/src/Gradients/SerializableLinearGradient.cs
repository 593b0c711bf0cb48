/*
 * Describes a linear gradient by the base stops plus a start point and an end point in relative
 * units, where (0,0) and (1,1) are opposite corners of the painted area. WpfBrush hands all stops
 * and both points to a WPF LinearGradientBrush. GetDrawingBrush scales the points into the given
 * rectangle and builds a GDI+ brush from PrimaryColor and SecondaryColor only, so GDI+ drawing
 * ignores any stops past the second. Clone goes through the copy constructor, which copies both
 * points and lets the base copy the stops.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;
using Point = System.Windows.Point;

namespace Obtanix.ToolKit.Gradients
{
	[Serializable]
	[Editor(typeof(SerializableGradientEditor), typeof(UITypeEditor))]
	public class SerializableLinearGradient : SerializableGradient
	{
		private Point _startPoint;
		private Point _endPoint;
		/// <summary>
		/// Only the stops, StartPoint and EndPoint are taken from the WPF brush; its other settings
		/// such as SpreadMethod or MappingMode are not stored.
		/// </summary>
		public SerializableLinearGradient(System.Windows.Media.LinearGradientBrush linearGradientBrush)
			: base(linearGradientBrush.GradientStops)
		{
			_startPoint = linearGradientBrush.StartPoint;
			_endPoint = linearGradientBrush.EndPoint;
		}

		public SerializableLinearGradient(Point startPoint, Point endPoint, SerializableColor startColor, SerializableColor endColor)
			: base(startColor, endColor)
		{
			_startPoint = startPoint;
			_endPoint = endPoint;
		}
		public SerializableLinearGradient(SerializableLinearGradient serializableLinearGradient) : base(serializableLinearGradient)
		{
			_startPoint = serializableLinearGradient._startPoint;
			_endPoint = serializableLinearGradient._endPoint;
		}

		public override System.Drawing.Brush GetDrawingBrush(Rectangle rectangle)
		{
			// Points are scaled by the rectangle size and offset by its location. With start (0.5,0)
			// and a 200x100 rectangle at the origin, pStart is (100,0).
			PointF pStart = new PointF(rectangle.X + (float)_startPoint.X * rectangle.Width, rectangle.Y + (float)_startPoint.Y * rectangle.Height);
			PointF pEnd = new PointF(rectangle.X + (float)_endPoint.X * rectangle.Width, rectangle.Y + (float)_endPoint.Y * rectangle.Height);
			// When the start point lies at or beyond (1,1) and the end point is no smaller on
			// either axis, for example start (1,1) and end (2,1), both scaled points sit at or
			// outside the far corner. In that case the brush is a single PrimaryColor fill over
			// the rectangle.
			if (_startPoint.X >= 1 && _startPoint.Y >= 1 && _endPoint.X >= _startPoint.X && _endPoint.Y >= _startPoint.Y)
				return new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, PrimaryColor.DrawingColor, PrimaryColor.DrawingColor, 0f);
			return new System.Drawing.Drawing2D.LinearGradientBrush(pStart, pEnd, PrimaryColor.DrawingColor, SecondaryColor.DrawingColor);
		}

		/// <summary>
		/// A new WPF brush is built on each read from the current stops and points.
		/// </summary>
		public override System.Windows.Media.Brush WpfBrush { get { return new System.Windows.Media.LinearGradientBrush(WpfGradientStops, _startPoint, _endPoint); } }

		public override SerializableGradient Clone()
		{
			return new SerializableLinearGradient(this);
		}

		public override string ToString()
		{
            return "Linear Gradient";
		}

		public override bool Equals(object obj)
		{
			var sGrad = obj as SerializableLinearGradient;

			if(sGrad == null) return false;

			// Points are compared exactly, and the base check compares the stops.
			return base.Equals(sGrad) && _startPoint == sGrad._startPoint && _endPoint == sGrad._endPoint;
		}

		public override int GetHashCode()
		{
		    return base.GetHashCode();
		}
	}
}
