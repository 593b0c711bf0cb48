/*
 * Stores a position and a data type in a struct with getters only, serialized by name through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct NumberAxisPointsY: ISerializable {

#region variables
	/// <summary>
	/// Any int is accepted, negative included; a default instance has 0 here and DATATYPE's zero
	/// value in the next field.
	/// </summary>
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public NumberAxisPointsY(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public NumberAxisPointsY(SerializationInfo info, StreamingContext context) {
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
