/*
 * Carries four fixed values, a position, a data type, an index order and an address type, and
 * saves and restores them by name through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct AxisPointsY: ISerializable {

#region variables
	/// <summary>
	/// Assigned only in the constructors and exposed through getters alone, so an instance never
	/// changes once built; default(AxisPointsY) holds 0 here and each enum at its zero value.
	/// </summary>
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

	public AxisPointsY(int position, DATATYPE datatype, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype) {
		mPosition = position;
		mDatatype = datatype;
		mIndexOrder = indexorder;
		mAddressType = addresstype;
	}

	/// <summary>
	/// Reads each value back by the name GetObjectData wrote; renaming either side breaks reading
	/// of stored data.
	/// </summary>
	public AxisPointsY(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
		mIndexOrder = (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER));
		mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		info.AddValue("Datatype", (object)Datatype);
		info.AddValue("IndexOrder", (object)IndexOrder);
		info.AddValue("AddressType", (object)AddressType);
	}

#endregion

}

}
