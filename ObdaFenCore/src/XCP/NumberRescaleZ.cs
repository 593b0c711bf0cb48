/*
 * Bundles a position with a data type in a read-only struct that ISerializable saves and loads
 * under two names.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct NumberRescaleZ: ISerializable {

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
	/// Arguments are stored without checks, so any position, negative included, is kept as given.
	/// </summary>
	public NumberRescaleZ(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	public NumberRescaleZ(SerializationInfo info, StreamingContext context) {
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
