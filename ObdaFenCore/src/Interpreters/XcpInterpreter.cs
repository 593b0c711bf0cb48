/*
 * Sorts raw network messages into an ordered log of XCP traffic. Interpret routes each message by
 * its identifier. Frames on the command identifier become commands and set the last seen command,
 * and frames on the response identifier are tagged with that command. Frames whose identifier is
 * in the DAQ list are stored as DAQ data. Every read and write of the shared list goes through
 * mLock, and DataAvailable fires when the log goes from empty to one entry. StartInterpretTask
 * runs the same routing on a thread-pool task.
 */
using ObdaFen.Core.Network;
using ObdaFen.Core.XCP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace ObdaFen.Core.Interpreters
{
    public sealed class XcpInterpreter : IEnumerable<XcpNetworkMessage>, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Raised only when an add leaves the log holding exactly one message, so on the first
        /// message after construction or after Clear; later adds raise nothing. It is raised while
        /// mLock is held.
        /// </summary>
        public event EventHandler<EventArgs> DataAvailable;
        #endregion //Events

        #region Enums

        protected enum State
        {
            AwaitingCommand,
            AwaitingResponse
        }
        #endregion //Enums

        #region Members

        private List<XcpNetworkMessage> mNetworkMessages;
        private int mCommandIdentifier;
        private int mResponseIdentifier;
        /// <summary>
        /// Command byte of the latest command frame. It is null until one is seen, and responses
        /// that arrive while it is null are dropped. Clear does not reset it.
        /// </summary>
        private XCP_COMMANDS? mLastCommand;
        /// <summary>
        /// Identifiers routed to AddDaq; Interpret compares each message identifier against this
        /// list.
        /// </summary>
        private List<int> mDaqListIdentifiers;
        private readonly object mLock = new object();
        #endregion //Members

        #region Properties
        public int Count
        {
            get { lock (mLock) return mNetworkMessages.Count; }
        }

        public bool HasMessages
        {
            get { lock (mLock) return mNetworkMessages.Count > 0; }
        }
        #endregion //Properties

        #region Constructor/Destructor
        public XcpInterpreter(int commandIdentifier, int responseIdentifier)
        {
            mNetworkMessages = new List<XcpNetworkMessage>();
            mDaqListIdentifiers = new List<int>();
            mCommandIdentifier = commandIdentifier;
            mResponseIdentifier = responseIdentifier;
            mLastCommand = null;
        }
        #endregion //Constructor/Destructor

        #region Methods
        /// <summary>
        /// Callers must hold mLock, as Interpret does. Count takes the same lock again, which
        /// Monitor allows on the same thread.
        /// </summary>
        protected void AddCommand(DateTime timestamp, IEnumerable<byte> data, int? identifier = null)
        {
            mNetworkMessages.Add(new XcpNetworkMessage(timestamp, Common.Enumerations.NetworkMessageDirection.Command, data, identifier));

            if (DataAvailable != null && Count == 1)
                DataAvailable(this, EventArgs.Empty);
        }

        protected void AddResponse(DateTime timestamp, IEnumerable<byte> data, XCP_COMMANDS responseToCommand, int? identifier = null)
        {
            mNetworkMessages.Add(new XcpNetworkMessage(timestamp, Common.Enumerations.NetworkMessageDirection.Response, data, responseToCommand, identifier));

            if (DataAvailable != null && Count == 1)
                DataAvailable(this, EventArgs.Empty);
        }

        protected void AddDaq(DateTime timestamp, IEnumerable<byte> data, int? identifier = null)
        {
            mNetworkMessages.Add(new XcpNetworkMessage(timestamp, Common.Enumerations.NetworkMessageDirection.Response, data, identifier));

            if (DataAvailable != null && Count == 1)
                DataAvailable(this, EventArgs.Empty);
        }

        public void Interpret(NetworkMessage message)
        {
            lock (mLock)
            if (message != null)
            {
                // The branches are exclusive and checked in this order, so if the command and
                // response identifiers are equal every frame is treated as a command.
                if (message.Identifier == mCommandIdentifier)
                {
                    // Only first bytes 0xC0 to 0xFF count as commands. A frame on the command
                    // identifier whose first byte is, say, 0x10 is dropped rather than tried
                    // against the other branches.
                    if (message[0] > 0xBF)
                    {
                        mLastCommand = (XCP_COMMANDS)message[0];
                        AddCommand(message.TimeStamp.GetValueOrDefault(), message, message.Identifier);
                    }
                }
                else if (message.Identifier == mResponseIdentifier && mLastCommand != null)
                {
                    // The response is labelled with the most recent command, which stays set
                    // afterwards, so several responses in a row all get the same command.
                    AddResponse(message.TimeStamp.GetValueOrDefault(), message, (XCP_COMMANDS)mLastCommand, message.Identifier);
                }
                else if (mDaqListIdentifiers != null && mDaqListIdentifiers.Exists((value) => value == message.Identifier))
                {
                    AddDaq(message.TimeStamp.GetValueOrDefault(), message, message.Identifier);
                }
            }
        }

        public void Interpret(IEnumerable<NetworkMessage> messages)
        {
            if (messages != null)
            {
                foreach (NetworkMessage message in messages)
                    Interpret(message);
            }
        }

        /// <summary>
        /// The token only keeps the task from starting if it is already cancelled; once running,
        /// Interpret walks the whole sequence. Each message goes through the locking single-message
        /// overload, so readers can run alongside.
        /// </summary>
        public Task StartInterpretTask(IEnumerable<NetworkMessage> messages, CancellationTokenSource cancellationTokenSource = null)
        {
            return Task.Factory.StartNew((msgs) => Interpret((IEnumerable<NetworkMessage>)msgs), messages, cancellationTokenSource != null ? cancellationTokenSource.Token : CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.Default);
        }

        public XcpNetworkMessage GetMessageAt(int index)
        {
            lock (mLock) return mNetworkMessages[index];
        }

        public IEnumerable<XcpNetworkMessage> GetRange(int start, int stop)
        {
            // Both ends are inclusive: start 2 and stop 4 give a count of 3. List.GetRange copies
            // the references into a new list, so the result does not change with later adds.
            lock (mLock) return mNetworkMessages.GetRange(start, (stop - start + 1));
        }

        public IEnumerable<XcpNetworkMessage> GetRange(DateTime from, DateTime to)
        {
            // Scans for the first message stamped at or after from, then for the first at or after
            // to, and returns that span inclusive. With stamps 1,2,3,5, from 2 and to 4, the
            // result is 2,3,5. Returns null when no message reaches from or none reaches to.
            lock (mLock)
            {
            int start = -1;
            for (int i = 0; i < mNetworkMessages.Count; i++)
            {
                if (mNetworkMessages[i].TimeStamp.Value >= from)
                {
                    start = i;
                    break;
                }
            }

            if (start >= 0)
            {
                for (int i = start; i < mNetworkMessages.Count; i++)
                {
                    if (mNetworkMessages[i].TimeStamp.Value >= to)
                        return GetRange(start, i);
                }
            }

            return null;
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
            mNetworkMessages.Clear();
            // TrimExcess releases the emptied list's capacity. The next message added raises
            // DataAvailable again because the count returns to one.
            mNetworkMessages.TrimExcess();
            }
        }
        #endregion //Methods

        #region IEnumerable Implementation
        public IEnumerator<XcpNetworkMessage> GetEnumerator()
        {
            // Enumerates a copy taken under the lock, so callers iterate without holding mLock
            // while Interpret keeps adding.
            lock (mLock) return new List<XcpNetworkMessage>(mNetworkMessages).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion //IEnumerable Implementation
        #region Properties

        #region UI Binding
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name on the calling thread.
        /// </summary>
        protected void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #endregion //Properties
    }
}
