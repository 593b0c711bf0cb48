/*
 * Locates, opens and caches SID documents from a list of search directories, with a repository
 * directory first. Callers ask for documents by identifier or by specification, and those lookups
 * check the cache dictionary first. A cached entry counts only while its file exists, keeps its
 * last-write time and sits in a directory still searched; otherwise the directories are scanned in
 * order. Documents opened through OpenSidDocument are validated against their file name and
 * cached, and scans that reject one remove and dispose it again. Documents read from a device are
 * cached against their repository path when the reader finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    public class SidFileStore : ISidDocumentProvider, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Kept as given; the SidRepositoryDirectory property turns null or empty into an empty
        /// string and creates the directory on first use.
        /// </summary>
        private string _sidRepositoryDirectory;
        /// <summary>
        /// Explicit search directories; when null or empty, SidPaths builds the list from
        /// application properties instead.
        /// </summary>
        private string[] _sidFilePaths;
        /// <summary>
        /// Maps each opened document to the file path and last-write time captured when it was
        /// added.
        /// </summary>
        private readonly Dictionary<ISidDocument, CachedSidFileProperties> _sidDocuments = new Dictionary<ISidDocument, CachedSidFileProperties>();
        #endregion

        #region Constructors

        public SidFileStore(string sidRepositoryDirectory)
        {
            _sidRepositoryDirectory = sidRepositoryDirectory;
        }

        public SidFileStore(string sidRepositoryDirectory, string[] sidFilePaths) : this(sidRepositoryDirectory)
        {
            _sidFilePaths = sidFilePaths;
        }

        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // Only empties the cache dictionary; the cached documents are not disposed by this
            // call.
            _sidDocuments.Clear();
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// If not specified, the SID path list will be composed from ApplicationProperties.Singleton.SidFileDirectories.
        /// The SID repository will be searched first.
        /// </summary>
        private string[] SidPaths
        {
            get
            {
                // The list is rebuilt on every read when no explicit paths were given, so changes
                // to the configured directories take effect on the next lookup.
                if (_sidFilePaths == null || _sidFilePaths.Length == 0)
                {
                    return BuildSidPaths();
                }
                return _sidFilePaths;
            }
        }

        private string[] BuildSidPaths()
        {
            string[] sidPaths; 

            // The repository goes into slot 0, so the array gets an extra slot only when the
            // configured list doesn't already hold it. Example: repository R with configured [A,
            // R] gives [R, A]; with [A, B] it gives [R, A, B].
            if (ApplicationProperties.Singleton.SidFileDirectories.Contains(SidRepositoryDirectory))
            {
                sidPaths = new string[ApplicationProperties.Singleton.SidFileDirectories.Count];
            }
            else
            {
                sidPaths = new string[ApplicationProperties.Singleton.SidFileDirectories.Count + 1];
            }

            sidPaths[0] = SidRepositoryDirectory;

            // Configured entries fill slots from 1 on in their own order, skipping the one equal
            // to the repository by case-sensitive string comparison.
            int index = 1;
            foreach (string sidDirectory in ApplicationProperties.Singleton.SidFileDirectories)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (!SidRepositoryDirectory.Equals(sidDirectory))
                {
                    sidPaths.SetValue(sidDirectory, index++);
                }
            }

            return sidPaths;
        }

        private string SidRepositoryDirectory
        {
            get
            {
                // With no repository configured this yields an empty string, which
                // GetSidRepositoryPath and SidReadFinished treat as no repository.
                if (String.IsNullOrEmpty(_sidRepositoryDirectory))
                {
                    return String.Empty;
                }

                // Reading the property creates the directory if it is missing, so every lookup
                // that touches it has this side effect and can throw if the path cannot be
                // created.
                if (!Directory.Exists(_sidRepositoryDirectory))
                {
                    Directory.CreateDirectory(_sidRepositoryDirectory);
                }
                return _sidRepositoryDirectory;
            }
        }

        #endregion

        #region Shared Helper Functions
        private string GetSidRepositoryPath(ApplicationIdentifier sidIdentifier)
        {
            // Empty when no repository is set; otherwise the repository path joined to the
            // identifier's file name with a backslash.
            if (SidRepositoryDirectory == String.Empty)
            {
                return String.Empty;
            }
            return SidRepositoryDirectory + @"\" + sidIdentifier.AsFilename;
        }
        private void ValidateSidFile(ISidDocument sidDocument, string sidFilePath)
        {
            // The identifier rebuilt from the file name and extension must equal the one inside
            // the document, so a renamed file fails here with FormatException.
            if (!ApplicationIdentifier.CreateFromSidFile(Path.GetFileNameWithoutExtension(sidFilePath), Path.GetExtension(sidFilePath)).Equals(sidDocument.Identifier))
            {
                throw new FormatException("Invalid SID file. SID identifier does not match SID file name.");
            }
        }
        private string[] GetSidFileNames(string directory)
        {
            // Null or empty directories, and directories that don't exist, yield an empty array
            // rather than an error.
            if (String.IsNullOrEmpty(directory))
            {
                return new string[0];
            }
            var sidDirectory = new DirectoryInfo(directory);
            var sidFiles = new List<string>();
            if (sidDirectory.Exists)
            {
                try
                {
                    // Only the top level is listed, and the extension test ignores case, so .sid
                    // and .SID files are both taken.
                    foreach (FileInfo sidFile in sidDirectory.GetFiles())
                    {
                        if (sidFile.Extension.ToLower().Equals(".sid"))
                        {
                            sidFiles.Add(sidFile.FullName);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A listing error is traced, and the names gathered before it are still
                    // returned.
                    Trace.WriteLine("Error accessing Sid files in '" + directory + "'.  " + e.Message, "SidFinder.GetSidFiles");
                }
            }

            return sidFiles.ToArray();
        }
        private SidFileProperties GetSidFileProperties(string sidFileName)
        {
            var sidIdentifier = new SidFileProperties();
            // The document is opened directly rather than through OpenSidDocument, so listing
            // properties never fills the cache, and the using block disposes it once the fields
            // are copied.
            try
            {
                using (ISidDocument sidDocument = CreateSidDocument(sidFileName))
                {
                    ValidateSidFile(sidDocument, sidFileName);
                    // Location holds the fixed repository label when the file's directory equals
                    // the repository path exactly, and the full file path otherwise.
                    sidIdentifier = new SidFileProperties
                    {
                        Identifier = sidDocument.Identifier,
                        Location = Path.GetDirectoryName(sidFileName).Equals(SidRepositoryDirectory) ? "Sid File Repository" : sidFileName,
                        Specification = sidDocument.Specification,
                        Description = sidDocument.ApplicationDescription,
                        FileName = sidFileName,
                        SecurityDllPath = sidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure, including a name mismatch from ValidateSidFile, is traced and the
                // default properties are returned; the public overload skips results whose
                // Identifier is null.
                Trace.WriteLine(String.Format("SidFileStore: Unable to open SID file {0}: {1}", sidFileName, e.Message));
            }
            return sidIdentifier;
        }

        private ISidDocument CreateSidDocument(string sidFileName)
        {
            Trace.WriteLine(String.Format("Opening SID file {0}", sidFileName));
            return new SidDocument(sidFileName);
        }

        #endregion

        #region Helper Functions (look for SID Files in cache)
        private delegate bool SidEqualsDelegate(ISidDocument sidDocument, object comparison);

        /// <summary>
        /// Returns the first cached document the predicate accepts while its cache entry is still
        /// valid. A match whose file changed, vanished or left the search paths ends the scan and
        /// is removed. Null is then returned so the caller reopens the file from disk.
        /// </summary>
        private ISidDocument GetCachedSidDocument(SidEqualsDelegate sidEquals, object comparison)
        {
            ISidDocument documentInCache = null;
            foreach (ISidDocument sidDocumentInCache in _sidDocuments.Keys)
            {
                if (sidEquals(sidDocumentInCache, comparison))
                {
                    if (!_sidDocuments[sidDocumentInCache].IsValid(new List<string>(SidPaths)))
                    {
                        // The file has changed.  Open the new one. 
                        documentInCache = sidDocumentInCache;
                        break;
                    }
                    Trace.WriteLine("Found cached SID document:  " + sidDocumentInCache.Identifier);
                    return sidDocumentInCache;
                }
            }
            // Removal happens after the loop because changing a Dictionary while enumerating its
            // keys makes the enumerator throw.
            if (documentInCache != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                _sidDocuments.Remove(documentInCache);
                Trace.WriteLine("Cached SID document changed:  " + documentInCache.Identifier + "; Reloading");
            }
            else
            {
                Trace.WriteLine("Did not find cached SID document for:  " + comparison);
            }
            return null;
        }

        #region Private utility classes
        /// <summary>
        /// Snapshot of a cached document's file: its path and the last-write time at the moment of
        /// caching.
        /// </summary>
        private class CachedSidFileProperties
        {
            private readonly string _fileName;
            private readonly DateTime _creationTime;

            public CachedSidFileProperties(string fileName)
            {
                _fileName = fileName;
                _creationTime = File.GetLastWriteTime(fileName);
            }

            /// <summary>
            /// All three must hold: the file still exists, its last-write time is unchanged, and
            /// its directory is exactly one of the current search paths.
            /// </summary>
            public bool IsValid(List<string> sidPaths)
            {
                return File.Exists(_fileName) && _creationTime.Equals(File.GetLastWriteTime(_fileName)) && sidPaths.Contains(Path.GetDirectoryName(_fileName));
            }
        }
        #endregion

        #region Compare Predicates
        private bool SidIdEquals(ISidDocument sidDocument, object comparison)
        {
            // GetSidDocument passes the ApplicationIdentifier as the comparison.
            return sidDocument.Identifier.Equals(comparison);
        }
        private bool SpecEquals(ISidDocument sidDocument, object comparison)
        {
            // Expects a string comparison; the cast throws for any other type.
            return sidDocument.Specification.Equals((string)comparison);
        }
        #endregion


        /// <summary>
        /// Opens every listed file through OpenSidDocument, which caches it, and keeps those whose
        /// specification equals any requested one, keyed by full file path. Files that match
        /// nothing are taken back out of the cache and disposed. Any exception for a file, such as
        /// a name mismatch, is swallowed so the rest of the directory is still scanned.
        /// </summary>
        private Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] sidFileNames, string[] specifications)
        {
            var compatibleSidDocuments = new Dictionary<string, ISidDocument>();
            foreach (string sidFileName in sidFileNames)
            {
                try
                {
                    ISidDocument sidDocument = OpenSidDocument(sidFileName);
                    foreach (string specification in specifications)
                    {
                        if (sidDocument.Specification == specification)
                        {
                            compatibleSidDocuments.Add(sidFileName, sidDocument);
                        }
                    }
                    if (!compatibleSidDocuments.ContainsKey(sidFileName))
                    {
                        _sidDocuments.Remove(sidDocument);
                        sidDocument.Dispose();
                    }
                }
                catch (Exception)
                {
                }
            }
            return compatibleSidDocuments;
        }

        /// <summary>
        /// Returns the first file in listing order whose specification matches and leaves it
        /// cached; each non-matching file opened on the way is uncached and disposed. Per-file
        /// failures are swallowed, and null means no file matched.
        /// </summary>
        private ISidDocument GetFirstCompatibleSidDocument(string[] sidFileNames, string specification)
        {
            foreach (string sidFileName in sidFileNames)
            {
                try
                {
                    ISidDocument sidDocument = OpenSidDocument(sidFileName);
                    if (sidDocument.Specification == specification)
                    {
                        return sidDocument;
                    }
                    _sidDocuments.Remove(sidDocument);
                    sidDocument.Dispose();
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        #endregion

        #region ISidDocumentProvider Members

        public bool IsOneAndOnlySidProvider
        {
            get { return false; }
        }

        /// <summary>
        /// Throws FormatException when the identifier doesn't match the file name, before anything
        /// is cached. A document already present as a key keeps its earlier cache entry and
        /// timestamp.
        /// </summary>
        public ISidDocument OpenSidDocument(string sidFilePath)
        {
            ISidDocument sidDocument = CreateSidDocument(sidFilePath);
            ValidateSidFile(sidDocument, sidFilePath);

            if (!_sidDocuments.ContainsKey(sidDocument))
            {
                _sidDocuments.Add(sidDocument, new CachedSidFileProperties(sidFilePath));
            }

            return sidDocument;
        }

        /// <summary>
        /// Scans every search directory for .sid files and returns properties only for files that
        /// opened and passed validation; none of these documents is cached.
        /// </summary>
        public SidFileProperties[] GetSidFileProperties()
        {
            var sidFiles = new List<SidFileProperties>();
            foreach (string path in SidPaths)
            {
                foreach (string sidFileName in GetSidFileNames(path))
                {
                    SidFileProperties sidFileProperties = GetSidFileProperties(sidFileName);
                    if (sidFileProperties.Identifier != null)
                    {
                        sidFiles.Add(sidFileProperties);
                    }
                }
            }
            return sidFiles.ToArray();
        }

        public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier)
        {
            // A valid cached document is returned without touching the file system.
            ISidDocument retDoc = GetCachedSidDocument(SidIdEquals, sidIdentifier);
            if (retDoc != null)
            {
                return retDoc;
            }

            string sidFileName = sidIdentifier.AsFilename;

            Trace.WriteLine("Looking for SID document on the file system:  " + sidFileName);

            // Directories are probed in order for the identifier's file name, so with built paths
            // a copy in the repository takes precedence; null means no directory holds it.
            foreach (string basePath in SidPaths)
            {
                string sidPath = basePath + "\\" + sidFileName;
                if (File.Exists(sidPath))
                {
                    Trace.WriteLine("Found SID document:  " + sidPath);
                    return OpenSidDocument(sidPath);
                }
            }

            Trace.WriteLine("Did not find requested SID document.");

            return null;
        }

        /// <summary>
        /// Ignores the cache and opens every .sid file in every search directory, merging the
        /// per-directory results keyed by full path.
        /// </summary>
        public Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications)
        {
            var retDocs = new Dictionary<string, ISidDocument>();

            foreach (string basePath in SidPaths)
            {
                Dictionary<string, ISidDocument> docs = GetAllCompatibleSidDocuments(GetSidFileNames(basePath), specifications);
                if (docs.Count != 0)
                {
                    foreach (var kv in docs)
                    {
                        retDocs.Add(kv.Key, kv.Value);
                    }
                }
            }

            if(retDocs.Count == 0)
            {
                Trace.WriteLine("Did not find compatible SID documents.");
            }

            return retDocs;
        }

        public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications)
        {
            var retDocs = new List<ISidDocument>();

            ISidDocument retDoc;

            // Each specification is resolved on its own: a valid cached document first, otherwise
            // the first match in the first directory that has one. The result follows
            // specification order and can be shorter than the input when a specification finds
            // nothing.
            foreach (string specification in specifications)
            {
                retDoc = GetCachedSidDocument(SpecEquals, specification);
                if (retDoc != null)
                {
                    retDocs.Add(retDoc);
                    continue;
                }
                foreach (string basePath in SidPaths)
                {
                    retDoc = GetFirstCompatibleSidDocument(GetSidFileNames(basePath), specification);
                    if (retDoc != null)
                    {
                        retDocs.Add(retDoc);
                        break;
                    }
                }
            }

            if (retDocs.Count == 0)
            {
                Trace.WriteLine("Did not find compatible SID documents.");
            }
            return retDocs;
        }

        public void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier)
        {
            Trace.WriteLine("Retrieving SID file from the device.");
            // The reader writes to the repository path, which is an empty string when no
            // repository is set; SidReadFinished is then attached so the finished document enters
            // the cache.
            sidReader.Read(GetSidRepositoryPath(sidIdentifier));
            sidReader.Finished += SidReadFinished;
        }

        /// <summary>
        /// Caches the read document against its repository file path. With no repository, the
        /// document is not cached.
        /// </summary>
        private void SidReadFinished(ISidDocument sidDocument)
        {
            string sidRepositoryPath = GetSidRepositoryPath(sidDocument.Identifier);
            // The key check avoids the ArgumentException that Dictionary.Add throws for an
            // existing key.
            if (sidRepositoryPath != String.Empty && !_sidDocuments.ContainsKey(sidDocument))
            {
                _sidDocuments.Add(sidDocument, new CachedSidFileProperties(sidRepositoryPath));
            }
        }
        #endregion
    }
}
