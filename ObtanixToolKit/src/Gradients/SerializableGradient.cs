/*
 * Keeps a gradient as an ordered list of offset and color pairs that can be serialized, and leaves
 * it to subclasses to turn that list into a WPF or a GDI+ brush. Constructors fill the list in one
 * of three ways: from a WPF GradientStopCollection, from two colors placed at offsets 0 and 1, or
 * by copying another gradient's stops. WpfGradientStops builds a new WPF collection from the list
 * on every read. PrimaryColor and SecondaryColor read the first two stops, and ChangeColors
 * replaces them in place. Equality compares stops pairwise in list order.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;


namespace Obtanix.ToolKit.Gradients
{
	[Serializable]
	[Editor(typeof(SerializableGradientEditor), typeof(UITypeEditor))]
	public abstract class SerializableGradient
	{
		#region Abstract methods

		public abstract System.Drawing.Brush GetDrawingBrush(System.Drawing.Rectangle rectangle);

		public abstract Brush WpfBrush { get; }
		
		public abstract SerializableGradient Clone();

		#endregion

		protected SerializableGradient() {}

		/// <summary>
		/// Keeps the source's offsets and order, and wraps each color in a new SerializableColor
		/// built from the source color.
		/// </summary>
		protected SerializableGradient(SerializableGradient gradient)
		{
			foreach (var gradientStop in gradient._gradientStops)
			{
				_gradientStops.Add(new System.Collections.Generic.KeyValuePair<double, SerializableColor>(gradientStop.Key, new SerializableColor(gradientStop.Value)));				
			}
		}

		protected SerializableGradient(GradientStopCollection gradientStops)
		{
			// Stops are added in the collection's enumeration order, not sorted by offset, and
			// later code relies on index 0 and 1 for the primary and secondary colors.
			foreach (GradientStop gradientStop in gradientStops)
			{
				SerializableColor sc = new SerializableColor(gradientStop.Color);
				System.Collections.Generic.KeyValuePair<double, SerializableColor> gs = new System.Collections.Generic.KeyValuePair<double, SerializableColor>(gradientStop.Offset, sc);

				_gradientStops.Add(gs);
			}
		}

		/// <summary>
		/// The two colors span the whole gradient, with the start color at offset 0 and the end
		/// color at offset 1.
		/// </summary>
		protected SerializableGradient(SerializableColor startColor, SerializableColor endColor)
		{
			_gradientStops.Add(new System.Collections.Generic.KeyValuePair<double, SerializableColor>(0, startColor));
			_gradientStops.Add(new System.Collections.Generic.KeyValuePair<double, SerializableColor>(1, endColor));
		}

		protected GradientStopCollection WpfGradientStops
		{
			get
			{
				// A fresh collection is returned each time, so changes a caller makes to it do not
				// reach the stored stops.
				GradientStopCollection ret = new GradientStopCollection();
				foreach (var sc in _gradientStops)
				{
					ret.Add(new GradientStop(sc.Value.WpfColor, sc.Key));
				}
				return ret;
			}
		}

		public virtual SerializableColor PrimaryColor
		{
			// An empty stop list yields Transparent instead of an index error.
			get { return _gradientStops.Count == 0 ? SerializableColor.Transparent : _gradientStops[0].Value; }
		}

		public virtual SerializableColor SecondaryColor
		{
			// With a single stop, only PrimaryColor has a real value and this returns Transparent.
			get { return _gradientStops.Count < 2 ? SerializableColor.Transparent : _gradientStops[1].Value; }
		}

		public virtual void ChangeColors(SerializableColor primaryColor, SerializableColor secondaryColor)
		{
			// Only two-stop gradients are changed; one stop, or three or more, leaves the colors
			// as they are.
			if (_gradientStops.Count != 2) return;

			// KeyValuePair is immutable, so each stop is replaced by a new pair that keeps its
			// original offset.
			_gradientStops[0] = new System.Collections.Generic.KeyValuePair<double, SerializableColor>(_gradientStops[0].Key, primaryColor);
			_gradientStops[1] = new System.Collections.Generic.KeyValuePair<double, SerializableColor>(_gradientStops[1].Key, secondaryColor);
			
		}

		public override bool Equals(object obj)
		{
			var sGrad = obj as SerializableGradient;

			if (sGrad == null) return false;

			if(_gradientStops.Count != sGrad._gradientStops.Count) return false;

			for (int i = 0; i < _gradientStops.Count; i++)
			{
				// Offsets are compared with exact double equality and stops are matched by
				// position, so the same stops in a different order are unequal.
				if (_gradientStops[i].Key != sGrad._gradientStops[i].Key || !_gradientStops[i].Value.Equals(sGrad._gradientStops[i].Value)) return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Offset and color pairs in insertion order; the list is never sorted and duplicate
		/// offsets are allowed.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, SerializableColor>> _gradientStops = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, SerializableColor>>();

		
	}
}
