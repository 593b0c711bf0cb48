using System;

namespace Obtanix.Sid
{
    /// <summary>
    /// Reads a SID document from a device into a file and reports the document when finished.
    /// </summary>
    public interface ISidReader
    {
        event Action<ISidDocument> Finished;
        void Read(string sidFilePath);
    }
}
