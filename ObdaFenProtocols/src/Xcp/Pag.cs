using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Paging settings. MaxSegments is fixed at construction, but the freeze flag can be changed
    /// afterwards through its setter.
    /// </summary>
    [Serializable]
    public struct Pag : ISerializable
    {
        #region Parameters

        private byte mMaxSegments;
        private bool mFreezeSupported;

        #endregion

        #region Access

        public byte MaxSegments { get { return mMaxSegments; } }
        public bool IsFreezeSupported { get { return mFreezeSupported; } set { mFreezeSupported = value; } }

        #endregion

        #region Constructors

        /// <summary>
        /// The primary constructor for Pag.
        /// </summary>
        /// <param name="maxsegments">The maximum number of segments.</param>
        public Pag(byte maxsegments)
        {
            mMaxSegments = maxsegments;
            // Struct constructors must assign every field before returning. This default is then
            // overwritten by the two-argument overload.
            mFreezeSupported = false;
        }

        /// <summary>
        /// The primary constructor for Pag with freeze supported.
        /// </summary>
        /// <param name="maxsegments">The maximum number of segments.</param>
        public Pag(byte maxsegments, bool freezesupported)
            : this(maxsegments)
        {
            // This runs after the chained constructor, so the caller's flag replaces the false
            // default.
            mFreezeSupported = freezesupported;
        }

        #endregion

        #region Constructors: ISerializable

        /// <summary>
        /// The primary constructor for Pag from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public Pag(SerializationInfo info, StreamingContext context)
        {
            mMaxSegments = info.GetByte("MaxSegments");
            // The key is the property name "IsFreezeSupported", not the field name. It must stay
            // in step with GetObjectData.
            mFreezeSupported = info.GetBoolean("IsFreezeSupported");
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MaxSegments", MaxSegments);
            info.AddValue("IsFreezeSupported", IsFreezeSupported);
        }

        #endregion
    }
}
