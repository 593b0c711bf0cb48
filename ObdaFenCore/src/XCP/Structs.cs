/*
 * Three value types each record a position and a datatype, and two of them also an index setting
 * and an address type, so these settings can pass through .NET runtime serialization via
 * ISerializable. Each struct is filled once by its public constructor and exposes its fields only
 * through read-only properties. GetObjectData writes the fields under string keys, and the
 * serialization constructor reads them back under the same keys. Those key names must match on
 * both sides, or stored data no longer round-trips.
 */
#region Using Directives

using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using ObdaFen.Protocols;
using ObdaFen.Protocols.XCP;

#endregion Using Directives

namespace ObdaFen.Core.XCP
{
	/// <summary>
	/// Holds the position, datatype, index mode and address type together; default(FunctionValues)
	/// leaves every field at its zero value.
	/// </summary>
	[Serializable]
	public struct FunctionValues : ISerializable
	{
		private int mPosition;
		private DATATYPE mDatatype;
		private INDEX_MODE mIndexMode;
		private ADDRESS_TYPE mAddressType;

		#region Properties

		public int Position
		{
			get { return mPosition; }
		}

		public DATATYPE Datatype
		{
			get { return mDatatype; }
		}

		public INDEX_MODE IndexMode
		{
			get { return mIndexMode; }
		}

		public ADDRESS_TYPE AddressType
		{
			get { return mAddressType; }
		}

		#endregion Properties

		#region Constructors

		public FunctionValues(int position, DATATYPE datatype, INDEX_MODE indexmode, ADDRESS_TYPE addresstype)
		{
			mPosition = position;
			mDatatype = datatype;
			mIndexMode = indexmode;
			mAddressType = addresstype;
		}

		#endregion Constructors

		#region Serialization

		/// <summary>
		/// Called by the formatter when rebuilding the struct; each key must exist in info, since
		/// GetInt32 and GetValue throw SerializationException for a missing name.
		/// </summary>
		public FunctionValues(SerializationInfo info, StreamingContext context)
		{
			mPosition = info.GetInt32("Position");
			mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
			mIndexMode = (INDEX_MODE)info.GetValue("IndexMode", typeof(INDEX_MODE));
			mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
		}

		/// <summary>
		/// Writes through the properties, which return the private fields unchanged, so the stored
		/// values equal the constructor arguments.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Position", Position);
			info.AddValue("Datatype", Datatype);
			info.AddValue("IndexMode", IndexMode);
			info.AddValue("AddressType", AddressType);
		}

		#endregion Serialization
	}

	/// <summary>
	/// Like FunctionValues but with only a position and a datatype, and no index or address
	/// setting.
	/// </summary>
	[Serializable]
	public struct Identification : ISerializable
	{
		private int mPosition;
		private DATATYPE mDatatype;

		#region Properties

		public int Position
		{
			get { return mPosition; }
		}

		public DATATYPE Datatype
		{
			get { return mDatatype; }
		}

		#endregion Properties

		#region Constructors

		public Identification(int position, DATATYPE datatype)
		{
			mPosition = position;
			mDatatype = datatype;
		}
	
		#endregion Constructors

		#region Serialization

		/// <summary>
		/// Reads only the two keys that GetObjectData below writes.
		/// </summary>
		public Identification(SerializationInfo info, StreamingContext context)
		{
			mPosition = info.GetInt32("Position");
			mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Position", Position);
			info.AddValue("Datatype", Datatype);
		}

		#endregion Serialization
	}

	/// <summary>
	/// Same shape as FunctionValues except it stores an INDEX_ORDER, serialized under the key
	/// "IndexOrder" instead of "IndexMode".
	/// </summary>
	[Serializable]
	public struct AxisPointsX : ISerializable
	{
		private int mPosition;
		private DATATYPE mDatatype;
		private INDEX_ORDER mIndexOrder;
		private ADDRESS_TYPE mAddressType;

		#region Properties

		public int Position
		{
			get { return mPosition; }
		}

		public DATATYPE Datatype
		{
			get { return mDatatype; }
		}

		public INDEX_ORDER IndexOrder
		{
			get { return mIndexOrder; }
		}

		public ADDRESS_TYPE AddressType
		{
			get { return mAddressType; }
		}

		#endregion Properties

		#region Constructors

		public AxisPointsX(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype)
		{
			mPosition = position;
			mDatatype = datatype;
			mIndexOrder = indexorder;
			mAddressType = addresstype;
		}

		#endregion Constructors

		#region Serialization

		/// <summary>
		/// The key "IndexOrder" read here must match the one GetObjectData writes.
		/// </summary>
		public AxisPointsX(SerializationInfo info, StreamingContext context)
		{
			mPosition = info.GetInt32("Position");
			mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
			mIndexOrder = (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER));
			mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Position", Position);
			info.AddValue("Datatype", Datatype);
			info.AddValue("IndexOrder", IndexOrder);
			info.AddValue("AddressType", AddressType);
		}

		#endregion Serialization
	}
}
