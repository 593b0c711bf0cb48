/*
 * Keeps a position and a data type, assigned only in the constructors, and saves and restores them
 * by name via ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct ShiftOperationY: ISerializable {

#region variables
	/// <summary>
	/// A default instance has 0 here and DATATYPE's zero value in the next field; no other code
	/// path changes either.
	/// </summary>
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public ShiftOperationY(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public ShiftOperationY(SerializationInfo info, StreamingContext context) {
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
