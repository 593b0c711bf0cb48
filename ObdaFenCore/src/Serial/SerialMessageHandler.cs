using ObdaFen.Core.Messages;

namespace ObdaFen.Core.Serial
{
    /// <summary>
    /// Signature of handlers receiving one serial message's pid, bytes, precision, data type, sign
    /// flag and interval.
    /// </summary>
    public delegate void SerialMessageHandler(int pid, byte[] data, int precision, DataType datatype, bool isNegative, int interval);
}
