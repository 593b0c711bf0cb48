/*
 * Forwards diagnostics to System.Diagnostics.Trace. WriteLine tags each line with the "CanOpen"
 * category, and Write passes text without a category. Calls to Trace inside this namespace resolve
 * here.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.CanOpen
{
    [ExcludeFromCodeCoverage]
    internal static class Trace
    {
        private const string TraceCategory = "CanOpen";

        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, TraceCategory);
        }

        public static void WriteLine(object obj)
        {
            System.Diagnostics.Trace.WriteLine(obj, TraceCategory);
        }

        public static void Write(string message)
        {
            System.Diagnostics.Trace.Write(message);
        }
    }
}
