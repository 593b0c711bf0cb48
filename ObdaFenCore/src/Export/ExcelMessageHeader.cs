namespace ObdaFen.Core.Export
{
    /// <summary>
    /// Value type pairing the two column headings with optional units; a default instance holds
    /// null in all four fields, which CompleteTimeHeader and CompleteDataHeader then return as
    /// null.
    /// </summary>
    public struct ExcelMessageHeader
    {
        private string mTimeHeader;
        private string mDataHeader;
        private string mTimeUnits;
        private string mDataUnits;

        /// <summary>
        /// Gets the complete time header, including units.
        /// </summary>
        public string CompleteTimeHeader
        {
            get
            {
                // Blank or whitespace-only units drop the bracket, so a heading with no units is
                // written as the bare name.
                if (string.IsNullOrWhiteSpace(TimeUnits))
                    return TimeHeader;

                // Example: TimeHeader "Time" and TimeUnits "s" give "Time [s]".
                return string.Format("{0} [{1}]", TimeHeader, TimeUnits);
            }
        }

        /// <summary>
        /// Gets the complete data header, including units.
        /// </summary>
        public string CompleteDataHeader
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DataUnits))
                    return DataHeader;

                return string.Format("{0} [{1}]", DataHeader, DataUnits);
            }
        }

        /// <summary>
        /// Gets the time header.
        /// </summary>
        public string TimeHeader
        {
            get { return mTimeHeader; }
        }

        /// <summary>
        /// Gets the data header.
        /// </summary>
        public string DataHeader
        {
            get { return mDataHeader; }
        }

        /// <summary>
        /// Gets the time units.
        /// </summary>
        public string TimeUnits
        {
            get { return mTimeUnits; }
        }

        /// <summary>
        /// Gets the data units.
        /// </summary>
        public string DataUnits
        {
            get { return mDataUnits; }
        }

        /// <summary>
        /// Constructs an <see cref="ExcelMessageHeader"/> object.
        /// </summary>
        /// <param name="timeHeader">Time column header.</param>
        /// <param name="dataHeader">Data column header.</param>
        public ExcelMessageHeader(string timeHeader, string dataHeader)
        {
            mTimeHeader = timeHeader;
            mDataHeader = dataHeader;
            // Units start as empty strings, not null, so the two-argument form always prints
            // headings without brackets.
            mTimeUnits = "";
            mDataUnits = "";
        }

        /// <summary>
        /// Constructs an <see cref="ExcelMessageHeader"/> object.
        /// </summary>
        /// <param name="timeHeader">Time column header.</param>
        /// <param name="dataHeader">Data column header.</param>
        /// <param name="timeUnits">Time column units.</param>
        /// <param name="dataUnits">Data column units.</param>
        public ExcelMessageHeader(string timeHeader, string dataHeader, string timeUnits, string dataUnits)
            : this(timeHeader, dataHeader)
        {
            // These overwrite the empty units set by the chained constructor; passing null here is
            // still treated as no units.
            mTimeUnits = timeUnits;
            mDataUnits = dataUnits;
        }
    }
}
