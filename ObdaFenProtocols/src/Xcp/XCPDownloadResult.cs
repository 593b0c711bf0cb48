namespace ObdaFen.Protocols.Xcp
{
    using Xcp.Interfaces;

    /// <summary>
    /// contains the result of a XCP variable download request.
    /// </summary>
    public sealed class XCPDownloadResult
    {
        /// <summary>
        /// Gets the variable this object refers to.
        /// </summary>
        public IXCPVariable Variable { get; private set; }

        /// <summary>
        /// Gets the value that was being downloaded.
        /// </summary>
        public System.IConvertible Value { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the download was successful.
        /// </summary>
        public bool WasSuccessful { get; private set; }

        /// <summary>
        /// Gets the number of bytes transferred during this operation.
        /// </summary>
        public int NumberOfBytesTransferred { get; private set; }

        /// <summary>
        /// Gets the error code from the device.
        /// </summary>
        public XCP_ERROR_CODES ErrorCode { get; private set; }

        /// <summary>
        /// Gets the error text, if any, from the device.
        /// </summary>
        public string ErrorText { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="XCPDownloadResult"/> class.
        /// </summary>
        /// <param name="variable">The variable this object refers to.</param>
        /// <param name="value">The value that was being downloaded.</param>
        /// <param name="numberOfBytesTransferred">The number of bytes transferred during this operation.</param>
        public XCPDownloadResult(IXCPVariable variable, System.IConvertible value, int numberOfBytesTransferred)
        {
            // Success result: ErrorCode still holds ERR_GENERIC here, so callers must test
            // WasSuccessful rather than ErrorCode.
            Variable = variable;
            Value = value;
            NumberOfBytesTransferred = numberOfBytesTransferred;
            WasSuccessful = true;
            ErrorCode = XCP_ERROR_CODES.ERR_GENERIC;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="XCPDownloadResult"/> class.
        /// </summary>
        /// <param name="variable">The variable this object refers to.</param>
        /// <param name="value">The value that was being downloaded.</param>
        /// <param name="errorCode">The error code from the device.</param>
        /// <param name="errorText">The error text, if any, from the device.</param>
        public XCPDownloadResult(IXCPVariable variable, System.IConvertible value, XCP_ERROR_CODES errorCode, string errorText = null)
        {
            // Failure result: it always reports zero bytes transferred, whatever was sent before
            // the error.
            Variable = variable;
            Value = value;
            NumberOfBytesTransferred = 0;
            WasSuccessful = false;
            ErrorCode = errorCode;
            // ErrorText is never null, so callers can use it without a null check.
            ErrorText = errorText ?? string.Empty;
        }
    }
}
