/*
 * Reads a delimited CAN log text file into an in-memory queue of CANMessageTextRow objects and
 * exposes them for enumeration and data binding. The constructor opens the file, and Start must
 * then be called to read every line into the buffer. The column setters push their index into
 * every row already buffered and raise PropertyChanged, so a setting made before Start reaches no
 * row. Dispose empties the buffer and closes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Stateful CAN log file reader.
    /// </summary>
    public sealed class CANMessageTextReader : IDisposable, IEnumerable<CANMessageTextRow>, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as TextReader.Null and is set back to it by Dispose; Dispose compares against
        /// that value to decide whether a file is still open.
        /// </summary>
        private TextReader mTextReader;
        /// <summary>
        /// Calling the constructor with no delimiters passes an empty array, not null, so the
        /// default set is used only when null is passed explicitly; String.Split treats an empty
        /// separator array as splitting on white-space.
        /// </summary>
        private Char[] mDelimiters;
        /// <summary>
        /// Holds every row read by Start, in file order; RowCount and both enumerators read it
        /// directly.
        /// </summary>
        private Queue<CANMessageTextRow> mBuffer;

        private Int32 mTimestampColumn;
        private Int32 mIdentifierColumn;
        private Int32 mIdentifierTypeColumn;
        /// <summary>
        /// Null means there is no DLC column; the setter hands rows -1 in that case.
        /// </summary>
        private Nullable<Int32> mDlcColumn;
        private Int32 mDataColumn;
        private Boolean mIsDeltaTimestamp;

        /// <summary>
        /// Gets the file name that was provided in the ctor.
        /// </summary>
        public String FileName { get; private set; }

        /// <summary>
        /// Gets the number of valid rows parsed from the CAN file.
        /// </summary>
        public Int32 RowCount { get { return mBuffer.Count; } }

        /// <summary>
        /// Gets and sets the column number (zero index based) for the timestamp.
        /// </summary>
        public Int32 TimestampColumn
        {
            get { return mTimestampColumn; }
            set
            {
                mTimestampColumn = value;
                // Re-targets rows that are already buffered, so the index can be changed after
                // Start without reading the file again.
                foreach (CANMessageTextRow row in mBuffer)
                {
                    row.TimestampColumn = value;
                }

                // Raised after the rows are updated, so a handler that reads the rows sees the new
                // index.
                UpdateProperty("TimestampColumn");
            }
        }

        public Boolean IsDeltaTimestamp
        {
            get { return mIsDeltaTimestamp; }
            set
            {
                mIsDeltaTimestamp = value;
                foreach (CANMessageTextRow row in mBuffer)
                {
                }
                UpdateProperty("IsDeltaTimestamp");
            }
        }

        public Int32 IdentifierColumn
        {
            get { return mIdentifierColumn; }
            set
            {
                mIdentifierColumn = value;
                foreach (CANMessageTextRow row in mBuffer)
                {
                    row.IdentifierColumn = value;
                }

                UpdateProperty("IdentifierColumn");
            }
        }

        public Int32 IdentifierTypeColumn
        {
            get { return mIdentifierTypeColumn; }
            set
            {
                mIdentifierTypeColumn = value;
                foreach (CANMessageTextRow row in mBuffer)
                {
                    row.IdentifierTypeColumn = value;
                }

                UpdateProperty("IdentifierTypeColumn");
            }
        }

        public Nullable<Int32> DlcColumn
        {
            get { return mDlcColumn; }
            set
            {
                mDlcColumn = value;
                foreach (CANMessageTextRow row in mBuffer)
                {
                    // Rows take a plain Int32, so null becomes -1; e.g. DlcColumn = null gives
                    // every row DlcColumn -1.
                    row.DlcColumn = (value.HasValue ? value.Value : -1);
                }

                UpdateProperty("DlcColumn");
            }
        }

        public Int32 DataColumn
        {
            get { return mDataColumn; }
            set
            {
                mDataColumn = value;
                foreach (CANMessageTextRow row in mBuffer)
                {
                    row.DataColumn = value;
                }

                UpdateProperty("DataColumn");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">CAN log file name.</param>
        /// <param name="delimiters">Delimiters to parse the CAN log file.</param>
        public CANMessageTextReader(String fileName, params Char[] delimiters)
        {
            // Assigned before the checks so the field already holds its "no file" value if a check
            // throws.
            mTextReader = TextReader.Null;

            // Both checks run before any file handle exists, so a failed check leaves nothing to
            // dispose.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("File name must not be null or empty!");
            }
            else if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Failed to locate file!", fileName);
            }
            else
            {
                // The handle stays open until Dispose; Start reads from it without reopening the
                // file.
                mTextReader = File.OpenText(fileName);
            }

            mDelimiters = delimiters ?? new Char[] { ' ', '\t', ',' };
            mBuffer = new Queue<CANMessageTextRow>();
        }

        private void UpdateColumns()
        {
        }

        /// <summary>
        /// Opens the file for reading and buffers all rows.
        /// </summary>
        /// <returns>Indicates whether or not the file contained data.</returns>
        public Boolean Start()
        {
            // Peek returns -1 at end of stream, which ends the loop; the loop also ends when the
            // next character is a NUL (code 0).
            while (mTextReader.Peek() > 0)
            {
                // Trimming first keeps leading and trailing blanks from producing empty first or
                // last fields; repeated delimiters inside the line still give empty fields, e.g.
                // "1.0  7E8" split on space yields three fields with an empty middle one.
                String data = mTextReader.ReadLine().Trim();
                String[] rowData = data.Split(mDelimiters);
                // When the character after this line is a NUL, the line just read is not buffered
                // and reading stops; the final line of a file is still kept because Peek then
                // returns -1.
                if (mTextReader.Peek() == 0)
                {
                    break;
                }

                // No line is filtered here; a blank line becomes a row built from one empty field.
                mBuffer.Enqueue(new CANMessageTextRow(rowData));
            }

            // A second call continues from where the reader stopped, so on an exhausted file it
            // buffers nothing but still returns true if the first call buffered rows.
            if (mBuffer.Count > 0)
            {
                // RowCount has no setter of its own, so its change is announced here.
                UpdateProperty("RowCount");
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing once the reader is back to TextReader.Null; afterwards
            // RowCount is 0 and enumeration yields nothing.
            if (mTextReader != TextReader.Null)
            {
                mBuffer.Clear();
                // Releases the queue's backing array rather than only emptying it.
                mBuffer.TrimExcess();

                mTextReader.Dispose();
                mTextReader = TextReader.Null;
            }
        }

        #region IEnumerable<CANMessageTextRow> Implementation

        /// <summary>
        /// Gets an enumerator for iterating over individual messages.
        /// </summary>
        /// <returns>Enumerator.</returns>
        public IEnumerator<CANMessageTextRow> GetEnumerator()
        {
            // Hands out the queue's own enumerator, so calling Start or Dispose while enumerating
            // makes MoveNext throw InvalidOperationException.
            return mBuffer.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mBuffer.GetEnumerator();
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void UpdateProperty(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
