/*
 * Pairs a position and a data type in a value fixed at construction, written and read by name
 * through ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct OffsetOperationX: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public OffsetOperationX(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	/// <summary>
	/// The names read here must equal those GetObjectData writes; a name missing from the data
	/// makes the read throw SerializationException.
	/// </summary>
	public OffsetOperationX(SerializationInfo info, StreamingContext context) {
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
