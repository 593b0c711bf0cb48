using System;
using System.Diagnostics;
using System.IO;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// The automation library shows tray icons and a hidden form: under Mono Windows Forms needs an X display, so
    /// one virtual display (Xvfb) is started for the test run when none is set; it ends when the test process does.
    /// </summary>
    internal static class Display
    {
        private static bool _started;

        public static void Ensure()
        {
            if (_started || Environment.OSVersion.Platform != PlatformID.Unix || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || !File.Exists("/usr/bin/Xvfb"))
                return;
            _started = true;
            string script = "Xvfb -displayfd 1 -nolisten tcp 2>/dev/null & x=$!; while kill -0 " + Process.GetCurrentProcess().Id +
                " 2>/dev/null; do sleep 1; done; kill $x; wait $x";
            var server = Process.Start(new ProcessStartInfo("sh", "-c '" + script + "'") { UseShellExecute = false, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + server.StandardOutput.ReadLine());
        }
    }
}
