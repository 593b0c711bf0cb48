using System;
using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>
    /// Supplies SID documents by application identifier or specification.
    /// </summary>
    public interface ISidDocumentProvider
    {
        bool IsOneAndOnlySidProvider { get; }
        ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier);
        List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications);
        Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications);
        SidFileProperties[] GetSidFileProperties();
        ISidDocument OpenSidDocument(string sidFilePath);
        void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier);
    }
}
