/*
 * Keeps a list of logged XCP-on-CAN message descriptions with no duplicates, together with a
 * database GUID, an on-demand DAQ list interval and snapshots of dynamic DAQ list configurations,
 * and carries all of it through .NET custom serialization. The populating constructor wraps each
 * message in XCPLogMessageData and adds it only if an equal entry is not already present. It then
 * records each DAQ list's current configuration. GetObjectData writes four keys, and the
 * serialization constructor reads the same four back.
 */
using ObdaFen.Protocols.Xcp;
using ObdaFen.Core.XCP.CAN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    [Serializable]
    public class XCPLogMessageTemplate : ISerializable
    {
        private List<XCPLogMessageData> mMessageData = new List<XCPLogMessageData>();
        private string mDatabaseGUID = "";
        private List<DynamicDAQListConfiguration> mDAQListConfigurations = new List<DynamicDAQListConfiguration>();
        /// <summary>
        /// The default of 100 applies only to the parameterless constructor; the other two
        /// constructors overwrite it.
        /// </summary>
        private int mOnDemandDAQListInterval = 100;

        public bool HasMessages
        {
            get { return mMessageData.Count > 0; }
        }

        public int MessageCount
        {
            get { return mMessageData.Count; }
        }

        /// <summary>
        /// Returns the internal list itself, so callers that add to it directly bypass the
        /// duplicate check in AddMessage.
        /// </summary>
        public List<XCPLogMessageData> Messages
        {
            get { return mMessageData; }
        }

        public string DatabaseGUID
        {
            get { return mDatabaseGUID; }
        }

        public List<DynamicDAQListConfiguration> DAQListConfigurations
        {
            get { return mDAQListConfigurations; }
        }

        public bool HasDAQListConfigurations
        {
            get { return mDAQListConfigurations.Count > 0; }
        }

        public int OnDemandDAQListInterval
        {
            get
            {
                return mOnDemandDAQListInterval;
            }
        }

        public XCPLogMessageTemplate()
        {

        }

        /// <summary>
        /// A null messages or daqLists argument is skipped and leaves that list empty; guid is
        /// stored exactly as passed.
        /// </summary>
        public XCPLogMessageTemplate(string guid, List<DynamicDAQList> daqLists, int ondemandInterval, IEnumerable<XCPOnCANLogMessage> messages)
            : this()
        {
            mDatabaseGUID = guid;
            mOnDemandDAQListInterval = ondemandInterval;

            if (messages != null)
            {
                foreach (var message in messages)
                {
                    AddMessage(message);
                }
            }

            if (daqLists != null)
            {
                foreach (var daqList in daqLists)
                {
                    mDAQListConfigurations.Add(daqList.GetCurrentConfiguration());
                }
            }
        }

        /// <summary>
        /// Does not chain to this(), so every field comes from the stored values; if a key is
        /// missing, the SerializationInfo getter throws.
        /// </summary>
        public XCPLogMessageTemplate(SerializationInfo info, StreamingContext context)
        {
            mMessageData = (List<XCPLogMessageData>)info.GetValue("Messages", typeof(List<XCPLogMessageData>));
            mDatabaseGUID = info.GetString("DatabaseGUID");
            mOnDemandDAQListInterval = info.GetInt32("OnDemandDAQListInterval");
            mDAQListConfigurations = (List<DynamicDAQListConfiguration>)info.GetValue("DAQListConfigurations", typeof(List<DynamicDAQListConfiguration>));
        }

        public void AddMessage(XCPOnCANLogMessage message)
        {
            var data = new XCPLogMessageData(message);

            // Contains relies on XCPLogMessageData's equality, so that type decides whether two
            // messages count as duplicates.
            if (!mMessageData.Contains(data))
            {
                mMessageData.Add(data);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Messages", Messages);
            info.AddValue("DatabaseGUID", DatabaseGUID);
            info.AddValue("OnDemandDAQListInterval", OnDemandDAQListInterval);
            info.AddValue("DAQListConfigurations", DAQListConfigurations);
        }
    }
}
