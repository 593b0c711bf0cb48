/*
 * Models one bit of a bit-vector attribute as its own column. It keeps the bit index, saves it
 * alongside the base column data, and names itself "attribute:bit name", or "attribute:index" when
 * the attribute's data type is not a BitVectorDescriptor. Its ViewColumn is a BooleanViewColumn
 * that reads just that bit.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
	[Serializable]
	public class EventStatusBitVectorColumn : EventStatusColumn
	{
		private readonly int _bitPosition = -1;

		public EventStatusBitVectorColumn( EventStatusDescriptor.AttributeDescriptor attribute, int bitPosition ) :
			base( attribute )
		{
			_bitPosition = bitPosition;
			// Name reads _bitPosition, so the position must be assigned before the header is built
			// from it.
			HeaderText = new Localize.LocalizedString(Name);
		}

		#region Serialization

		protected EventStatusBitVectorColumn( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
			_bitPosition = info.GetInt32( "_bitPosition" );
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue( "_bitPosition", _bitPosition );
		}

		#endregion

		public override string Name
		{
			get
			{
				BitVectorDescriptor dt = Descriptor.DataTypeDescriptor as BitVectorDescriptor;
				// For example, attribute "Flags" with bit 2 named "Ready" gives "Flags:Ready".
				// Without a bit-vector type it gives "Flags:2".
				return ( dt != null ) ? base.Name + ":" + dt.BitNames[_bitPosition].DisplayName : base.Name + ":" + _bitPosition;
			}
		}

		public override ViewColumn ViewColumn
		{
			get
			{
				ViewColumn viewColumn = new BooleanViewColumn( Name, Descriptor, new BitValueExtractor( _bitPosition ) );
				viewColumn.HeaderText = HeaderText;
				viewColumn.Width = Width;
				viewColumn.Visible = Visible;
				viewColumn.Tag = this;

				AddBindings( viewColumn );

				return viewColumn;
			}
		}

		public override EventStatusColumn DeepClone()
		{
			// The clone carries over the width, visibility and header. The attribute descriptor
			// itself is shared, not copied.
			return new EventStatusBitVectorColumn(Descriptor, _bitPosition) { Width = Width, Visible = Visible, HeaderText = HeaderText };
		}
	}
}
