using System;
using ObdaFen.Core.CAN;

namespace ObdaFen
{
    /// <summary>
    /// Carries a received CAN frame whose identifier was registered for notification.
    /// </summary>
    public class CANNotificationEventArgs : EventArgs
    {
        public CANMessageData Message { get; private set; }

        public CANNotificationEventArgs(CANMessageData message)
        {
            Message = message;
        }
    }
}
