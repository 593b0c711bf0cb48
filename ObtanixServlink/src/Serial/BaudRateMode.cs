/*
 * Serial baud rates, each value equal to its rate; zero selects auto-detection.
 */
namespace Obtanix.Servlink.Serial
{
    public enum BaudRateMode 
    {
        AutoDetection = 0,
        Baud_115200 = 115200,
        Baud_57600 = 57600,
        Baud_38400 = 38400,
        Baud_19200 = 19200,
        Baud_9600 = 9600,
    }
}
