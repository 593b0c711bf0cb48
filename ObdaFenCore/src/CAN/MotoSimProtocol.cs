/*
 * Byte-backed MotoSim command and response codes, so each value casts straight to a single byte.
 */
namespace ObdaFen.Core.CAN
{
    public enum MotoSimCommands : byte
    {
        DISABLE_ALL = 0,
        ENABLE_ALL = 1,
        DISABLE_IDENTIFIER = 2,
        ENABLE_IDENTIFIER = 3,
        CHANGE_INTERVAL = 4,
        REQUEST_CPUIDLE = 5,
        REQUEST_FOREGROUND_STACK_FREE = 6, 
        REQUEST_BACKGROUND_STACK_FREE = 7,
        REQUEST_INTERRUPT_STACK_FREE = 8, 
        REQUEST_HEAP_USED = 9
    }

    public enum MotoSimResponses : byte
    {
        SUCCESS = 0,
        INVALID_IDENTIFIER = 1,
        INVALID_COMMAND = 2,
        INVALID_MDS = 3,
        INVALID_DATA = 4,
        INVALID_RESPONSE = 5,
        /// <summary>
        /// TIMEOUT sits at 0xFF, the top of the byte range, well apart from the consecutive codes 0
        /// to 5.
        /// </summary>
        TIMEOUT = 0xFF
    }
}
