/*
 * Groups five values, position, data type, maximum number of rescale pairs, index order and
 * address type, into a struct that only its constructors fill and that ISerializable saves and
 * loads by name.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct AxisRescalePointsY: ISerializable {

#region variables
	/// <summary>
	/// No setters exist, so these fields change only in the constructors; a default instance has
	/// every int at 0 and every enum at its zero value.
	/// </summary>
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

	public AxisRescalePointsY(int position, DATATYPE datatype, int maxnumberofrescalepairs, INDEX_ORDER indexorder, ADDRESS_TYPE addresstype) {
		mPosition = position;
		mDatatype = datatype;
		mMaxNumberOfRescalePairs = maxnumberofrescalepairs;
		mIndexOrder = indexorder;
		mAddressType = addresstype;
	}

	/// <summary>
	/// A missing entry makes the read throw SerializationException, so data written without
	/// MaxNumberOfRescalePairs cannot be read by this constructor.
	/// </summary>
	public AxisRescalePointsY(SerializationInfo info, StreamingContext context) {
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
		info.AddValue("MaxNumberOfRescalePairs", MaxNumberOfRescalePairs);
		info.AddValue("IndexOrder", (object)IndexOrder);
		info.AddValue("AddressType", (object)AddressType);
	}

#endregion

}

}
