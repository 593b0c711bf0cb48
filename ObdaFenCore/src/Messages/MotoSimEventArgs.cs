/*
 * Defines event argument classes for the simulator messaging. Two of them carry a previous and a
 * new integer value: one for the interval and one for the identifier. The third carries a command
 * with an optional byte payload. Every field is assigned only in a constructor and exposed through
 * a get-only property, so the values are fixed once an instance exists.
 */
#region Using

using ObdaFen.Core.CAN;
using System;
using System.Windows;
using System.Windows.Media.Media3D;

#endregion Using

namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// MessagingProtocol interval changed event arguments class
    /// </summary>
    public class MotoSimIntervalChangedEventArgs : System.EventArgs
    {
        #region Private Members

        /// <summary>
        /// The interval values are passed through unchanged, with no range or unit checks.
        /// </summary>
        private int mPreviousInterval;
        private int mNewInterval;

        #endregion Private Members

        #region Public Members

        public int PreviousInterval
        {
            get { return this.mPreviousInterval; }
        }

        public int NewInterval
        {
            get { return this.mNewInterval; }
        }

        #endregion Public Members

        #region Constructors and Destructors

        /// <summary>
        /// Creates an instance of the MotoSimIntervalChangedEventArgs class
        /// </summary>
        public MotoSimIntervalChangedEventArgs(int previousInterval, int newInterval)
        {
            mPreviousInterval = previousInterval;
            mNewInterval = newInterval;
        }

        #endregion Constructors and Destructors
    }

    /// <summary>
    /// MessagingProtocol identifier (kind) changed event arguments class
    /// </summary>
    public class MotoSimIdentifierChangedEventArgs : System.EventArgs
    {
        #region Private Members

        /// <summary>
        /// As with the interval class, the identifier values are stored as given, and the two may
        /// be equal.
        /// </summary>
        private int mPreviousIdentifier;
        private int mNewIdentifier;

        #endregion Private Members

        #region Public Members

        public int PreviousIdentifier
        {
            get { return this.mPreviousIdentifier; }
        }

        public int NewIdentifier
        {
            get { return this.mNewIdentifier; }
        }

        #endregion Public Members

        #region Constructors and Destructors

        /// <summary>
        /// Creates an instance of the MotoSimIdentifierChangedEventArgs class
        /// </summary>
        public MotoSimIdentifierChangedEventArgs(int previousIdentifier, int newIdentifier)
        {
            mPreviousIdentifier = previousIdentifier;
            mNewIdentifier = newIdentifier;
        }

        #endregion Constructors and Destructors
    }

    public class MotoSimCommandArgs : System.EventArgs
    {
        #region Private Members

        private MotoSimCommands mCommand;
        private byte[] mData;

        #endregion Private Members

        #region Public Members

        public MotoSimCommands Command
        {
            get { return this.mCommand; }
        }

        /// <summary>
        /// Data returns the stored array reference, so a caller can change the bytes that other
        /// handlers see.
        /// </summary>
        public byte[] Data
        {
            get { return this.mData; }
        }

        #endregion Public Members

        #region Constructors and Destructors

        public MotoSimCommandArgs(MotoSimCommands command)
        {
            mCommand = command;
            // Commands built with this constructor have a null Data, so consumers must check for
            // null before reading the payload.
            mData = null;
        }

        /// <summary>
        /// The chained constructor runs first and sets Data to null, which the body then replaces.
        /// </summary>
        public MotoSimCommandArgs(MotoSimCommands command, int newIntervalHz)
            : this(command)
        {
            // Convert.ToByte throws OverflowException outside 0..255. For example, 20 becomes a
            // one-byte payload of 20, while 300 throws.
            mData = new byte[] { Convert.ToByte(newIntervalHz) };
        }

        public MotoSimCommandArgs(MotoSimCommands command, Byte[] data)
            : this(command)
        {
            // The array is stored without copying, and a null argument leaves Data null.
            mData = data;
        }

        #endregion Constructors and Destructors
    }
}
