using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Immutable value record for one event channel. Every field is set only by a constructor, so a
    /// change means building a new value. Copies are independent because this is a struct.
    /// </summary>
    [Serializable]
    public struct EventChannel : ISerializable
    {
        #region Parameters

        private string mChannelName;
        private string mChannelShortName;
        private ushort mChannelNumber;
        private EVENT_CHANNEL_DIRECTION mDirection;
        private byte mMaxDAQList;
        private byte mTimeCycle;
        private byte mTimeUnit;
        private byte mPriority;

        #endregion

        #region Access

        public string Name { get { return mChannelName; } }
        public string ShortName { get { return mChannelShortName; } }
        public ushort ChannelNumber { get { return mChannelNumber; } }
        public EVENT_CHANNEL_DIRECTION Direction { get { return mDirection; } }
        public byte MaxDAQList { get { return mMaxDAQList; } }
        public byte TimeCycle { get { return mTimeCycle; } }
        public byte TimeUnit { get { return mTimeUnit; } }
        public byte Priority { get { return mPriority; } }

        #endregion

        #region Constructors

        /// <summary>
        /// The primary constructor for EventChannel.
        /// </summary>
        /// <param name="name">The name of the event channel.</param>
        /// <param name="shortname">The short name of the event channel.</param>
        /// <param name="channelnumber">The event channel number.</param>
        /// <param name="direction">The direction of the event channel.</param>
        /// <param name="maxdaqlists">The maximum number of DAQ lists.</param>
        /// <param name="timecycle">The time cycle.</param>
        /// <param name="timeunit">The time unit.</param>
        /// <param name="priority">The priority.</param>
        public EventChannel(string name, string shortname, ushort channelnumber, EVENT_CHANNEL_DIRECTION direction, byte maxdaqlists, byte timecycle, byte timeunit, byte priority)
        {
            mChannelName = name;
            mChannelShortName = shortname;
            mChannelNumber = channelnumber;
            mDirection = direction;
            mMaxDAQList = maxdaqlists;
            mTimeCycle = timecycle;
            mTimeUnit = timeunit;
            mPriority = priority;
        }

        #endregion

        #region Constructors: ISerializable

        /// <summary>
        /// The primary constructor for EventChannel from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public EventChannel(SerializationInfo info, StreamingContext context)
        {
            // The keys read here must match the keys written in GetObjectData exactly. Renaming
            // either side breaks loading of previously saved data with a SerializationException.
            mChannelName = info.GetString("Name");
            mChannelShortName = info.GetString("ShortName");
            mChannelNumber = info.GetUInt16("ChannelNumber");
            // The enum is stored as a boxed value, not as a number, so it is read back with
            // GetValue and a cast.
            mDirection = (EVENT_CHANNEL_DIRECTION)info.GetValue("Direction", typeof(EVENT_CHANNEL_DIRECTION));
            mMaxDAQList = info.GetByte("MaxDAQList");
            mTimeCycle = info.GetByte("TimeCycle");
            mTimeUnit = info.GetByte("TimeUnit");
            mPriority = info.GetByte("Priority");
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Values are written through the public properties. A property that started to
            // transform its field would change what gets saved.
            info.AddValue("Name", Name);
            info.AddValue("ShortName", ShortName);
            info.AddValue("ChannelNumber", ChannelNumber);
            info.AddValue("Direction", Direction);
            info.AddValue("MaxDAQList", MaxDAQList);
            info.AddValue("TimeCycle", TimeCycle);
            info.AddValue("TimeUnit", TimeUnit);
            info.AddValue("Priority", Priority);
        }

        #endregion
    }
}
