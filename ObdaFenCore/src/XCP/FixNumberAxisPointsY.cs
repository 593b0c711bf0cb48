/*
 * Holds one count of axis points, set at construction and saved or restored through ISerializable
 * under one name.
 */
using System;
using System.Runtime.Serialization;


namespace ObdaFen.Core.XCP {

[Serializable]
public struct FixNumberAxisPointsY: ISerializable {

#region variables
	int mNumberOfAxisPoints;
#endregion


#region properties


	public int NumberOfAxisPoints { get { return mNumberOfAxisPoints; } }

#endregion


#region constructor

	public FixNumberAxisPointsY(int numberofaxispoints) {
		mNumberOfAxisPoints = numberofaxispoints;
	}

	/// <summary>
	/// Must use the same name as GetObjectData; a missing entry makes GetInt32 throw
	/// SerializationException.
	/// </summary>
	public FixNumberAxisPointsY(SerializationInfo info, StreamingContext context) {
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
