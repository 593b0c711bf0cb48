using System;
using System.Diagnostics;
using System.IO;

namespace LECMAuxKnockRTCDC.Help
{
    /// <summary>
    /// This abstract class helps to deal with the help file.
    /// </summary>
    public abstract class HelpProvider
    {
        /// <summary>
        /// Returns a value indicating whether the help file is available or not.
        /// </summary>
        public static bool HelpIsAvailable
        {
            get
            {
                // Both checks are needed because an empty path from HelpFile must read as
                // unavailable rather than be passed to File.Exists.
                return !String.IsNullOrEmpty(HelpFile) && File.Exists(HelpFile);
            }
        }

        /// <summary>
        /// Returns the full path of the help file.
        /// </summary>
        public static string HelpFile
        {
            get
            {
                try
                {
                    // Any exception while building the path yields an empty string, which
                    // HelpIsAvailable treats as no help file.
                    return Path.Combine(BaseDirectory, "LECM Aux Platform.chm");
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Opens the help file.
        /// </summary>
        public static void OpenHelp()
        {
            // Closing first keeps at most one help process tracked, so repeated opens never leave
            // an earlier handle held.
            CloseHelp();
            mHelpProcess = Process.Start(HelpFile);
        }

        /// <summary>
        /// Closes the help file if it's open.
        /// </summary>
        public static void CloseHelp()
        {
            if (mHelpProcess != null && !mHelpProcess.HasExited)
            {
                // Kill ends the help viewer itself and Close releases this process's handle.
                mHelpProcess.Kill();
                mHelpProcess.Close();
            }
            mHelpProcess = null;
        }

        /// <summary>
        /// GetDirectoryName drops the trailing separator of the base directory, so the help file is
        /// looked for directly inside the application folder.
        /// </summary>
        private static string BaseDirectory { get { return Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory); } }

        private static Process mHelpProcess;
    }
}
