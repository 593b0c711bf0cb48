/*
 * Lets callers choose a logger's time stamp mode and reset its connection time stamp.
 */
using ObdaFen.Common.Enumerations;

namespace ObdaFen.Common.Interfaces
{
    public interface IDataLogger
    {
        MotoSimTimeStampMode TimeStampMode { get; set; }

        void ResetConnectionTimeStamp();
    }
}
