namespace Obtanix.Automation
{
    /// <summary>
    /// Describes the progress of a file transfer.
    /// </summary>
    public struct Progress
    {
        public string Message;
        /// <summary>
        /// Count of items transferred so far, measured against TotalCount.
        /// </summary>
        public int Count;
        public int TotalCount;

        public override string ToString()
        {
            return Message;
        }
    }
}
