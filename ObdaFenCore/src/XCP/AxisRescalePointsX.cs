/*
 * Keeps a position, a data type, a maximum count of rescale pairs, an index order and an address
 * type as one read-only value, serialized by name through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct AxisRescalePointsX: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
	/// <summary>
	/// Stored as given with no range check, so zero or a negative count passes through construction
	/// and serialization unchanged.
	/// </summary>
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

	public AxisRescalePointsX(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype) {
		mPosition = position;
		mDatatype = datatype;
		mMaxNumberOfRescalePairs = maxnumberofrescalepairs;
		mIndexOrder = indexorder;
		mAddressType = addresstype;
	}

	/// <summary>
	/// Values are fetched by name, so the order of reads here need not match the order of AddValue
	/// calls; only the names must agree.
	/// </summary>
	public AxisRescalePointsX(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
		mMaxNumberOfRescalePairs = info.GetInt32("MaxNumberOfRescalePairs");
		mIndexOrder = (INDEX_ORDER)info.GetValue("IndexOrder", typeof(INDEX_ORDER));
		mAddressType = (ADDRESS_TYPE)info.GetValue("AddressType", typeof(ADDRESS_TYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		info.AddValue("Datatype", (object)Datatype);
		// Written as a plain int so the constructor's GetInt32 reads it back without a cast.
		info.AddValue("MaxNumberOfRescalePairs", MaxNumberOfRescalePairs);
		info.AddValue("IndexOrder", (object)IndexOrder);
		info.AddValue("AddressType", (object)AddressType);
	}

#endregion

}

}
