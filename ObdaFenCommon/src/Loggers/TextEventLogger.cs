using ObdaFen.Common.Interfaces;
using System;

namespace ObdaFen.Common.Loggers
{
    /// <summary>
    /// Forwards text to the subscribers of WriteEvent and WriteLineEvent; it writes nowhere itself,
    /// and with no subscribers the text is dropped.
    /// </summary>
    public class TextEventLogger : ILogger, IDisposable
    {
        #region Events

        public event Action<String> WriteEvent;
        public event Action<String> WriteLineEvent;

        #endregion

        #region Properties

        /// <summary>
        /// Gets environment-specific end of line.
        /// </summary>
        public String NewLine
        {
            // Only reports Environment.NewLine; WriteLine does not append it, so ending the line
            // is left to the WriteLineEvent handler.
            get { return Environment.NewLine; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="writeEvent">Function to process the Write event.</param>
        /// <param name="writeLineEvent">Function to process the WriteLine event.</param>
        public TextEventLogger(Action<String> writeEvent = null, Action<String> writeLineEvent = null)
        {
            if(writeEvent != null)
            {
                WriteEvent += writeEvent;
            }

            if(writeLineEvent != null)
            {
                WriteLineEvent += writeLineEvent;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Write text.
        /// </summary>
        /// <param name="text">Text to write.</param>
        public void Write(String text)
        {
            // The null check is needed because invoking an event with no subscribers throws
            // NullReferenceException.
            if (WriteEvent != null)
            {
                WriteEvent(text);
            }
        }

        /// <summary>
        /// Write text.
        /// </summary>
        /// <param name="format">Format to write.</param>
        /// <param name="args">Format arguments.</param>
        public void Write(String format, params Object[] args)
        {
            // String.Format throws FormatException when placeholders do not match args. A call
            // with only a string binds to Write(String), so literal braces are kept there.
            Write(String.Format(format, args));
        }

        /// <summary>
        /// Write text and a new line.
        /// </summary>
        /// <param name="text">Text to write.</param>
        public void WriteLine(String text)
        {
            if (WriteLineEvent != null)
            {
                WriteLineEvent(text);
            }
        }

        /// <summary>
        /// Write text and a new line.
        /// </summary>
        /// <param name="format">Format to write.</param>
        /// <param name="args">Format arguments.</param>
        public void WriteLine(String format, params Object[] args)
        {
            // Same formatting rules as Write(format, args).
            WriteLine(String.Format(format, args));
        }

        /// <summary>
        /// Clean-up
        /// </summary>
        public void Dispose()
        {
            // Every handler is removed so subscribers are released; the logger stays usable, but
            // writes are dropped until new handlers are added.
            if(WriteEvent != null)
            {
                // Removing entries from the invocation list one at a time also removes a handler
                // that was added more than once.
                Delegate[] list = WriteEvent.GetInvocationList();

                if(list != null)
                {
                    foreach(Delegate d in list)
                    {
                        WriteEvent -= (Action<String>)d;
                    }
                }
            }

            if (WriteLineEvent != null)
            {
                Delegate[] list = WriteLineEvent.GetInvocationList();

                if (list != null)
                {
                    foreach (Delegate d in list)
                    {
                        WriteLineEvent -= (Action<String>)d;
                    }
                }
            }
        }

        #endregion
    }
}
