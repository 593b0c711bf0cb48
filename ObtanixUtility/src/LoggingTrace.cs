// Obtanix.Utility: trace output stamped with the time, written through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Obtanix.Utility
{
    public static class LoggingTrace
    {
        public static void Write(string message)
        {
            Trace.Write(message);
        }

        public static void WriteLine(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + message);
        }

        public static void WriteLine(object value)
        {
            WriteLine(value == null ? string.Empty : value.ToString());
        }
    }
}
