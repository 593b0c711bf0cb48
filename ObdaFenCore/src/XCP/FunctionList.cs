/*
 * FunctionList wraps a list of strings as a serializable value, written under the key "Links" and
 * read back from the same key. The constructor keeps the caller's list itself rather than a copy,
 * and Links returns that same list, so edits through either reference are shared. A default
 * instance holds null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace ObdaFen.Core.XCP
{
    #region PUBLIC SERIALIZABLE STRUCTS

    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct FunctionList : ISerializable
    {
        private List<string> mLinks;

        public List<string> Links
        {
            get { return mLinks; }
        }

        /**
         * Constructors
         */

        public FunctionList(List<string> links)
        {
            this.mLinks = links;
        }

        public FunctionList(SerializationInfo info, StreamingContext context)
        {
            this.mLinks = (List<string>)info.GetValue("Links", typeof(List<string>));
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Links", Links);
        }
    }

    #endregion
}
