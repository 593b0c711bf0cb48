using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

/// <summary>Z axis variant of DistanceOperationX.</summary>
[Serializable]
public struct DistanceOperationZ: ISerializable {

#region variables
	int mPosition;
	DATATYPE mDatatype;
#endregion


#region properties


	public int Position { get { return mPosition; } }

	public DATATYPE Datatype { get { return mDatatype; } }

#endregion


#region constructor

	public DistanceOperationZ(int position, DATATYPE datatype) {
		mPosition = position;
		mDatatype = datatype;
	}

	/// <summary>
	/// Deserialization fails if either key is missing or renamed.
	/// </summary>
	public DistanceOperationZ(SerializationInfo info, StreamingContext context) {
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
