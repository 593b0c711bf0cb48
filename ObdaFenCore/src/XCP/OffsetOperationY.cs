/*
 * Holds a position and a data type that never change after construction and are serialized by name
 * via ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct OffsetOperationY: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public OffsetOperationY(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public OffsetOperationY(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		// The enum goes in through the object overload of AddValue and comes back through the
		// typed GetValue call plus a cast.
		info.AddValue("Datatype", (object)Datatype);
	}

#endregion

}

}
