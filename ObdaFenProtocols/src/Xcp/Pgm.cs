using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Programming settings. Sectors is a mutable list shared by every copy of this struct, so
    /// adding a sector through one copy is seen by all of them.
    /// </summary>
    [Serializable]
    public struct Pgm : ISerializable
    {
        #region Parameters

        private PGM_MODE mMode;
        private byte mMaxSectors;
        private byte mMaxCTOPgm;
        private List<Sector> mSectors;
        private CommunicationModeSupported mCommunicationModeSupported;
        private byte? mInterleavedQueueSize;

        #endregion

        #region Access

        public PGM_MODE Mode { get { return mMode; } }
        public byte MaxSectors { get { return mMaxSectors; } }
        public byte MaxCTOPgm { get { return mMaxCTOPgm; } }
        public List<Sector> Sectors { get { return mSectors; } }
        /// <summary>
        /// These throw a NullReferenceException on a default(Pgm), because only the constructors
        /// create the list.
        /// </summary>
        public bool HasSectors { get { return mSectors.Count > 0; } }
        public int SectorCount { get { return mSectors.Count; } }
        public CommunicationModeSupported CommunicationModeSupported { get { return mCommunicationModeSupported; } set { mCommunicationModeSupported = value; } }
        /// <summary>
        /// Null means the communication mode was never given. HasSectors and SectorCount have no
        /// such null guard.
        /// </summary>
        public bool IsCommunicationSupported { get { return mCommunicationModeSupported != null; } }
        public byte? InterleavedQueueSize { get { return mInterleavedQueueSize; } set { mInterleavedQueueSize = value; } }

        #endregion

        #region Constructors

        /// <summary>
        /// The primary constructor for Pgm
        /// </summary>
        /// <param name="mode">The PGM mode.</param>
        /// <param name="maxsectors">The maximum number of sectors.</param>
        /// <param name="maxctopgm">The maximum number of CTOs during a PROGRAM_VERIFY sequence.</param>
        public Pgm(PGM_MODE mode, byte maxsectors, byte maxctopgm)
        {
            mMode = mode;
            mMaxSectors = maxsectors;
            mMaxCTOPgm = maxctopgm;
            // The list starts empty rather than null, so HasSectors and SectorCount work straight
            // after this constructor.
            mSectors = new List<Sector>();
            mCommunicationModeSupported = null;
            mInterleavedQueueSize = null;
        }

        /// <summary>
        /// The primary constructor for Pgm
        /// </summary>
        /// <param name="mode">The PGM mode.</param>
        /// <param name="maxsectors">The maximum number of sectors.</param>
        /// <param name="maxctopgm">The maximum number of CTOs during a PROGRAM_VERIFY sequence.</param>
        /// <param name="sectors">The sector list.</param>
        /// <param name="com">The communication mode supported.</param>
        /// <param name="queuesize">The interleaved queue size.</param>
        public Pgm(PGM_MODE mode, byte maxsectors, byte maxctopgm, List<Sector> sectors, CommunicationModeSupported com, byte? queuesize)
            : this(mode, maxsectors, maxctopgm)
        {
            // This copies the caller's list, so later changes to that list do not reach this Pgm.
            // A null argument throws an ArgumentNullException.
            mSectors = new List<Sector>(sectors);
            mCommunicationModeSupported = com;
            mInterleavedQueueSize = queuesize;
        }

        #endregion

        #region Constructors: ISerializable

        /// <summary>
        /// The primary constructor for Pgm from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public Pgm(SerializationInfo info, StreamingContext context)
        {
            mMode = (PGM_MODE)info.GetValue("Mode", typeof(PGM_MODE));
            mMaxSectors = info.GetByte("MaxSectors");
            mMaxCTOPgm = info.GetByte("MaxCTOPgm");
            // The restored list is the deserialized instance itself, not a copy. Both nullable
            // members may come back null.
            mSectors = (List<Sector>)info.GetValue("Sectors", typeof(List<Sector>));
            mCommunicationModeSupported = (CommunicationModeSupported)info.GetValue("CommunicationModeSupported", typeof(CommunicationModeSupported));
            mInterleavedQueueSize = (byte?)info.GetValue("InterleavedQueueSize", typeof(byte?));
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Mode", Mode);
            info.AddValue("MaxSectors", MaxSectors);
            info.AddValue("MaxCTOPgm", MaxCTOPgm);
            info.AddValue("Sectors", Sectors);
            info.AddValue("CommunicationModeSupported", CommunicationModeSupported);
            info.AddValue("InterleavedQueueSize", InterleavedQueueSize);
        }

        #endregion
    }
}
