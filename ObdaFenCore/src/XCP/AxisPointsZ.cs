/*
 * Bundles a position, a data type, an index order and an address type into an immutable value that
 * formatters save and restore through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct AxisPointsZ: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
	INDEX_ORDER mIndexOrder;
	ADDRESS_TYPE mAddressType;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

	public INDEX_ORDER IndexOrder { get { return mIndexOrder; } }

	public ADDRESS_TYPE AddressType { get { return mAddressType; } }

#endregion


#region constructor

	public AxisPointsZ(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype) {
		mPosition = position;
		mDatatype = datatype;
		mIndexOrder = indexorder;
		mAddressType = addresstype;
	}

	/// <summary>
	/// Formatters call this when reading; a name that was never written makes GetInt32 or GetValue
	/// throw a SerializationException.
	/// </summary>
	public AxisPointsZ(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
		mIndexOrder = (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER));
		mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		// Casting the enum to object picks the object overload of AddValue; the reading
		// constructor then requests DATATYPE by type and casts the result back.
		info.AddValue("Datatype", (object)Datatype);
		info.AddValue("IndexOrder", (object)IndexOrder);
		info.AddValue("AddressType", (object)AddressType);
	}

#endregion

}

}
