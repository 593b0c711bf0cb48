using System;
using System.Linq;
using System.Text;
using Obtanix.Sid;
using Obtanix.DataAccess;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    /// <summary>
    /// A complete two- or three-dimensional lookup table.
    /// </summary>
    /// <remarks>
    /// <p>
    /// In a two-dimensional lookup table, the first element of IndexArray will contain the input values,
    /// and the second element of OutputArray will contain the output values. The length of IndexArray will be 1.
    /// </p>
    /// <p>
    /// In a three-dimensional lookup table, the first element of IndexArray will contain the breakpoint values
    /// and the second element will contain the curve values. The first element of OutputArray will contain the
    /// lengths of each curve, while the second element will contain the output values.
    /// </p>
    /// </remarks>
    public class LookupTableValue : IValue
    {
        /// <summary>
        /// Immutable snapshot: fields are set once in the constructor, but the arrays themselves
        /// are shared with the caller, not copied.
        /// </summary>
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[][] _indexArray;
        private readonly IConvertible[] _outputArray;

        /// <summary>
        /// Creates a LookupTableValue containing outputArray and indexArray.
        /// </summary>
        /// <param name="timeStamp">The time the values were sent or received.</param>
        /// <param name="errorMessage">The error message associated with this set of values.</param>
        /// <param name="indexArray">An array of arrays. Each element is an table index array.</param>
        /// <param name="outputArray">An array of outputs.</param>
        public LookupTableValue(DateTime timeStamp,
                                string errorMessage,
                                IConvertible[][] indexArray,
                                IConvertible[] outputArray)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _indexArray = indexArray;
            _outputArray = outputArray;
        }

        /// <summary>
        /// Gets the time the values were sent or received.
        /// </summary>
        public DateTime TimeStamp { get { return _timeStamp; } }

        /// <summary>
        /// Gets the error message associated with this set of values.
        /// </summary>
        public string ErrorMessage { get { return _errorMessage; } }

        /// <summary>
        /// Gets an array of arrays. Each element is an table index array.
        /// </summary>
        public IConvertible[][] IndexArray { get { return _indexArray; } }

        /// <summary>
        /// Gets an array of outputs.
        /// </summary>
        public IConvertible[] OutputArray { get { return _outputArray; } }

        /// <summary>
        /// Produces every index value followed by every output value, all joined by ", "; a null
        /// array or element contributes an empty slot rather than throwing.
        /// </summary>
        public override string ToString()
        {
            // The ValueReceivedEvent calls this and would throw an exception on MonitorValue.SerializedValue.
            if (_indexArray == null)
            {
                return string.Empty;
            }

            // For index {{1,2}} and outputs {5}, the text built is "1, 2, 5, " and the trailing
            // separator is trimmed to give "1, 2, 5".
            var sb = new StringBuilder();
            foreach (var indexValues in _indexArray)
            {
                if (indexValues == null)
                {
                    sb.Append(", ");
                }
                else
                {
                    foreach (var i in indexValues)
                    {
                        if (i == null)
                        {
                            sb.Append(", ");
                        }
                        else
                        {
                            sb.Append(i.ToString() + ", ");
                        }
                    }
                }
            }
            // No null check on the outputs array: a non-null index array with a null output array
            // throws here.
            foreach (var o in _outputArray)
            {
                if (o == null)
                {
                    sb.Append(", ");
                }
                else
                {
                    sb.Append(o.ToString() + ", ");
                }
            }

            // Drops the last ", ". If nothing was appended (empty index and output arrays), Length
            // - 2 is negative and ToString throws.
            return sb.ToString(0, sb.Length - 2);
        }
    }
}
