/*
 * Stores a position and a data type as one read-only value, saved and restored under fixed names
 * through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct OffsetOperationZ: ISerializable {

#region variables
	/// <summary>
	/// Only the constructors assign these; a default instance holds 0 here and DATATYPE's zero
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

	public OffsetOperationZ(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public OffsetOperationZ(SerializationInfo info, StreamingContext context) {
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
