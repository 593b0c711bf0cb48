/*
 * Drives one CAN port of an Ixxat VCI adapter as a CanChannel. The constructor finds the adapter
 * by its hardware id and opens its bus access layer. It then opens a control socket and a message
 * socket on the port: the message socket feeds a Reader thread that raises MessageReceived, and a
 * writer used by Send. The line is started in FinishConstruction, either right away for a fixed
 * baud rate or later on the synchronizing object's thread once background baud detection succeeds,
 * so in auto-detect mode the line is not running when the constructor returns. Receive filters are
 * added by the protocol factory between InitLine and StartLine.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Ixxat.Vci3;
using Ixxat.Vci3.Bal;
using Ixxat.Vci3.Bal.Can;

using Trace = Obtanix.Utility.LoggingTrace;

namespace Obtanix.Can.Ixxat
{
    using ICanChannel = global::Ixxat.Vci3.Bal.Can.ICanChannel;

    internal class IxxatCANChannel : CanChannel
    {
        public IxxatCANChannel(ICanApplicationProtocolFactory applicationProtocolFactory, object adapterid, byte portNumber, BaudRateMode baudRate, ISynchronizeInvoke synchronizingObject)
            : base(synchronizingObject, applicationProtocolFactory)
        {
            _adapterId = adapterid;
            _portNumber = portNumber;

            // The bus access layer is opened inside the lookup callback and kept after the adapter
            // object itself is disposed at the end of the lookup; an unknown adapter id throws
            // ArgumentException here.
            WithAdapterDo(_adapterId, delegate(IVciDevice adapter)
                                          {
                                              _busAccessLayer = adapter.OpenBusAccessLayer();
                                          });

            _controlChannel = (ICanControl)_busAccessLayer.OpenSocket(_portNumber, typeof(ICanControl));
            _messageChannel = (ICanChannel)_busAccessLayer.OpenSocket(_portNumber, typeof(ICanChannel));

            // Both queues hold 20 messages, the same number the Reader reads per wake-up.
            _messageChannel.Initialize(ReceiveQueueSize, SendQueueSize, false);

            // Creating the Reader starts its background thread, which is already waiting for
            // messages before the line is started.
            _reader = new Reader(_messageChannel);
            _writer = _messageChannel.GetMessageWriter();

            // With auto-detection, FinishConstruction runs later through a posted callback; if
            // detection fails it never runs and the line is never started.
            if (baudRate == BaudRateMode.AutoDetection)
            {
                DetectBaudRateAsync(delegate(CanBitrate detectedRate) { FinishConstruction(detectedRate, applicationProtocolFactory); });
            }
            else
            {
                FinishConstruction(CanBitrateFrom(baudRate), applicationProtocolFactory);
            }
        }

        private void FinishConstruction(CanBitrate baudRate, ICanApplicationProtocolFactory applicationProtocolFactory)
        {
            // Accepts standard and extended identifiers and also delivers error frames, which the
            // Reader logs.
            _controlChannel.InitLine(CanOperatingModes.Standard | CanOperatingModes.Extended | CanOperatingModes.ErrFrame,
                                     baudRate);

            // The factory calls back into ReceiveFilterAllow, so filters are added after InitLine
            // and before StartLine.
            applicationProtocolFactory.ConfigureMessageFilter(this);

            // The line is started before the message socket is activated.
            _controlChannel.StartLine();
            _messageChannel.Activate();

            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} opened", Identifier));
        }

        private void DetectBaudRateAsync(Action<CanBitrate> baudRateDetected)
        {
            // Detection blocks for up to its timeout, so it runs on a thread-pool task; the
            // continuation runs whether the task succeeded or failed.
            Task.Run(() => DetectBaudRate())
                .ContinueWith(delegate(Task<CanBitrate> task)
                {
                    // If the channel was disposed while detection ran, the result is dropped and
                    // nothing is started.
                    if (IsDisposed) return;

                    // The exception from DetectBaudRate arrives wrapped in an AggregateException,
                    // so its message is taken from the inner exception.
                    if (task.IsFaulted)
                        System.Windows.Forms.MessageBox.Show(task.Exception.InnerException.Message, "Automatic Baud Rate");
                    else
                        SynchronizingObject.BeginInvoke(baudRateDetected, new object[] { task.Result });
                });
        }

        private CanBitrate DetectBaudRate()
        {
            var uniqueBaudRates = new[]
                                      {
                                          CanBitrate.Cia1000KBit,
                                          CanBitrate.Cia800KBit,
                                          CanBitrate.Cia500KBit,
                                          CanBitrate.Cia250KBit,
                                          CanBitrate.Cia125KBit,
                                          CanBitrate.Cia50KBit,
                                          CanBitrate.Cia20KBit
                                      };

            // Assume the highest baud rate since Ixxat's detection algorithm
            //   works under the premise that the detected baud rate is correct
            //   There is also concern that the algorithm that algorithm could 
            //   result in transmission of messages until the correct baud rate 
            //   is detected. Therefore, the approach of detecting from first in
            //   the list down is not desirable.
            try
            {
                const ushort timeParm = 10000;

                // DetectBaud returns an index into uniqueBaudRates, or a negative value when no
                // rate matched; for example, an index of 2 selects Cia500KBit. The list includes
                // 800, 50 and 20 kBit, which no fixed BaudRateMode maps to.
                int bestMatch = _controlChannel.DetectBaud(timeParm, uniqueBaudRates);
                if (bestMatch < 0)
                    throw new Exception("Automatic baud rate detection failed.  There may not be sufficient communication activity on the network, or the baud rate is not supported.");
                
                return uniqueBaudRates[bestMatch];
            }
            catch (VciTimeoutException)
            {
                // A timeout is reported with the same message as a failed match.
                throw new Exception("Automatic baud rate detection failed.  There may not be sufficient communication activity on the network, or the baud rate is not supported.");
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            // The reader (which stops its thread), the writer and the control socket are released
            // only when disposing and not yet disposed; base.Dispose runs in every case.
            if (!IsDisposed & disposing)
            {
                _reader.Dispose();
                _writer.Dispose();
                _controlChannel.Dispose();
            }

            base.Dispose(disposing);
        }

        public override event CanMessageReceived MessageReceived
        {
            //Here Reader object(_reader) is the Monitor connected to this channel.
            add
            {
                // After disposal, subscriptions are ignored; handlers run on the Reader's
                // background thread, not on the synchronizing object's thread.
                if (IsDisposed) return;

                _reader.MessageReceived += value;
            }

            remove
            {
                if (IsDisposed) return;

                _reader.MessageReceived -= value;
            }
        }

        public override String Identifier
        {
            // Each read looks up the device list and bus resources again, and throws if the
            // adapter or the CAN port can no longer be found.
            get { return AdapterDescription + " " + BusName; }
        }

        public override void ReceiveFilterAllow(UInt32 idPattern, UInt32 mask, Boolean isExtended)
        {
            // Pattern and mask are shifted left one bit, leaving bit 0 of both zero; for example,
            // pattern 0x123 with mask 0x7FF becomes 0x246 with 0xFFE, so bit 0 is never compared.
            _controlChannel.AddFilterIds(AsCanFilter(isExtended), idPattern << 1, mask << 1);
        }

        private static CanFilter AsCanFilter(Boolean isExtended)
        {
            return isExtended ? CanFilter.Extended : CanFilter.Standard;
        }

        public override void Send(CanIdentifier identifier, Byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");

            // DataLength is taken from the array length, and the extended flag follows the
            // identifier's size.
            var message = new CanMessage
                              {
                                  FrameType = CanMsgFrameType.Data,
                                  ExtendedFrameFormat = (identifier.Size == CanIdentifier.SizeEnum.Extended),
                                  Identifier = identifier.Value,
                                  DataLength = (byte)data.Length
                              };

            for (int Z = 0; Z < data.Length; Z++)
            {
                message[Z] = data[Z];
            }

            _writer.SendMessage(message);
        }

        public override void Clear()
        {
            // An undefined operating mode means InitLine has not run yet, for instance while baud
            // detection is pending, so there is no line to restart.
            if (_controlChannel.LineStatus.OperatingMode == CanOperatingModes.Undefined) return;

            // The message socket is deactivated around the stop and restart of the line and
            // activated again afterwards.
            _messageChannel.Deactivate();

            _controlChannel.StopLine();
            _controlChannel.StartLine();

            _messageChannel.Activate();
        }

        #region Can Baud Mapping

        private static CanBitrate CanBitrateFrom(BaudRateMode baudRateMode)
        {
            // Only four fixed rates map to a VCI rate; any other mode, including AutoDetection,
            // throws. For example, Baud_250KBit gives Cia250KBit.
            switch (baudRateMode)
            {
                case BaudRateMode.Baud_1000KBit: return CanBitrate.Cia1000KBit;
                case BaudRateMode.Baud_500KBit: return CanBitrate.Cia500KBit;
                case BaudRateMode.Baud_250KBit: return CanBitrate.Cia250KBit;
                case BaudRateMode.Baud_125KBit: return CanBitrate.Cia125KBit;
                default: throw new InvalidOperationException("No corresponding VCI baud rate");
            }
        }

        #endregion

        private string AdapterDescription
        {
            get
            {
                String adapterDescription = String.Empty;
                // A fresh device lookup runs on every read; a missing adapter throws rather than
                // leaving the empty string.
                WithAdapterDo(_adapterId, delegate(IVciDevice adapter) { adapterDescription = adapter.Description; });
                return adapterDescription;
            }
        }

        private string BusName
        {
            get
            {
                // Each resource is disposed after its check, including the matching one, after its
                // name has been read.
                foreach (IBalResource busResource in _busAccessLayer.Resources)
                {
                    using (busResource)
                    {
                        if (busResource.BusType == VciBusType.Can && busResource.BusPort == _portNumber)
                            return busResource.BusName;
                    }
                }
                throw new ArgumentException(String.Format("Failed to find CAN bus port {0}", _portNumber));
            }
        }

        private static void WithAdapterDo(object adapterId, Action<IVciDevice> action)
        {
            // Each adapter is disposed after its iteration, so the action must finish using it
            // before returning; objects it opened from the adapter, such as a bus access layer,
            // are not released by this.
            using (IVciDeviceManager manager = VciServer.GetDeviceManager())
            {
                using (IVciDeviceList adapterList = manager.GetDeviceList())
                {
                    foreach (IVciDevice adapter in adapterList)
                    {
                        using (adapter)
                        {
                            // Adapters are matched by Equals on the unique hardware id that the
                            // builder stored; the first match runs the action and ends the search.
                            if (adapter.UniqueHardwareId.Equals(adapterId))
                            {
                                action.Invoke(adapter);
                                return;
                            }
                        }
                    }

                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Failed to find adapter {0}.", adapterId));
                }
            }
        }

        private readonly ICanChannel _messageChannel;
        private IBalObject _busAccessLayer;
        private readonly ICanControl _controlChannel;

        private readonly Reader _reader;
        private readonly ICanMessageWriter _writer;

        private const int ReceiveQueueSize = 20;
        private const int SendQueueSize = 20;

        private Object _adapterId;
        private Byte _portNumber;
    }
}
