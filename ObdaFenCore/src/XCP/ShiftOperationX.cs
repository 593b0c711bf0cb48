/*
 * Stores a position and a data type as one unchanging value, written and read by name through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct ShiftOperationX: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public ShiftOperationX(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public ShiftOperationX(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		// The cast to object selects the object overload of AddValue; the reading constructor asks
		// for DATATYPE by type and casts the result back.
		info.AddValue("Datatype", (object)Datatype);
	}

#endregion

}

}
