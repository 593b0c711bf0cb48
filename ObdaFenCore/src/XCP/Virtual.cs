/*
 * Virtual holds a list of strings and serializes it under the key "Links", which its
 * deserialization constructor reads back. It keeps the list passed in rather than a copy, and
 * Links hands out that same instance, so edits by the caller or through the property are shared. A
 * default Virtual has a null list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace ObdaFen.Core.XCP
{
    #region PUBLIC SERIALIZABLE STRUCTS

    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct Virtual : ISerializable
    {
        private List<string> mLinks;

        public List<string> Links
        {
            get { return mLinks; }
        }

        /**
         * Constructors
         */

        public Virtual(List<string> links)
        {
            this.mLinks = links;
        }

        public Virtual(SerializationInfo info, StreamingContext context)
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
