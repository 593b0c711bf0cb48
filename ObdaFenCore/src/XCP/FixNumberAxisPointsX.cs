/*
 * Wraps a single number of axis points in a read-only value that is serialized under the name
 * NumberOfAxisPoints.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct FixNumberAxisPointsX: ISerializable {

#region variables
	int mNumberOfAxisPoints;
#endregion


#region properties


	public int NumberOfAxisPoints { get { return mNumberOfAxisPoints; } }

#endregion


#region constructor

	/// <summary>
	/// No check on the argument: zero or a negative count is stored as given.
	/// </summary>
	public FixNumberAxisPointsX(int numberofaxispoints) {
		mNumberOfAxisPoints = numberofaxispoints;
	}

	public FixNumberAxisPointsX(SerializationInfo info, StreamingContext context) {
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
