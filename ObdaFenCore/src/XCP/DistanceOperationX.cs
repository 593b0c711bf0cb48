/*
 * Pairs a position with a data type in a value that cannot change after construction and is saved
 * and restored by name through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct DistanceOperationX: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public DistanceOperationX(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	/// <summary>
	/// Reads the two names written by GetObjectData; if either is absent the read throws
	/// SerializationException.
	/// </summary>
	public DistanceOperationX(SerializationInfo info, StreamingContext context) {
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
