using System;
using System.Runtime;
using System.Security.Cryptography;
using canlibCLSNET;

namespace ObdaFen.Core.XCP
{
    #region Event Channel Structure
    /// <summary>
    /// Represents an Event Channel object available with the simulator.
    /// </summary>
    [Serializable()]
    public struct EventChannel : System.Runtime.Serialization.ISerializable
    {
        //private members for the public properties
        private string mChannelName;
        /// <summary>
        /// These fields can only be set by the constructors, so an EventChannel is fixed once
        /// built; a default-constructed instance has null names and zero for every number.
        /// </summary>
        private string mChannelShortName;
        private ushort mChannelNumber;
        private EVENT_CHANNEL_DIRECTION mDirection;
        private byte mMaxDAQList;
        private byte mTimeCycle;
        private byte mTimeUnit;
        private byte mPriority;
        /// <summary>
        /// Readonly String specifying the full name of the Event Channel
        /// </summary>
        public string Name 
        { 
            get { return mChannelName; } 
        }
        /// <summary>
        /// Readonly string specifying the short name of the Event Channel
        /// </summary>
        public string ShortName 
        { 
            get { return mChannelShortName; } 
        }
        /// <summary>
        /// Readonly unsigned short specifying the Event Channel number for the Event Channel
        /// </summary>
        public ushort ChannelNumber 
        { 
            get { return mChannelNumber; } 
        }
        /// <summary>
        /// Readonly EVENT_CHANNEL_DIRECTION value specifying the options for DAQ or STIM.  This can be DAQ or STIM or DAQ_STIM
        /// </summary>
        public EVENT_CHANNEL_DIRECTION Direction 
        { 
            get { return mDirection; } 
        }
        /// <summary>
        /// Readonly byte that specifies the maximum number of DAQ Lists that are supported with the Event Channel
        /// </summary>
        public byte MaxDAQList 
        { 
            get { return mMaxDAQList; } 
        }
        /// <summary>
        /// Readonly byte that specifies the measurement cycle time of the Event Channel.  This is the duration in Time Units between samples expressed as a binary byte.
        /// </summary>
        public byte TimeCycle 
        { 
            // As a byte, the cycle count ranges from 0 to 255, so longer intervals have to be
            // expressed through a larger TimeUnit rather than a larger cycle.
            get { return mTimeCycle; } 
        }
        /// <summary>
        /// Readonly byte that specifies the unit that is used for Time Cycle as a power of 10.  the TimeCycle is multiplied by 10^(TimeUnit) to determine the actual 
        /// interval time between samples.
        /// </summary>
        public byte TimeUnit 
        { 
            // The actual sample interval is TimeCycle multiplied by 10^TimeUnit; for example
            // TimeCycle 10 with TimeUnit 3 gives 10 * 10^3 = 10000 in the base unit.
            get { return mTimeUnit; } 
        }
        /// <summary>
        /// Readonly byte that specifies the the priority in which to give communications over the Event Channel, the higher the priority, the more preference given to the Event Channel
        /// </summary>
        public byte Priority 
        { 
            get { return mPriority; }
        }
        /// <summary>
        /// Constructor for the Event Channel Structure
        /// </summary>
        /// <param name="name">Name of the Event Channel</param>
        /// <param name="shortname">Short Name of the Event Channel</param>
        /// <param name="channelnumber">Event Channel Number of the Event Channel</param>
        /// <param name="direction">Direction of Communication over the Event Channel</param>
        /// <param name="maxdaqlists">Maximum number of DAQ Lists Supported on the Event Channel</param>
        /// <param name="timecycle">Time Cycle for the Event Channel</param>
        /// <param name="timeunit">Time Unit for the Event Channel</param>
        /// <param name="priority">Message Priority on the Event Channel</param>
        public EventChannel(string name, string shortname, ushort channelnumber, EVENT_CHANNEL_DIRECTION direction, byte maxdaqlists, byte timecycle, byte timeunit, byte priority)
        {
            // All eight fields are assigned here because a struct constructor must definitely
            // assign every field before returning; leaving one out is a compile error.
            mChannelName = name;
            mChannelShortName = shortname;
            mChannelNumber = channelnumber;
            mDirection = direction;
            mMaxDAQList = maxdaqlists;
            mTimeCycle = timecycle;
            mTimeUnit = timeunit;
            mPriority = priority;
        }
        /// <summary>
        /// Constructor for the Event Channel structure from a serialization info structure
        /// </summary>
        /// <param name="info">serialization information</param>
        /// <param name="context">the streaming context for the serialization</param>
        public EventChannel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            //serialize the information into the structure
            mChannelName = info.GetString("Name");
            // Each key read here must match, letter for letter, a key written in GetObjectData;
            // renaming either side makes deserialization of stored data throw
            // SerializationException for the missing name.
            mChannelShortName = info.GetString("ShortName");
            // The width of each getter must match the field type: GetUInt16 for the ushort channel
            // number and GetByte for the byte limits, so values up to 65535 and 255 respectively
            // come back unchanged.
            mChannelNumber = info.GetUInt16("ChannelNumber");
            // Direction is read back through GetValue with its type and cast, because
            // SerializationInfo has no typed getter for enums; the stored value is restored as the
            // same enum type that GetObjectData added.
            mDirection = (EVENT_CHANNEL_DIRECTION)info.GetValue("Direction", typeof(EVENT_CHANNEL_DIRECTION));
            mMaxDAQList = info.GetByte("MaxDAQList");
            mTimeCycle = info.GetByte("TimeCycle");
            mTimeUnit = info.GetByte("TimeUnit");
            mPriority = info.GetByte("Priority");
        }
        /// <summary>
        /// method to implement ISerializable interface.  Adds the component parts of the structure to the 
        /// SerializationInfo structure
        /// </summary>
        /// <param name="info">serialization information structure</param>
        /// <param name="context">streaming context for the serialization</param>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The key names written here are the persisted contract for this struct; changing one,
            // or adding a field without a matching read in the serialization constructor, breaks
            // round-tripping with data already saved.
            info.AddValue("Name", Name);
            info.AddValue("ShortName", ShortName);
            info.AddValue("ChannelNumber", ChannelNumber);
            info.AddValue("Direction", Direction);
            info.AddValue("MaxDAQList", MaxDAQList);
            info.AddValue("TimeCycle", TimeCycle);
            info.AddValue("TimeUnit", TimeUnit);
            info.AddValue("Priority", Priority);
        }
    }
    #endregion
    #region Page Information Structure
    /// <summary>
    /// Represents a Page Information object used by the Simulated XCP system
    /// </summary>
    [Serializable()]
    public struct Pag : System.Runtime.Serialization.ISerializable
    {
        //private member variables for the public properties
        private byte mMaxSegments;
        /// <summary>
        /// A default-constructed Pag has zero segments and freeze off, which differs from any
        /// instance built through the constructors only in the segment count.
        /// </summary>
        private bool mFreezeSupported;
        /// <summary>
        /// Readonly property specifying the maximum number of segments supported on this PAG.  Normally set to 1.
        /// </summary>
        public byte MaxSegments 
        { 
            get { return mMaxSegments; } 
        }
        /// <summary>
        /// Property specifying if  the Freeze mode is supported for the PAG.  Normlaly set to FALSE.
        /// </summary>
        public bool IsFreezeSupported 
        { 
            // This is the only settable member in either struct, so the freeze flag can change
            // after construction while every other value is fixed by a constructor.
            get { return mFreezeSupported; }
            set { mFreezeSupported = value; }
        }
        /// <summary>
        /// the default constructor for the PAG structure, creates a PAG with Freeze not supported and the number of 
        /// maximum segments set to the input parameter
        /// </summary>
        /// <param name="maxsegments">maximum segments for the page</param>
        public Pag(byte maxsegments)
        {
            // Any byte is accepted as the segment limit, including 0; no range check is made here.
            mMaxSegments = maxsegments;
            mFreezeSupported = false;
        }
        /// <summary>
        /// constructor for the PAG structure, creates a PAG with the number of maximum segments
        /// and the support of the Freeze mode set to the input parameters
        /// </summary>
        /// <param name="maxsegments">maximum segmentsfor the page</param>
        /// <param name="freezesupported">whether the Freeze mode is supported for the page</param>
        public Pag(byte maxsegments, bool freezesupported)
            : this(maxsegments)
        {
            mFreezeSupported = freezesupported;
        }
        /// <summary>
        /// Constructor for the PAG structure from a serialization info structure
        /// </summary>
        /// <param name="info">serialization information</param>
        /// <param name="context">the streaming context for the serialization</param>
        public Pag(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The keys MaxSegments and IsFreezeSupported must stay in step with the names written
            // in GetObjectData, or reading a stored page throws for the missing entry.
            mMaxSegments = info.GetByte("MaxSegments");
            mFreezeSupported = info.GetBoolean("IsFreezeSupported");
        }
        /// <summary>
        /// Method to support IESerializable Interface, binds vlaues of proeprties
        /// to the SerializationInfo structure
        /// </summary>
        /// <param name="info">serialization information structure</param>
        /// <param name="context">the streaming context for the serialization</param>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            //the information is added to the info structure by name
            info.AddValue("MaxSegments", MaxSegments);
            // IsFreezeSupported is written from its current value, so a change made through the
            // setter after construction is the one that is persisted.
            info.AddValue("IsFreezeSupported", IsFreezeSupported);
        }
    }
    #endregion
}
