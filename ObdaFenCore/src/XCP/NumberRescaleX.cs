/*
 * Carries a position and a data type as one immutable value, saved and restored by name through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct NumberRescaleX: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public NumberRescaleX(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	/// <summary>
	/// A formatter calls this to rebuild the struct; an absent name makes GetInt32 or GetValue
	/// throw SerializationException.
	/// </summary>
	public NumberRescaleX(SerializationInfo info, StreamingContext context) {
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
