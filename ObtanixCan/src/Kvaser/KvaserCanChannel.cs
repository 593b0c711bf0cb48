/*
 * Wraps one Kvaser canlib channel as a CanChannel. The constructor opens the channel and sets its
 * bit rate, either a fixed rate or one found by listening to the bus in silent mode. It then
 * builds the Identifier string and lets the protocol factory set receive filters. Only after that
 * does it start a Reader and go on bus. Send writes frames with a standard or extended flag, and
 * Clear empties the reader's queue while off bus. Canlib failures and reader errors are reported
 * through SignalUnrecoverableError; reader errors are first marshalled through
 * SynchronizingObject.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using canlibCLSNET;
using Obtanix.Utility;

using canStatus = canlibCLSNET.Canlib.canStatus;

namespace Obtanix.Can.Kvaser
{
    class KvaserCanChannel : CanChannel
    {
        #region attributes

        /// <summary>
        /// Every canlib call on this channel passes this handle, so it must be assigned before
        /// SetBaudRate and GoOnBus run in the constructor.
        /// </summary>
        private readonly int _handle;               // CAN channel handle returned by canOpenChannel
        private readonly Reader _reader;            // reads messages from Kvaser CAN channel
        private readonly int _baudRate;             // baud rate of this channel
        private readonly uint _chNumOnCard;          // Which physical channel number this is
        private readonly string _uniqueID;          // unique identifier of this channel
        private readonly int _channel;              // Channel to open
        #endregion

        public KvaserCanChannel(ICanApplicationProtocolFactory applicationProtocolFactory, int channelNumber, BaudRateMode baudRate, ISynchronizeInvoke synchronizingObject)
            : base(synchronizingObject, applicationProtocolFactory)
        {
            _channel = channelNumber;
            _handle = ChannelHandle(_channel);
            _chNumOnCard = ChannelNumberOnCard(_channel);

            // Holds the bit rate value that SetBaudRate passed to canSetBusParams, whether fixed
            // or detected.
            _baudRate = SetBaudRate(baudRate);
            _uniqueID = UniqueID(_channel, _baudRate * 1000);

            // Filters are set up through this channel's ReceiveFilterAllow before the reader is
            // created and before the channel goes on bus.
            applicationProtocolFactory.ConfigureMessageFilter(this);
            Canlib.canIoCtl(_handle, 32, 0);       // CAN-api
            Canlib.canIoCtl(_handle, 5, 0);        // CAN-api
            // The reader hands frames to the base OnMessageReceived and hands exceptions to
            // ReaderUnrecoverableError.
            _reader = new Reader(_channel, OnMessageReceived, ReaderUnrecoverableError);
            GoOnBus();
        }

        static int ChannelHandle(int channelNumber)
        {
            int result = Canlib.canOpenChannel(channelNumber, 112);
            // A negative result is an error status rather than a handle, so the constructor fails
            // here and the handle is never used.
            if (result < 0)
                throw new Exception("Kvaser Canlib.canOpenChannel failed.");
            return result;
        }

        /// <summary>
        /// This is a unique ID because it uses the serial number.  It does NOT use the physical channel number.
        /// If the Software User chooses a virtualised channel using the Kvaser software, they will get a different
        /// channel number to the hardware belonging to this serial number... This is intentional
        /// </summary>
        /// <param name="channelNumber">The channel number (passed to Kvaser driver)</param>
        /// <param name="baudInKbps">The baud rate in kbps</param>
        /// <returns>String, unique to this channel and baud rate</returns>
        static string UniqueID(int channelNumber, int baudInKbps)
        {
            long serialNumber = SerialNumber(channelNumber);
            // A zero serial drops that part, so channel 0 with baud argument 250 gives "Ch 0 :
            // Baud 250 : Serial 1234 - Kvaser" for serial 1234, or "Ch 0 : Baud 250 : - Kvaser"
            // for serial 0.
            string cardIdentifierString = (serialNumber == 0) ? string.Empty : string.Format(" Serial {0}", serialNumber);
            return string.Format("Ch {0} : Baud {1} :{2} - Kvaser"
                                        , channelNumber
                                        , baudInKbps
                                        , cardIdentifierString
                );
        }

        static long SerialNumber(int channelNumber)
        {
            object value;
            Canlib.canGetChannelData(channelNumber, Canlib.canCHANNELDATA_CARD_SERIAL_NO, out value);
            // The boxed value is unboxed as long, so the driver must return a long here or an
            // InvalidCastException is thrown.
            return (long)value;
        }

        static uint ChannelNumberOnCard(int channelNumber)
        {
            object value;
            Canlib.canGetChannelData(channelNumber, 6, out value);
            return (uint)value;
        }

        #region overrides

        protected override void Dispose(bool disposing)
        {
            // The canlib handle is closed and the reader is disposed only on an explicit Dispose
            // that happens before the object is marked disposed; the finalizer path goes straight
            // to the base.
            if (IsDisposed == false && disposing)
            {
                Canlib.canClose(_handle);
                _reader.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region CanChannel overrides

        public override string Identifier
        {
            get { return _uniqueID; }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Reads the current bus parameters so the timing segments, sync jump width and sample
        /// count are kept, then writes them back with only the bit rate replaced. Either canlib
        /// call failing throws. The rate written is returned and stored as _baudRate.
        /// </summary>
        int SetBaudRate(BaudRateMode baudRate)
        {
            int timeSeg2, syncJumpWidth, timeSeg1, samples;
            #region Initial driver code for retrieving bus parameters

            int flags = 0;
            long initialBitRate;
            if (Canlib.canGetBusParams(_handle,     // Handle
                                       out initialBitRate, // Bitrate (bits/s)
                                       out timeSeg1,       // tseg1
                                       out timeSeg2,       // tseg2
                                       out syncJumpWidth,  // sjw
                                       out samples,        // number of sampling points
                                       out flags)          // Not used
            != canStatus.canOK)
                throw new Exception("Kvaser Canlib.canGetBusParams failed");

            #endregion

            // AutoDetection probes the bus, while any other mode maps directly to a canlib rate
            // constant.
            initialBitRate = (baudRate == BaudRateMode.AutoDetection) ? DetectedBaudRate() : KvaserBaudRateFrom(baudRate);

            if (Canlib.canSetBusParams(_handle,     // Handle
                                       (int)initialBitRate, // Bitrate (bits/s)
                                       timeSeg1,    // tseg1
                                       timeSeg2,     // tseg2
                                       syncJumpWidth, // sjw
                                       samples,     // number of sampling points
                                       0)           // Not used
            != canStatus.canOK)
                throw new Exception("Kvaser Canlib.canSetBusParams failed");
            return (int)initialBitRate;
        }

        /// <summary>
        /// Probes 125K, 250K, 500K and 1M in that order and returns the first rate that looks
        /// valid. If none qualifies, the result stays at 250K. The output mode is switched back to
        /// normal whichever rate is picked.
        /// </summary>
        int DetectedBaudRate()
        {
            int result = Canlib.canBITRATE_250K; // default to 250k 
            const uint MIN_REQUIRED_FRAMES = 5;
            int[] canBitRates = new int[] { Canlib.canBITRATE_125K,
                                            Canlib.canBITRATE_250K, 
                                            Canlib.canBITRATE_500K,
                                            Canlib.canBITRATE_1M};

            // Silent mode listens without transmitting, so probing at a wrong rate sends nothing
            // onto the bus. If it fails, this is only traced and probing still goes ahead.
            if (Canlib.canSetBusOutputControl(_handle, Canlib.canDRIVER_SILENT) != canStatus.canOK)
                Trace.WriteLine("Kvaser Canlib.canSetBusOutputControl failed; unable to establish Silent mode.");

            // Rates are tried from slowest to fastest, and the first one that goes on bus with
            // fewer than 5 error frames and at least 5 received frames wins.
            foreach (var canBitRate in canBitRates)
            {
                // A rate whose canBusOn fails is skipped. For example, 125K with 12 error frames
                // is rejected, and then 250K with 0 error frames and 40 standard data frames is
                // chosen.
                if (SetBusSpeed(canBitRate))
                {
                    Canlib.canBusStatistics stats;
                    GetBusStats(out stats);

                    if (stats.errFrame >= MIN_REQUIRED_FRAMES)
                        continue;

                    // A rate is only accepted when frames were actually received at it.
                    if (stats.stdData + stats.stdRemote + stats.extData + stats.extRemote < MIN_REQUIRED_FRAMES)
                        continue;

                    result = canBitRate;
                    break;
                }
            }

            // If normal mode cannot be restored, this throws, which makes the constructor fail.
            if (Canlib.canSetBusOutputControl(_handle, Canlib.canDRIVER_NORMAL) != canStatus.canOK)
                throw new Exception("Kvaser Canlib.canSetBusOutputControl failed; unable to establish Normal mode.");

            return result;
        }

        /// <summary>
        /// Going off bus and flushing both queues keeps frames from the previous rate out of the
        /// next probe. The 500 ms sleep lets traffic arrive before statistics are read. The result
        /// reflects only the canBusOn status.
        /// </summary>
        bool SetBusSpeed(int baud)
        {
            Canlib.canBusOff(_handle);
            Canlib.canFlushReceiveQueue(_handle);
            Canlib.canFlushTransmitQueue(_handle);
            Canlib.canSetBitrate(_handle, baud);
            Canlib.canStatus status = Canlib.canBusOn(_handle);

            Thread.Sleep(500);

            return (status == canStatus.canOK);

        }

        void GetBusStats(out Canlib.canBusStatistics stats)
        {
            stats = new Canlib.canBusStatistics();

            // Statistics must be requested from the driver before they can be read.
            Canlib.canRequestBusStatistics(_handle);
            Canlib.canGetBusStatistics(_handle, out stats);
        }

        /// <summary>
        /// AutoDetection reaches the default case and throws, which is why SetBaudRate calls this
        /// only for fixed rates.
        /// </summary>
        static int KvaserBaudRateFrom(BaudRateMode baudRateMode)
        {
            switch (baudRateMode)
            {
                case BaudRateMode.Baud_125KBit: return Canlib.canBITRATE_125K;
                case BaudRateMode.Baud_250KBit: return Canlib.canBITRATE_250K;
                case BaudRateMode.Baud_500KBit: return Canlib.canBITRATE_500K;
                case BaudRateMode.Baud_1000KBit: return Canlib.canBITRATE_1M;
                default:
                    throw new ArgumentException("Invalid baud rate specified: " + baudRateMode);
            }
        }

        #endregion

        #region ICanChannel implementation

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {            
        }

        void GoOnBus()
        {
            CheckDisposed();
            canStatus result = Canlib.canBusOn(_handle);
            HandleUnrecoverableCanLibFailure(result, "canBusOn");
        }

        void GoOffBus()
        {
            CheckDisposed();
            canStatus result = Canlib.canBusOff(_handle);
            HandleUnrecoverableCanLibFailure(result, "canBusOff");
        }

        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();

            if (data == null)
                throw new ArgumentNullException("data");

            // The frame is sent as extended unless the identifier is Standard.
            int messageFlags = (identifier.Size == CanIdentifier.SizeEnum.Standard) ? Canlib.canMSG_STD : Canlib.canMSG_EXT;

            canStatus result = Canlib.canWrite(_handle, (int)identifier.Value, data, data.Length, messageFlags);

            // A full transmit buffer throws IOException so the caller can retry. Every other
            // non-OK status is signalled as unrecoverable and does not throw.
            if (result == canStatus.canERR_TXBUFOFL)
                throw new IOException("Kvaser Canlib.canWrite transmission buffer overflow");

            HandleUnrecoverableCanLibFailure(result, "canWrite");
        }

        /// <summary>
        /// Taking the channel off bus stops new frames arriving while the reader's queue is
        /// emptied; it then goes back on bus.
        /// </summary>
        public override void Clear()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(ToString());

            GoOffBus();
            _reader.Clear();
            GoOnBus();
        }

        #endregion

        /// <summary>
        /// Traces the exception and any inner exception, then uses BeginInvoke to raise the error
        /// on SynchronizingObject's thread, so the reader does not wait for handlers.
        /// </summary>
        void ReaderUnrecoverableError(Exception exception)
        {
            // _reader encountered an exception that threw me...
            Trace.WriteLine(string.Format("{0} Failure: {1}", _reader.GetType().FullName, exception));
            if (exception.InnerException != null)
                Trace.WriteLine(string.Format("inner exception: {0}",exception.InnerException));
            SynchronizingObject.BeginInvoke((Action<string>)SignalUnrecoverableError, new object[] { exception.Message });
        }

        /// <summary>
        /// Signals the error on the calling thread without throwing, so the caller carries on after
        /// a failed canlib call.
        /// </summary>
        void HandleUnrecoverableCanLibFailure(canStatus canStatus, string canLibFunction)
        {
            if (canStatus != canStatus.canOK)
                SignalUnrecoverableError(string.Format("Kvaser Canlib {0} failed with result {1}", canLibFunction, canStatus));
        }
    }
}
