/*
 * Holds a position and a data type, fixed at construction and serialized under two names through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct RIPAddressY: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	/// <summary>
	/// Copies both arguments without validation; any int, zero or negative, is stored as the
	/// position, and any enum value as the data type.
	/// </summary>
	public RIPAddressY(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public RIPAddressY(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		info.AddValue("Datatype", (object)Datatype);
	}

#endregion

}

}
