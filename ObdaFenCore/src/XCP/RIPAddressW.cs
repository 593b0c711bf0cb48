/*
 * Keeps a position and a data type, set once by a constructor and written and read by name for
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct RIPAddressW: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public RIPAddressW(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	/// <summary>
	/// Rebuilds the struct from the entries GetObjectData wrote; renaming a key on either side
	/// breaks loading of stored data.
	/// </summary>
	public RIPAddressW(SerializationInfo info, StreamingContext context) {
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
