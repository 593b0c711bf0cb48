/*
 * Holds the number and the ECU, read and write access types of one page as a value fixed at
 * construction, and carries it through .NET runtime serialization. GetObjectData writes the four
 * values under string keys, and the serialization constructor reads them back under the same keys,
 * so the two must be changed together.
 */
using System;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// As a struct, each copy is independent, and since no member sets the fields after
    /// construction, a Page cannot be changed in place.
    /// </summary>
    [Serializable]
    public struct Page : ISerializable
    {
        #region Private 
        private int mPageNumber;
        private ECU_ACCESS_TYPE mECUAccess;
        private XCP_READ_ACCESS_TYPE mReadAccess;
        private XCP_WRITE_ACCESS_TYPE mWriteAccess;
        #endregion

        #region Public
        public int PageNumber
        {
            get { return mPageNumber; }
        }

        public ECU_ACCESS_TYPE ECUAccess
        {
            get { return mECUAccess; }
        }

        public XCP_READ_ACCESS_TYPE ReadAccess
        {
            get { return mReadAccess; }
        }

        public XCP_WRITE_ACCESS_TYPE WriteAccess
        {
            get { return mWriteAccess; }
        }
        #endregion

        #region Construction
        public Page(int pageNumber, 
                    ECU_ACCESS_TYPE ecuAccess, 
                    XCP_READ_ACCESS_TYPE readAccess, 
                    XCP_WRITE_ACCESS_TYPE writeAccess)
        {
            mPageNumber = pageNumber;
            mECUAccess = ecuAccess;
            mReadAccess = readAccess;
            mWriteAccess = writeAccess;
        }

        /// <summary>
        /// The formatter calls this during deserialization. Each key must match one written in
        /// GetObjectData, or the Get call throws; the enum values are read with GetValue and cast
        /// back to their types.
        /// </summary>
        public Page(SerializationInfo info, StreamingContext context)
        {
            mPageNumber = info.GetInt32("PageNumber");
            mECUAccess = (ECU_ACCESS_TYPE)info.GetValue("ECUAccess", typeof(ECU_ACCESS_TYPE));
            mReadAccess = (XCP_READ_ACCESS_TYPE)info.GetValue("ReadAccess", typeof(XCP_READ_ACCESS_TYPE));
            mWriteAccess = (XCP_WRITE_ACCESS_TYPE)info.GetValue("WriteAccess", typeof(XCP_WRITE_ACCESS_TYPE));            
        }
        #endregion

        #region ISerializable Members
        public void GetObjectData(SerializationInfo info, 
                                  StreamingContext context)
        {
            info.AddValue("PageNumber", PageNumber);
            info.AddValue("ECUAccess", ECUAccess);
            info.AddValue("ReadAccess", ReadAccess);
            info.AddValue("WriteAccess", WriteAccess);
        }
        #endregion
    }
}
