using System;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using canlibCLSNET;

namespace Obtanix.Can.Kvaser
{   
    /// <summary>
    /// Note that support for this CAN driver event feature is poor outside Windows.
    /// </summary>
    /// <remarks>Please see the Kvaser CANlib documentation for caveats about when the signal is triggered.</remarks>
    /// <seealso cref="WaitHandle"/>
    public class CanEvent : WaitHandle
    {
        /// <summary>
        /// Creates a WaitHandle that is signalled when one or more CAN messages have been 
        /// received. 
        /// </summary>
        /// <remarks>When the event is signalled, it means that at least one message has been received. There can be more
        /// than one message available in the receive buffer.</remarks>
        /// <param name="channelHandle">A CANlib channel handle obtained by calling <see cref="Canlib.canOpenChannel"/>.</param>
        public CanEvent(int channelHandle)
        {
            // Wraps the driver's receive notification event so that it can be used in
            // WaitHandle.WaitAny.
            int waitHandle;
            // From the Kvaser CANlib C API Function Reference, canIoCtl function:
            // When function == canIOCTL_GET_EVENT_HANDLE, buf is a pointer to a HANDLE where 
            // the driver stores the recently created notification event handle.
            Canlib.canIoCtl(channelHandle, Canlib.canIOCTL_GET_EVENTHANDLE, out waitHandle);
            // ownsHandle is false because the handle belongs to the driver, so disposing this
            // wrapper never closes it.
            SafeWaitHandle = new SafeWaitHandle(new IntPtr(waitHandle), false);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            // Detached before base disposal so that the driver-owned handle is not touched again.
            SafeWaitHandle = null;
            base.Dispose(explicitDisposing);
        }
    }
}
