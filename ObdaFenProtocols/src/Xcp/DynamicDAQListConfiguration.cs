using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Immutable settings for one dynamic DAQ list. The event channel is referred to by a name
    /// string rather than by an EventChannel value, so a renamed channel breaks the link.
    /// </summary>
    [Serializable]
    public struct DynamicDAQListConfiguration : ISerializable
    {
        #region Constructors

        private string mName;
        private int mPriority;
        private int mPrescalar;
        private string mEventChannel;

        /// <summary>
        /// The name of the dynamic DAQ list.
        /// </summary>
        public string Name { get { return mName; } }

        /// <summary>
        /// The priority of the dynamic DAQ list.
        /// </summary>
        public int Priority { get { return mPriority; } }

        /// <summary>
        /// The prescalar for the event channel.
        /// </summary>
        public int Prescalar { get { return mPrescalar; } }

        /// <summary>
        /// The event channel that this daq list uses.
        /// </summary>
        public string EventChannel { get { return mEventChannel; } }

        /// <summary>
        /// The primary constructor for DynamicDAQListConfiguration.
        /// </summary>
        /// <param name="name">The name of the dynamic DAQ list.</param>
        /// <param name="priority">The priority of the dynamic DAQ list.</param>
        /// <param name="prescalar">The prescalar for the event channel.</param>
        /// <param name="eventChannel">The event channel that this daq list uses.</param>
        public DynamicDAQListConfiguration(string name, string eventChannel, int priority, int prescalar)
        {
            // The constructor parameter order is name, eventChannel, priority, prescalar, which
            // differs from the order of the XML parameter list above. Priority and prescalar are
            // both ints, so swapped arguments still compile.
            mName = name;
            mEventChannel = eventChannel;
            mPriority = priority;
            mPrescalar = prescalar;
        }

        #endregion

        #region ISerializable Constructors

        /// <summary>
        /// The primary constructor for DynamicDAQListConfiguration from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public DynamicDAQListConfiguration(SerializationInfo info, StreamingContext context)
        {
            // Keys are looked up by name, so the order of reads here does not have to match the
            // order of writes.
            mName = info.GetString("Name");
            mEventChannel = info.GetString("EventChannel");
            mPriority = info.GetInt32("Priority");
            mPrescalar = info.GetInt32("Prescalar");
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("EventChannel", EventChannel);
            info.AddValue("Priority", Priority);
            info.AddValue("Prescalar", Prescalar);
        }

        #endregion
    }
}
