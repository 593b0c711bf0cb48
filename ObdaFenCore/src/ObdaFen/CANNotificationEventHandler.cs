using System.Linq;
using ObdaFen.Core.CAN;

namespace ObdaFen
{
    /// <summary>
    /// Event handler to receive CAN notifications from hardware
    /// </summary>
    public delegate void CANNotificationEventHandler(object sender, CANNotificationEventArgs args);
}
