/*
 * Holds a position and a data type, fixed once constructed, and serialized by name through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct SourceAddressX: ISerializable {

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
	/// Stores both arguments unchecked, so any int, negative included, is kept as the position and
	/// any enum value as the data type.
	/// </summary>
	public SourceAddressX(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public SourceAddressX(SerializationInfo info, StreamingContext context) {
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
