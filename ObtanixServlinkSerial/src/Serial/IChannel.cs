using System;
using System.IO;

namespace Obtanix.Servlink.Serial
{
    public interface IChannel
    {
        /// <summary>
        /// The argument is the number of bytes available.
        /// </summary>
        event Action<int> DataAvailable;
		event Action<String> DiagnosticEventOccurred;
        Stream Output { get; }
        /// <summary>
        /// Close the channel; note that this does not call AbortPendingIo().
        /// </summary>
        void Close();
        /// <summary>
        /// Abort any outstanding/pending I/O requests. IMPORTANT: May throw a SerialChannel.SerialException if unexpected problem occurs!
        /// </summary>
        void AbortPendingIo();
    }
}
