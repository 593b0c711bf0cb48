/*
 * Stores a content alignment as a horizontal part and a vertical part. The value can be read as
 * WPF HorizontalAlignment/VerticalAlignment or as a System.Drawing ContentAlignment, and can be
 * written to and read back from a string. The WPF enums and the private enums are converted by
 * member name, while ContentAlignment values are mapped through explicit switches. ToString writes
 * the vertical name first, and Create turns such a string back into an instance by renaming a
 * leading "Center" to "Middle" before parsing it as a ContentAlignment. DrawingContentAlignment
 * and ToString both treat Stretch as Center.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.Alignment
{
	/// <summary>
	/// Holds only two enum fields, so the serialized form of an instance is just those two values.
	/// </summary>
	[Editor(typeof(SerializableContentAlignmentEditor), typeof (UITypeEditor))]
	[Serializable]
	public class SerializableContentAlignment
	{
		public static readonly SerializableContentAlignment TopLeft = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Top);
		public static readonly SerializableContentAlignment TopCenter = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Top);
		public static readonly SerializableContentAlignment TopRight = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Top);
		public static readonly SerializableContentAlignment CenterLeft = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center);
		public static readonly SerializableContentAlignment Center = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
		public static readonly SerializableContentAlignment CenterRight = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Center);
		public static readonly SerializableContentAlignment BottomLeft = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Bottom);
		public static readonly SerializableContentAlignment BottomCenter = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Bottom);
		public static readonly SerializableContentAlignment BottomRight = new SerializableContentAlignment(System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Bottom);

		/// <summary>
		/// Member names must match System.Windows.HorizontalAlignment exactly, because conversion
		/// goes through ToString and Enum.TryParse. A renamed member would fail to parse and
		/// silently fall back to the default Left.
		/// </summary>
		private enum HorizontalAlignment
		{
			Left,
			Center,
			Right,
			Stretch
		};

		/// <summary>
		/// Member names must match System.Windows.VerticalAlignment, for the same name-based
		/// conversion; a parse failure falls back to Top.
		/// </summary>
		private enum VerticalAlignment
		{
			Top,
			Center,
			Bottom,
			Stretch
		};

		private readonly HorizontalAlignment _horizontalAlignment;
		/// <summary>
		/// Besides the default constructor, this initializer also gives the ContentAlignment
		/// constructor its Center fallback when no case matches.
		/// </summary>
		private readonly VerticalAlignment _verticalAlignment = VerticalAlignment.Center;

		/// <summary>
		/// Equivalent to ContentAlignment.MiddleLeft.
		/// </summary>
		public SerializableContentAlignment()
		{
			_horizontalAlignment = HorizontalAlignment.Left;
			_verticalAlignment = VerticalAlignment.Center;
		}

		/// <summary>
		/// Maps each of the nine named ContentAlignment values onto one horizontal and one vertical
		/// part.
		/// </summary>
		public SerializableContentAlignment(ContentAlignment contentAlignment)
		{
			switch (contentAlignment)
			{
				case ContentAlignment.BottomCenter:
					_horizontalAlignment = HorizontalAlignment.Center;
					_verticalAlignment = VerticalAlignment.Bottom;
					break;
				case ContentAlignment.BottomLeft:
					_verticalAlignment = VerticalAlignment.Bottom;
					_horizontalAlignment = HorizontalAlignment.Left;
					break;
				case ContentAlignment.BottomRight:
					_verticalAlignment = VerticalAlignment.Bottom;
					_horizontalAlignment = HorizontalAlignment.Right;
					break;
				case ContentAlignment.MiddleCenter:
					_verticalAlignment = VerticalAlignment.Center;
					_horizontalAlignment = HorizontalAlignment.Center;
					break;
				case ContentAlignment.MiddleLeft:
					_verticalAlignment = VerticalAlignment.Center;
					_horizontalAlignment = HorizontalAlignment.Left;
					break;
				case ContentAlignment.MiddleRight:
					_verticalAlignment = VerticalAlignment.Center;
					_horizontalAlignment = HorizontalAlignment.Right;
					break;
				case ContentAlignment.TopCenter:
					_verticalAlignment = VerticalAlignment.Top;
					_horizontalAlignment = HorizontalAlignment.Center;
					break;
				case ContentAlignment.TopLeft:
					_verticalAlignment = VerticalAlignment.Top;
					_horizontalAlignment = HorizontalAlignment.Left;
					break;
				case ContentAlignment.TopRight:
					_verticalAlignment = VerticalAlignment.Top;
					_horizontalAlignment = HorizontalAlignment.Right;
					break;
				// Any other value leaves horizontal at its zero default, Left, and vertical at the
				// initializer's Center. For example, (ContentAlignment)0 gives MiddleLeft.
				default:
					// do nothing
					break;
			}
		}

		/// <summary>
		/// Converts by member name. If TryParse fails, it writes the enum default, so the result
		/// would be Left and Top.
		/// </summary>
		public SerializableContentAlignment(System.Windows.HorizontalAlignment horzAlignment, System.Windows.VerticalAlignment vertAlignment)
		{
			Enum.TryParse(horzAlignment.ToString(), out _horizontalAlignment);
			Enum.TryParse(vertAlignment.ToString(), out _verticalAlignment);
		}

		/// <summary>
		/// Reverses ToString. For example, "CenterRight" becomes "MiddleRight", which parses to
		/// vertical Center and horizontal Right. Only a leading "Center" with that exact
		/// capitalization is renamed, although the parse itself ignores case. A null input throws
		/// at StartsWith, and an unknown name throws from Enum.Parse.
		/// </summary>
		public static SerializableContentAlignment Create(string contentAlignmentString)
		{
			string actualString = contentAlignmentString;

			//WPF alignment names don't match the WinForms names.  We serialize the WinForm names,
			//so to read them back in we need to make the same conversions.

			if (actualString.StartsWith("Center"))
			{
				// Drops the six characters of "Center" and keeps the horizontal remainder.
				actualString = "Middle" + actualString.Substring(6, actualString.Length - 6);
			}

			ContentAlignment alignment =
							 (ContentAlignment)Enum.Parse(typeof(ContentAlignment),
							                              actualString,
							                              true);

			return new SerializableContentAlignment(alignment);
		}

		/// <summary>
		/// Name-based conversion back to the WPF enum, so Stretch comes out as Stretch.
		/// </summary>
		public System.Windows.HorizontalAlignment HorizontalAlignmentWpf
		{
			get
			{
				System.Windows.HorizontalAlignment horzAlign;
				Enum.TryParse(_horizontalAlignment.ToString(), out horzAlign);
				return horzAlign;
			}
		}

		public System.Windows.VerticalAlignment VerticalAlignmentWpf
		{
			get
			{
				System.Windows.VerticalAlignment vertAlign;
				Enum.TryParse(_verticalAlignment.ToString(), out vertAlign);
				return vertAlign;
			}
		}

		/// <summary>
		/// Picks the row from the vertical part and the column from the horizontal part. Stretch
		/// vertical falls into the Middle row, and Stretch horizontal falls to the Center column
		/// through each switch's default. For example, Stretch/Stretch gives MiddleCenter.
		/// </summary>
		public ContentAlignment DrawingContentAlignment
		{
			get
			{
				if (VerticalAlignment.Bottom == _verticalAlignment)
				{
					switch (_horizontalAlignment)
					{
						case HorizontalAlignment.Left:
							return ContentAlignment.BottomLeft;
						case HorizontalAlignment.Right:
							return ContentAlignment.BottomRight;
						default:
							return ContentAlignment.BottomCenter;
					}
				}
				
				if (VerticalAlignment.Center == _verticalAlignment
					|| VerticalAlignment.Stretch == _verticalAlignment)
				{
					switch (_horizontalAlignment)
					{
						case HorizontalAlignment.Left:
							return ContentAlignment.MiddleLeft;
						case HorizontalAlignment.Right:
							return ContentAlignment.MiddleRight;
						default:
							return ContentAlignment.MiddleCenter;
					}
				}
				
				if (VerticalAlignment.Top == _verticalAlignment)
				{
					switch (_horizontalAlignment)
					{
						case HorizontalAlignment.Left:
							return ContentAlignment.TopLeft;
						case HorizontalAlignment.Right:
							return ContentAlignment.TopRight;
						default:
							return ContentAlignment.TopCenter;
					}
				}

				return ContentAlignment.MiddleLeft;
			}
		}

		#region Overrides of object
		/// <summary>
		/// Value equality: true only when obj is a SerializableContentAlignment with the same two
		/// parts. Null and other types give false.
		/// </summary>
		public override bool Equals(object obj)
		{
			SerializableContentAlignment alignment = obj as SerializableContentAlignment;
			if (null == alignment)
			{
				return false;
			}

			return _horizontalAlignment.Equals(alignment._horizontalAlignment) &&
			       _verticalAlignment.Equals(alignment._verticalAlignment);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Vertical part first, e.g. "BottomRight"; Create turns "Center..." back into
			// "Middle...".
			// Stretch has no ContentAlignment counterpart and is written as Center.
			VerticalAlignment vert = VerticalAlignment.Stretch == _verticalAlignment ? VerticalAlignment.Center : _verticalAlignment;
			HorizontalAlignment horz = HorizontalAlignment.Stretch == _horizontalAlignment ? HorizontalAlignment.Center : _horizontalAlignment;
			return vert + horz.ToString();
		}
		#endregion
	}
}
