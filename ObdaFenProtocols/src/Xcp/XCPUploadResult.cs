using ObdaFen.Protocols.Xcp.Interfaces;
using System;
using System.Linq;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Pairs a variable with the value read from the device or the error it reported. HasError
    /// looks only at Error, so a result built with both a value and an error still counts as
    /// failed.
    /// </summary>
    public sealed class XCPUploadResult
    {
        /// <summary>
        /// Gets the variable which was fetched by the device.
        /// </summary>
        /// <value>
        /// The variable which was fetched by the device.
        /// </value>
        public IXCPVariable Variable
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the value fetched from the device for this variable.
        /// </summary>
        /// <value>
        /// The value fetched from the device.
        /// </value>
        public IConvertible Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error message that was fetched from the device for this variable.
        /// </summary>
        /// <value>
        /// The error message fetched from the device.
        /// </value>
        public string Error
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the result returned by the device report an error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the result reported an error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError
        {
            // A null or empty error string counts as success.
            get { return !String.IsNullOrEmpty(Error); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPUploadResult"/> class.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="value">The value.</param>
        /// <param name="error">The error.</param>
        public XCPUploadResult(IXCPVariable variable, IConvertible value, string error = null)
        {
            Variable = variable;
            Value = value;
            Error = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPUploadResult"/> class.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="error">The error.</param>
        public XCPUploadResult(IXCPVariable variable, string error)
        {
            Variable = variable;
            // Value stays null for a failed read, so callers must check HasError before converting
            // Value.
            Value = null;
            Error = error;
        }
    }
}
