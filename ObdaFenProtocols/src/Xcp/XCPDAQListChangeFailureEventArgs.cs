namespace ObdaFen.Protocols.Xcp
{
    using System;
    using Xcp.Interfaces;

    /// <summary>
    /// Additional information about failed DAQ list changes.
    /// </summary>
    public class XCPDAQListChangeFailureEventArgs : EventArgs
    {
        private IXCPVariable mSource;
        private DAQListChangeFailure mFailure;


        /// <summary>
        /// Gets the type of failure that occurred with the DAQ list change.
        /// </summary>
        public DAQListChangeFailure Failure { get { return mFailure; } }


        /// <summary>
        /// Gets a value indicating whether this instance has a source variable related to the failed event.
        /// </summary>
        public bool HasSource { get { return mSource != null; } }


        /// <summary>
        /// Gets the source of a failure.
        /// </summary>
        public IXCPVariable Source { get { return mSource; } }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPDAQListChangeFailureEventArgs"/> class.
        /// </summary>
        /// <param name="failure">The type of failure that occurred.</param>
        /// <param name="source">The source variable, if any.</param>
        public XCPDAQListChangeFailureEventArgs(DAQListChangeFailure failure, IXCPVariable source = null)
        {
            mFailure = failure;
            // The source is optional; null means the failure is not tied to one variable, and
            // HasSource then returns false.
            mSource = source;
        }


        /// <summary>
        /// Creates a pretty string.
        /// </summary>
        /// <returns>A pretty string.</returns>
        public override string ToString()
        {
            if (HasSource)
            {
                // Formatting a source dereferences Converter and Dimensions, so both must be
                // non-null or ToString throws. The size shown is an element count.
                return string.Format("DAQ List Change Failure: {0}\nSource: {1}\nSource Size: {2}", Failure, Source.Name, Source.Converter.Dimensions.TotalNumberOfElements);
            }

            return string.Format("DAQ List Change Failure: {0}", Failure);
        }
    }
}
