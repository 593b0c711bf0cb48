using System.Linq;
using System.Text;
using System.IO;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// A stream reader for XCP .a2l/.a2ls file. Contains information on the line number.
    /// </summary>
    internal sealed class A2LStreamReader : StreamReader
    {
        private long mLineNumber;

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        public long LineNumber
        {
            get
            {
                return this.mLineNumber;
            }
            private set
            {
                this.mLineNumber = value;
            }
        }

        /// <summary>
        /// Creates an instance of A2LStreamReader.
        /// </summary>
        /// <param name="filename">The full name of the file to read.</param>
        public A2LStreamReader(string filename)
            : base(filename, Encoding.UTF8)
        {
            // 0 means no line has been read yet.
            this.mLineNumber = 0;
        }

        /// <summary>
        /// Reads a line of characters from the current file and increments the line number.
        /// </summary>
        public override string ReadLine()
        {
            // Counted before reading, so LineNumber is 1-based and names the line just returned.
            // It also increments when end of stream yields null, and the other Read methods leave
            // it unchanged.
            this.mLineNumber += 1;
            return base.ReadLine();
        }
    }
}
