/*
 * Keeps a position and a data type, assigned only in the constructors, and serializes them by name
 * through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct NumberRescaleY: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public NumberRescaleY(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public NumberRescaleY(SerializationInfo info, StreamingContext context) {
		mPosition = info.GetInt32("Position");
		mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Position", Position);
		// Casting to object reaches the object overload of AddValue; the reading constructor
		// requests DATATYPE by type and casts back.
		info.AddValue("Datatype", (object)Datatype);
	}

#endregion

}

}
