using System;
using System.IO;
using System.Reflection;

namespace ObdaFen.Core.Utility
{
    /// <summary>
    /// Debug utility class gives helper methods for debugging information.
    /// </summary>
    public class Debug : IDisposable
    {
        #region Private Members

        //  Stream writer variables
        private TextWriter mTextWriter;
        private bool mWasClosed;

        //  Debug file information
        private string mFilePath;

        #endregion

        #region Public Properties

        /// <summary>
        /// Size of the file in MB
        /// </summary>
        public string FileSizeMB
        {
            get
            {
                //  Try convert size to MB, these will 
                //  be the returned results if possible
                try
                {
                    // Size is in decimal megabytes, e.g. 2,500,000 bytes gives "2.5 MB", formatted
                    // with the current culture.
                    double bytes = new FileInfo(mFilePath).Length / Math.Pow(10.0, 6.0);
                    return bytes.ToString() + " MB";
                }
                catch
                {
                    // Any failure reading the file, such as it not existing yet, gives "N/A"
                    // instead of throwing.
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// File path to debug file
        /// </summary>
        public string Path
        {
            get { return mFilePath; }
        }

        /// <summary>
        /// Whether or not the debug file still open.
        /// </summary>
        public bool IsOpen
        {
            get { return !mWasClosed; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Debug class constructor
        /// </summary>
        public Debug()
        {
            //  Get the executing path and append the debug file to the working directory
            mFilePath = Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "");
            // Drops everything from the last "/" and adds Debug.txt, e.g. "C:/App/bin/Tool.exe"
            // becomes "C:/App/bin/Debug.txt".
            mFilePath = mFilePath.Remove(mFilePath.LastIndexOf("/"), mFilePath.Length - mFilePath.LastIndexOf("/")) + "/Debug.txt";

            //  Create a new text file and set the flags to indicate that 
            //  the file has not been closed yet.  Also write a header to the debug file
            mTextWriter = File.CreateText(mFilePath);
            // mWasClosed is still false by default here, so the header passes the availability
            // check.
            WriterHeader();
            mWasClosed = false;
        }
        /// <summary>
        /// Leaves the writer untouched, because its underlying stream may already have been
        /// finalized; it only marks the writer unavailable.
        /// </summary>
        ~Debug()
        {
            mWasClosed = true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes a string to debug file
        /// </summary>
        /// <param name="text">String to write</param>
        public void WriteLine(string text)
        {
            // After Close or Dispose, text is silently dropped.
            if (IsWriterAvailable)
            {
                //  Write the time of the debug statement then write 
                //  the given string to the debug file
                WriteTime();
                mTextWriter.WriteLine(text);
            }
        }

        /// <summary>
        /// Each call writes its own time stamp, so consecutive Write calls put several stamps on
        /// one line.
        /// </summary>
        public void Write(string text)
        {
            if (IsWriterAvailable)
            {
                WriteTime();
                mTextWriter.Write(text);
            }
        }

        /// <summary>
        /// Closes the debug file
        /// </summary>
        public void Close()
        {
            // Calling Close again does nothing because the flag is already set.
            if (IsWriterAvailable)
            {
                mTextWriter.Close();
                mWasClosed = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the header to the debug file
        /// </summary>
        private void WriterHeader()
        {
            //  Write info such as the page header, date and 
            //  time to the debug text file
            if (IsWriterAvailable)
                mTextWriter.WriteLine(string.Format("ObdaFen Debug\n{0} - {1}\n\n",
                    DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
        }

        /// <summary>
        /// Writes the time to the file
        /// </summary>
        private void WriteTime()
        {
            //  Get the current time and use it as a time stamp
            DateTime current = DateTime.Now;
            // Uses a 24-hour clock, e.g. "09:05:03:007 - ".
            mTextWriter.Write(
                string.Format(
                    "{0:00}:{1:00}:{2:00}:{3:000} - ",
                    current.Hour,
                    current.Minute,
                    current.Second,
                    current.Millisecond
                )
            );
        }

        /// <summary>
        /// Indicates whether or not the writer is available to write
        /// data to the file
        /// </summary>
        private bool IsWriterAvailable
        {
            get
            {
                return (mTextWriter != null) && (!mWasClosed);
            }
        }

        /// <summary>
        /// Clean up the resources used by this class
        /// </summary>
        public void Dispose()
        {
            // Shares the flag with Close, so calling either after the other does nothing.
            if (IsWriterAvailable)
            {
                mTextWriter.Close();
                mTextWriter.Dispose();
                mWasClosed = true;
            }
        }

        #endregion
    }

}
