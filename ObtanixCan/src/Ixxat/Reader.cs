/*
 * Pulls received frames off a VCI message reader on a dedicated background thread and raises
 * MessageReceived for each data frame. The VCI reader signals an auto-reset event when messages
 * arrive. The thread then wakes, reads a batch of up to 20, and handles each by frame type: it
 * logs error and status frames and ignores info and overrun frames. Dispose closes the event and
 * interrupts the thread, which ends the wait loop, then releases the VCI reader. Subscribers are
 * called on the reader thread.
 */
using System;
using System.Diagnostics;
using Ixxat.Vci3;
using Ixxat.Vci3.Bal.Can;
using System.Threading;

using Trace = Obtanix.Utility.LoggingTrace;

namespace Obtanix.Can.Ixxat
{
    using ICanChannel = global::Ixxat.Vci3.Bal.Can.ICanChannel;

    internal class Reader : IDisposable
    {
        private readonly AutoResetEvent _messagesAvailable = new AutoResetEvent(false);
        private readonly ICanMessageReader _canReader;

        private readonly Thread _readerThread;

        public Reader(ICanChannel canChannel)
        {
            _canReader = canChannel.GetMessageReader();
            // The VCI reader sets this event when messages arrive, and the thread below waits on
            // it.
            _canReader.AssignEvent(_messagesAvailable);

            _readerThread = new Thread(Run);
            _readerThread.Name = GetType().FullName + "_readerThread";
            _readerThread.Priority = UsualPriority;
            _readerThread.IsBackground = true;
            // The thread starts waiting as soon as the object is constructed.
            _readerThread.Start();
        }

        public void Dispose()
        {
            // Closing the event makes a pending or later WaitOne throw ObjectDisposedException,
            // and Interrupt wakes a blocked wait with ThreadInterruptedException; Run catches both
            // and the thread ends.
            _messagesAvailable.Close();
            _readerThread.Interrupt();

            // Removes all subscribers so no further frames are delivered.
            MessageReceived = null;

            _canReader.Dispose();
        }

        public event CanMessageReceived MessageReceived;

        private void Run()
        {
            try
            {
                // Errors while reading or inside a subscriber are logged, along with any inner
                // exception, and the loop keeps waiting.
                while (_messagesAvailable.WaitOne())
                {
                    try
                    {
                        ReadMessages();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e);
                        if (e.InnerException != null)
                            Trace.WriteLine(e.InnerException);
                    }
                }
            }
            catch (ThreadInterruptedException) { }
            catch (ObjectDisposedException) { }
        }

        private void ReadMessages()
        {
            // Reads at most 20 messages per wake-up; count is the number actually filled.
            CanMessage[] messages = new CanMessage[ReceiveQueueSize];
            int count = _canReader.ReadMessages(messages);

            for (int msgNum = 0; msgNum < count; msgNum++)
            {
                switch (messages[msgNum].FrameType)
                {
                    case CanMsgFrameType.Data:
                        // Priority is set per frame, so the last frame of a batch decides it: a
                        // data frame raises it to AboveNormal, and every other type lowers it to
                        // BelowNormal.
                        _readerThread.Priority = UsualPriority;
                        Dispatch(messages[msgNum]);
                        break;

                    case CanMsgFrameType.Info:
                        _readerThread.Priority = DiminishedPriority;
                        // info frame, do nothing
                        break;

                    case CanMsgFrameType.Error:
                        TraceError(messages[msgNum]);
                        _readerThread.Priority = DiminishedPriority;
                        break;

                    case CanMsgFrameType.Status:
                        Trace.WriteLine("Status message received");
                        _readerThread.Priority = DiminishedPriority;
                        break;

                    case CanMsgFrameType.TimeOverrun:
                        _readerThread.Priority = DiminishedPriority;
                        // time overrun frame, do nothing
                        break;

                    default:
                        Trace.WriteLine("Received unknown message type: " + messages[msgNum].FrameType);
                        _readerThread.Priority = DiminishedPriority;
                        break;
                }
            }
        }

        private void Dispatch(CanMessage canMsg)
        {
            // Remote transmission requests are not passed on, and with no subscribers the copy is
            // skipped.
            if (canMsg.RemoteTransmissionRequest) return;

            if (MessageReceived == null) return;

            // The frame format decides the identifier size; the timestamp is taken at dispatch
            // time on this thread, not from the frame, and the sender argument is null.
            CanIdentifier.SizeEnum idSize = canMsg.ExtendedFrameFormat ? CanIdentifier.SizeEnum.Extended : CanIdentifier.SizeEnum.Standard;
            // Copies exactly DataLength bytes, so a 3-byte frame yields a 3-byte array.
            byte[] content = new byte[canMsg.DataLength];

            for (int Z = 0; Z < content.Length; ++Z)
            {
                content[Z] = canMsg[Z];
            }

            // Observer is notified on a background thread, please dispatch into thread context
            MessageReceived(null, new ReceivedFrameInfo(new CanIdentifier(idSize, canMsg.Identifier), content, DateTime.Now));
        }

        /// <summary>
        /// Calls to this method are compiled out unless CAN_TRACE_ENABLED is defined.
        /// </summary>
        [Conditional("CAN_TRACE_ENABLED")]
        private static void TraceCanMessage(CanMessage canMsg)
        {
            Trace.Write(String.Format("{0} ID: {1:X}h Data:", DateTime.Now.TimeOfDay, canMsg.Identifier));
            TraceCanMessageData(canMsg);
        }

        private static void TraceCanMessageData(CanMessage canMsg)
        {
            for (int Z = 0; Z < canMsg.DataLength; Z++)
            {
                Trace.Write(" " + String.Format("{0:X2}", canMsg[Z]));
            }
            Trace.Write("\r\n");
        }

        [Conditional("CAN_TRACE_ENABLED")]
        private static void TraceInfo(CanMessage canMsg)
        {
            // Only the start, stop and reset info values are logged; other values are ignored.
            switch ((CanMsgInfoValue)canMsg[0])
            {
                case CanMsgInfoValue.Start:
                    Trace.WriteLine("IXXAT started...");
                    break;
                case CanMsgInfoValue.Stop:
                    Trace.WriteLine("IXXAT stopped...");
                    break;
                case CanMsgInfoValue.Reset:
                    Trace.WriteLine("IXXAT reset...");
                    break;
            }
        }
        private static void TraceError(CanMessage canMsg)
        {
            // The first data byte is shown both as the CanMsgError name and as two hex digits; a
            // value without a named member prints as a number.
            var canError = (CanMsgError)canMsg[0];
            Trace.WriteLine(String.Format("CAN controller error: {0}; Error Code = {1:X2}",
                canError.ToString(), canMsg[0]));
        }

        private const int ReceiveQueueSize = 20;

        private const ThreadPriority UsualPriority = ThreadPriority.AboveNormal;
        private const ThreadPriority DiminishedPriority = ThreadPriority.BelowNormal;
    }
}
