/*
 * Serializable pair of a constant name and its text value. Both are set only in the constructors,
 * and the keys "Name" and "Value" are shared by the serialization constructor and GetObjectData.
 */
using System;
using System.Text;
namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public struct SystemConstant : System.Runtime.Serialization.ISerializable
    {
        #region Members
        string mName;
        string mValue;
        public string Name { get { return mName; } }
        public string Value { get { return mValue; } }
        #endregion

        #region Constructors
        public SystemConstant(string name, string value) { mName = name; mValue = value; }

        /// <summary>
        /// Reads back the two keys written by GetObjectData; a missing key throws.
        /// </summary>
        public SystemConstant(System.Runtime.Serialization.SerializationInfo info
            , System.Runtime.Serialization.StreamingContext context)
        {
            mName = info.GetString("Name");
            mValue = info.GetString("Value");
        }


        #endregion
        
        #region ISerializable Members
        #region ISerializable Members

        /// <summary>
        /// Writes the same key names that the serialization constructor reads.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("Value", Value);
        }

        #endregion

        #endregion
    }
}
