/*
 * Holds a position, a data type, a maximum number of rescale pairs, an index order and an address
 * type, fixed at construction and saved or restored by name through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct AxisRescalePointsZ: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
	int mMaxNumberOfRescalePairs;
	INDEX_ORDER mIndexOrder;
	ADDRESS_TYPE mAddressType;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

	public int MaxNumberOfRescalePairs { get { return mMaxNumberOfRescalePairs; } }

	public INDEX_ORDER IndexOrder { get { return mIndexOrder; } }

	public ADDRESS_TYPE AddressType { get { return mAddressType; } }

#endregion


#region constructor

	/// <summary>
	/// Copies the arguments without checks; any int, including a negative one, is kept for position
	/// and pair count.
	/// </summary>
	public AxisRescalePointsZ(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype) {
		mPosition = position;
		mDatatype = datatype;
		mMaxNumberOfRescalePairs = maxnumberofrescalepairs;
		mIndexOrder = indexorder;
		mAddressType = addresstype;
	}

	public AxisRescalePointsZ(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
		mMaxNumberOfRescalePairs = info.GetInt32("MaxNumberOfRescalePairs");
		mIndexOrder = (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER));
		mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
	}

#endregion


#region methods

	/// <summary>
	/// Each name here must match the one read in the serialization constructor; order is free
	/// because values are looked up by name, and the enums are cast to object to reach the object
	/// overload of AddValue.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		info.AddValue("Datatype", (object)Datatype);
		info.AddValue("MaxNumberOfRescalePairs", MaxNumberOfRescalePairs);
		info.AddValue("IndexOrder", (object)IndexOrder);
		info.AddValue("AddressType", (object)AddressType);
	}

#endregion

}

}
