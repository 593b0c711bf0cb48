/*
 * Keeps a single axis point count as an immutable value and writes and reads it by name for
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct FixNumberAxisPointsZ: ISerializable {

#region variables
	/// <summary>
	/// A default instance holds 0 here, the same as constructing with zero.
	/// </summary>
	int mNumberOfAxisPoints;
#endregion


#region properties


	public int NumberOfAxisPoints { get { return mNumberOfAxisPoints; } }

#endregion


#region constructor

	public FixNumberAxisPointsZ(int numberofaxispoints) {
		mNumberOfAxisPoints = numberofaxispoints;
	}

	public FixNumberAxisPointsZ(SerializationInfo info, StreamingContext context) {
		mNumberOfAxisPoints = info.GetInt32("NumberOfAxisPoints");
	}

#endregion


#region methods

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("NumberOfAxisPoints", NumberOfAxisPoints);
	}

#endregion

}

}
