using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObdaFen.Core.XCP.Interfaces;
using ObdaFen.Protocols.Xcp;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// A DAQ list of the slave as the master uses it: the A2L list it was made from, the event
    /// channels it may run on, and the messages placed in it.
    /// </summary>
    public class DynamicDAQList : INotifyPropertyChanged
    {
        private readonly IXCPDaqListDriver mDriver;
        private readonly DAQList mDAQList;
        private readonly List<EventChannel> mEventChannels;
        private readonly List<XCPMessage> mMessages = new List<XCPMessage>();
        private DAQListStatus mStatus = DAQListStatus.Inactive;

        public event PropertyChangedEventHandler PropertyChanged;

        public DynamicDAQList(IXCPDaqListDriver driver, DAQList daqList, List<EventChannel> eventChannels)
        {
            mDriver = driver;
            mDAQList = daqList;
            mEventChannels = eventChannels ?? new List<EventChannel>();
            EventChannel = mEventChannels.Count > 0 ? mEventChannels[0] : default(EventChannel);
            Priority = 0;
            Prescalar = 1;
        }

        public IXCPDaqListDriver Driver { get { return mDriver; } }
        public ushort ListNumber { get { return mDAQList.ListNumber; } }
        public string Name { get { return string.Format("DAQ {0}", ListNumber); } }
        public DAQList Definition { get { return mDAQList; } }
        public List<EventChannel> EventChannels { get { return mEventChannels; } }
        public EventChannel EventChannel { get; set; }
        public int Priority { get; set; }
        public int Prescalar { get; set; }
        public IEnumerable<XCPMessage> DAQMessages { get { return mMessages; } }
        public bool HasDAQMessages { get { return mMessages.Count > 0; } }

        public DAQListStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; UpdateProperty("Status"); }
        }

        /// <summary>Places the message in this list; a message already placed is not added twice.</summary>
        public bool AddLogMessage(XCPMessage message)
        {
            if (message == null || mMessages.Contains(message))
                return false;
            mMessages.Add(message);
            UpdateProperty("DAQMessages");
            return true;
        }

        public bool RemoveLogMessage(XCPMessage message)
        {
            bool removed = mMessages.Remove(message);
            if (removed)
                UpdateProperty("DAQMessages");
            return removed;
        }

        /// <summary>Name, event channel, priority and prescaler as they stand now.</summary>
        public DynamicDAQListConfiguration GetCurrentConfiguration()
        {
            return new DynamicDAQListConfiguration(Name, EventChannel.Name, Priority, Prescalar);
        }

        public void UpdateProperty(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }

        public void UpdateAllProperties()
        {
            UpdateProperty(string.Empty);
        }
    }
}
