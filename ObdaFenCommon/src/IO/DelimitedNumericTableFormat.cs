namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Column layouts for delimited numeric tables; i counts series from 1, so in XYY series 2 uses
    /// columns 2 and 3.
    /// </summary>
    public enum DelimitedNumericTableFormat
    {
        /// <summary>
        /// Column 1: Time stamps where time is relative to the first row.
        /// Column 2*i: Values.
        /// </summary>
        YY,

        /// <summary>
        /// Column 2*i - 2: Time stamps where time is relative to the first row.
        /// Column 2*i - 1: Values.
        /// </summary>
        XYY,

        /// <summary>
        /// Column 2*i - 2: Time stamps where time is absolute, measured from 1970-01-01 Z.
        /// Column 2*i - 1: Values.
        /// </summary>
        XYXY
    }
}
