/*
 * Stores one named constant as a read-only pair of strings that can be saved and restored through
 * .NET ISerializable.
 */
using System;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
	[Serializable()]
	public struct SystemConstant : ISerializable
	{
		#region Member Fields
		
		private string mName;
		private string mValue;
		
		#endregion
		#region Properties
		
		public string Name
		{
			get { return mName; }
		}
		
		public string Value
		{
			get { return mValue; }
		}
		
		#endregion
		#region Constructor and Serialization related methods
		
		public SystemConstant(string name, string value)
		{
			mName = name;
			mValue = value;
		}
		
		/// <summary>
		/// For deserialize
		/// </summary>
		public SystemConstant(SerializationInfo info, StreamingContext context)
		{
			// These keys must match the ones written in GetObjectData, because a missing key makes
			// GetString throw a SerializationException.
			mName = info.GetString("Name");
			mValue = info.GetString("Value");
		}
		
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			info.AddValue("Value", Value);
		}
		
		#endregion
	}
}
