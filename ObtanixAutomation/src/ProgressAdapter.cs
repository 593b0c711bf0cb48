namespace Obtanix.Automation
{
    /// <summary>
    /// Note that event <see cref="ProgressUpdated"/> hooks into
    /// IpNetwork.ProgramDeviceXcp() and SerialNetwork.ProgramDeviceServlink().
    /// </summary>
    public class ProgressAdapter
    {
        /// <summary>
        /// Raised with the message and counts from each Progress report during a program download.
        /// </summary>
        public event ProgressUpdatedAction ProgressUpdated;

        internal System.Action<Progress> ProgressAction
        {
            get
            {
                // A new delegate is built on every read; it looks up the event at call time, so
                // handlers added after the download starts still run, and nothing is raised when
                // there are none.
                return progress => { ProgressUpdated?.Invoke(progress.Message, progress.Count, progress.TotalCount); };
            }
        }
    }
}
