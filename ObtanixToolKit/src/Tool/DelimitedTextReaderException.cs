using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The exception thrown by <see cref="DelimitedTextReader"/> when it encounters an error.
    /// </summary>
    [Serializable]
    public class DelimitedTextReaderException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the exception with a default message.
        /// </summary>
        public DelimitedTextReaderException() : 
            this("The DelimitedTextReader encountered an error.") { }

        /// <summary>
        /// Initializes a new instance of the exception with a message.
        /// </summary>
        /// <param name="message">A textual description of the exception.</param>
        public DelimitedTextReaderException(string message) : 
            base(message) { }

        /// <summary>
        /// Initializes a new instance of the exception with a message and an inner exception.
        /// </summary>
        /// <param name="message">A textual description of the exception.</param>
        /// <param name="inner">The original exception that caused this one.</param>
        public DelimitedTextReaderException(string message, Exception inner) : 
            base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the exception with the specified serialization information and context.
        /// </summary>
        /// <param name="serializationInfo">The information necessary for serialization.</param>
        /// <param name="context">The source or destination of the serialized stream.</param>
        protected DelimitedTextReaderException(SerializationInfo serializationInfo, StreamingContext context) : 
            base(serializationInfo, context) { }
    }
}
