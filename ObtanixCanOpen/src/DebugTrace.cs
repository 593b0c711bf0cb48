/*
 * Thin tracing calls forwarded to this namespace's Trace class, which tags lines with the
 * "CanOpen" category. Callers compiled without the CAN_TRACE_ENABLED symbol drop these calls,
 * argument evaluation included.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.CanOpen
{
    [ExcludeFromCodeCoverage]
    internal static class DebugTrace
    {
        [Conditional("CAN_TRACE_ENABLED")]
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        [Conditional("CAN_TRACE_ENABLED")]
        public static void WriteLine(object obj)
        {
            Trace.WriteLine(obj);
        }

        [Conditional("CAN_TRACE_ENABLED")]
        public static void Write(string message)
        {
            Trace.Write(message);
        }
    }
}
