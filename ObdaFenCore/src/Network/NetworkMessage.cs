using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ObdaFen.Common.Enumerations;
using ObdaFen.Common.Interfaces;
namespace ObdaFen.Core.Network
{
    /// <summary>
    /// Container for information received from any protocol specific async. network <see cref="TcpClient"/>.
    /// This class can hold a copy of the data that is being transfered on the network for easy access and management or optionally 
    /// another way to reduce memory consumption is to point to the same block of memory as the one used to store data for the network 
    /// communication, but this may lead to invalid results if an error occors in calling functions or in the way sequential messages are handled.
    /// 
    /// </summary>
    public class NetworkMessage : INetworkMessage<byte>, INotifyPropertyChanged
    {
        protected static String NON_PROTOCOL_SPECIFIC_TO_STRING = "No protocol specific information available";
        protected static String NON_MESSAGE_TYPE = String.Empty;

        protected int? mIdentifier;
        protected DateTime? mTimeStamp;
        protected IEnumerable<byte> mMessage;
        protected NetworkMessageDirection mDirection;
        protected String mMessageType;

        #region IProtocolMessage<byte> Members

        public DateTime? TimeStamp
        {
            get
            {
                return mTimeStamp;
            }
        }

        public int? Identifier
        {
            get
            {
                return mIdentifier;
            }
        }

        public NetworkMessageDirection Direction
        {
            get
            {
                return mDirection;
            }
        }
        #endregion

        #region IEnumerable<byte> Members

        /// <summary>
        /// Counted on every read, since the data is only known as an IEnumerable. An empty message
        /// (null data) has Length 0.
        /// </summary>
        public int Length
        {
            get
            {
                return mMessage != null ? mMessage.Count() : 0;
            }
        }
        #endregion

        /// <inheritdoc/>
        public byte this[int index]
        {
            // ElementAt walks the sequence unless it is a list, and requires data to be present.
            // Out-of-range indexes throw.
            get
            {
                return mMessage.ElementAt(index);
            }
        }


        /// <summary>
        /// Only derived classes set this, and setting it raises PropertyChanged.
        /// </summary>
        public String MessageType
        {
            get { return this.mMessageType; }
            protected set { this.mMessageType = value; UpdateProperty("MessageType"); }
        }



        #region CLR
        /// <summary>
        ///  Constructor of <see cref="NetworkMessage"/>.
        /// </summary>
        public NetworkMessage()
        {
            // A message built this way carries no data, so Length is 0, but enumerating or
            // indexing it needs data.
            this.mTimeStamp = null;
            this.mIdentifier = null;
            this.mDirection = NetworkMessageDirection.Undefined;
            this.mMessage = null;
            this.mMessageType = NON_MESSAGE_TYPE;
        }

        /// <summary>
        /// Constructor of <see cref="NetworkMessage"/>.
        /// Messages created by this constructor will reference the same block of memory as the passed data.
        /// </summary>
        /// <param name="data"> Data that is the basis for this message</param>
        /// <param name="timestamp">
        ///     Time when this network message was first recieved. 
        ///     For all messages sent to the network this timestamp should be 
        ///     <value>
        ///         <code>null</code>.
        ///     </value>
        /// </param>
        /// <param name="identifier">
        ///     Network identifier for this message. The type  this parameter is dependent on of the type of network being used. 
        ///     For most FIELDBUS-, MOTOCAL- and IP-, TCP/UDP-networks this can be an integer.
        /// </param>
        /// <param name="direction"></param>
        public NetworkMessage(IEnumerable<byte> data, DateTime? timestamp = null, int? identifier = null, NetworkMessageDirection direction = NetworkMessageDirection.Undefined)
        {
            this.mTimeStamp = timestamp;
            this.mIdentifier = identifier;
            this.mDirection = direction;
            // No copy is made. The message follows whatever the caller does to this sequence
            // afterwards.
            this.mMessage = data;
            this.mMessageType = NON_MESSAGE_TYPE;
        }

        /// <summary>
        /// Constructor of <see cref="NetworkMessage"/>.
        /// Messages created by this constructor will reference the same block of memory as the passed data.
        /// </summary>
        /// <param name="timestamp">Time the message was recieved on the network.</param>
        /// <param name="identifier">
        ///     Network identifier for this message. For most FIELDBUS-, MOTOCAL- and IP-, TCP/UDP-networks this will be an integer.
        /// </param>
        /// <param name="direction"> 
        ///     Direction of this message's communication. Expected values for this parameter are  
        ///     <value>
        ///         Inbound"/&gt;, <see cref="NetworkMessageDirection.Outbound"/> or 
        ///         <see cref="NetworkMessageDirection.Undefined"/> &lt;/list&gt;.
        ///     </value>
        /// </param>
        /// <param name="data">Data that is the basis for this message.</param>
        public NetworkMessage(DateTime timestamp, int identifier, NetworkMessageDirection direction, byte[] data)
        {
            this.mTimeStamp = timestamp;
            this.mIdentifier = identifier;
            this.mDirection = direction;
            this.mMessage = data;
            this.mMessageType = NON_MESSAGE_TYPE;
        }

        /// <summary>
        /// Constructor of <see cref="NetworkMessage"/>
        /// </summary>
        /// <param name="hardCopyData">
        ///     Determines whether this message should create a hardcopy of the passed data (if <see langword="true"/>) or reference the passed block of memory (<see langword="false"/>).
        /// </param>
        /// <param name="data">Data that is the basis for this message.</param>
        /// <param name="timestamp">
        ///     Time when this network message was first recieved. 
        ///     For all messages sent to the network this timestamp should be 
        ///     <value>
        ///         <code>null</code>.
        ///     </value>
        /// </param>
        /// <param name="identifier">
        ///     Network identifier for this message. The type  this parameter is dependent on of the type of network being used. 
        ///     For most FIELDBUS-, MOTOCAL- and IP-, TCP/UDP-networks this can be an integer.
        /// </param>
        /// <param name="direction">
        ///     Direction of this messages communication. Expected values for this parameter are:
        ///     <list type="bullet">
        ///         <item><see cref="NetworkMessageDirection.Inbound"/></item>
        ///         <item><see cref="NetworkMessageDirection.Outbound"/></item>
        ///         <item><see cref="NetworkMessageDirection.Undefined"/></item>
        ///     </list>
        /// </param>
        public NetworkMessage(bool hardCopyData, byte[] data, DateTime? timestamp = null, int? identifier = null, NetworkMessageDirection direction = NetworkMessageDirection.Undefined)
        {
            this.mTimeStamp = timestamp;
            this.mIdentifier = identifier;
            this.mDirection = direction;

            // The hard copy detaches the message from the caller's buffer, so the buffer can be
            // reused for the next frame. In both branches data must not be null.
            if (hardCopyData)
            {
                byte[] hardCopy = new byte[data.Length];
                Buffer.BlockCopy(data, 0, hardCopy, 0, data.Length);
                this.mMessage = hardCopy;
            }
            else
            {
                this.mMessage = data;
            }
            this.mMessageType = NON_MESSAGE_TYPE;
        }
        #endregion

        /// <summary>
        /// Derived protocol messages are expected to override this with protocol-specific text.
        /// </summary>
        public override String ToString()
        {
            return NON_PROTOCOL_SPECIFIC_TO_STRING;
        }


        public IEnumerator<byte> GetEnumerator()
        {
            return mMessage.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void UpdateProperty(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
