/*
 * Packs a tool document, its SID files and security DLLs into a zip inside a FormattedStream
 * marked as Tool type with version 1, and reads such packages back. Entry [0] is the tool
 * document; Open sorts the remaining entries by extension into security DLLs and candidate SID
 * files, and the tool document is deserialized lazily from entry [0] on first access. Each lookup
 * reopens the zip from position 0 of the one shared stream through OpenZipFile and extracts
 * entries into memory streams. Security DLLs needed by an opened SID are copied into temporary
 * directories, which Dispose deletes after closing the stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ionic.Utils.Zip;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// The SealedToolDocument class doesn't know what the tool document of the properly zipped stream looks like.
	/// This is opposed to a normal tool document that we have to create then save into a stream.
	/// </summary>
	public class SealedToolDocument : ISidDocumentProvider, IDisposable
	{
		#region Constructors
		/// <summary>
		/// Used only by the static readers: no tool document is set, so the ToolDocument getter
		/// deserializes it from entry [0] of the stream.
		/// </summary>
		private SealedToolDocument(Stream stream,
		                           string toolDocumentName,
		                           Func<int, SerializationBinder> conversionBinder,
		                           Func<int, DocumentSerializationContext> getContext)
		{
			_stream = stream;
			_toolDocumentName = toolDocumentName;
			_conversionBinder = conversionBinder;
			_getContext = getContext;
		}

		/// <summary>
		/// Used for writing: Save adds this document's FileName first, which makes it entry [0],
		/// the position every reader expects.
		/// </summary>
		public SealedToolDocument(Stream outStream, ToolDocument toolDocument)
		{
			_stream = outStream;
			_toolDocument = toolDocument;
		}
		#endregion

		#region Public Methods
		/// <summary>Delete cached SID documents and close the sealed stream so that we can reopen the sealed tool</summary>
		public void Dispose()
		{
			_cachedSidDocuments.Clear();
			if (_stream != null)
			{
				_stream.Close();
			}
			// Each directory registered by ExtractSecurityDll is deleted recursively, and any
			// failure is swallowed so Dispose never throws from cleanup.
			_tempPathsToDelete.ForEach(path =>
				{
					try
					{
						Directory.Delete(path, true);
					}
					catch
					{}});
		}

		public ToolDocument ToolDocument
		{
			get
			{
				// Lazy load: the first access opens the zip and deserializes entry [0]; later
				// accesses return the stored instance.
				if (_toolDocument == null)
					DeserializeToolDocument();
				return _toolDocument;
			}
		}

		public void AddSidFileName(string sidFileName)
		{
			_sidFileNames.Add(sidFileName);
		}

		public void AddSecurityDll(string securityFileName)
		{
			// Duplicate DLL names are ignored, unlike AddSidFileName, which appends every name it
			// is given.
			if (!_securityFileNames.Contains(securityFileName))
			{
				_securityFileNames.Add(securityFileName);
			}
		}

		public static ToolProperties GetToolProperties(Stream inStream)
		{
			// An empty name and null delegates are enough here because only the properties of
			// entry [0] are read. The instance is never disposed, so inStream remains open for the
			// caller.
			var sealedTool = new SealedToolDocument(inStream, String.Empty, null, null);
			using (var zipFile = sealedTool.OpenZipFile())
			{
				Stream inZippedStream = sealedTool.ExtractFileFromZip(zipFile, zipFile.EntryFilenames[0]);
				return ToolDocument.GetToolProperties(zipFile.EntryFilenames[0], inZippedStream);
			}
		}
		#endregion

		#region Opening and saving
		public static SealedToolDocument Open(String toolFileName,
		                                      String toolDocumentName,
		                                      Func<int, SerializationBinder> conversionBinder,
		                                      Func<int, DocumentSerializationContext> getContext)
		{
			FileStream stream = null;
			try
			{
				// Opened read-only; on success the stream becomes the returned document's _stream
				// and stays open until Dispose.
				stream = new FileStream(toolFileName, FileMode.Open, FileAccess.Read);
				// The header is checked here so a non-tool file fails before any zip parsing; the
				// stream is then rewound to 0 for the overload that reads it again.
				var formatStream = new FormattedStream(stream);
				if ((long)formatStream.FormatType != (long)FormattedStream.FormatTypes.Tool) // @formatter:off
					throw new ArgumentException("Invalid file type.  File is not a sealed tool.");  // @formatter:on

				stream.Position = 0;
				return Open(stream, toolDocumentName, conversionBinder, getContext);
			}
			catch (Exception e)
			{
				// Nothing owns the stream yet if validation or opening fails, so it is closed here
				// before the exception propagates.
				if (stream != null)
				{
					stream.Close();
				}
				throw e;
			}
		}

		public static SealedToolDocument Open(Stream inStream,
		                                      String toolDocumentName,
		                                      Func<int, SerializationBinder> conversionBinder,
		                                      Func<int, DocumentSerializationContext> getContext)
		{
			var sealedTool = new SealedToolDocument(inStream, toolDocumentName, conversionBinder, getContext);
			using (var zipFile = sealedTool.OpenZipFile())
			{
				// [0] should be tool document
				for (var i = 1; i < zipFile.EntryFilenames.Count; ++i) // add all files
				{
					// The comparison ignores case, so "seed.DLL" and "seed.dll" both count as
					// security DLLs.
					if (Path.GetExtension(zipFile.EntryFilenames[i]).Equals(".dll", StringComparison.OrdinalIgnoreCase))
					{
						sealedTool.AddSecurityDll(zipFile.EntryFilenames[i]);
					}
					else
					{
						sealedTool.AddSidFileName(zipFile.EntryFilenames[i]); // We don't know it is a SID file yet, but it might be.
					}
				}
			}
			return sealedTool;
		}

		private Stream ExtractFileFromZip(ZipFile zipFile, String extractFilename)
		{
			// The whole entry is buffered in memory and rewound so the consumer reads it from the
			// start.
			var streamToReceiveExtractedFile = new MemoryStream();
			zipFile.Extract(extractFilename, streamToReceiveExtractedFile);
			streamToReceiveExtractedFile.Position = 0;
			return streamToReceiveExtractedFile;
		}

		private ZipFile OpenZipFile()
		{
			// Every caller reopens the zip, and earlier reads leave the shared stream at an
			// arbitrary position, so it is rewound first.
			_stream.Position = 0;
			FormattedStream formattedStream = null;
			try
			{
				formattedStream = new FormattedStream(_stream);
				if ((long)formattedStream.FormatType != (long)FormattedStream.FormatTypes.Tool) // @formatter:off
					throw new FormatException("Unsupported file type.");  // @formatter:on
				_version = formattedStream.Version;
				// Only the format version this class writes is accepted; any other header version
				// throws a FormatException.
				if (_version != Version)
				{
					throw new FormatException("Unsupported file version: " + _version + ".");
				}
				return ZipFile.Read(formattedStream);
			}
			catch (Exception e)
			{
				// The error is logged, and the bare throw rethrows it with its original stack.
				Trace.WriteLine(String.Format("Error reading sealedTool file: {0}", e.Message));
				throw;
			}
		}

		public void Save()
		{
			// Writes the Tool header with Version, then the entries. The tool document is added
			// first so it becomes entry [0], and _toolDocument must be set before this is called.
			using (var zipFile = new ZipFile(new FormattedStream(_stream, FormattedStream.FormatTypes.Tool, Version)))
			{
				zipFile.AddFile(_toolDocument.FileName);
				foreach (string sidFileName in _sidFileNames)
				{
					zipFile.AddFile(sidFileName);
				}
				foreach (string securityFileName in _securityFileNames)
				{
					zipFile.AddFile(securityFileName);
				}
				zipFile.Save();
			}
		}
		#endregion

		#region ISidDocumentProvider Members
		/// <summary>
		/// Extracts the SID entries in list order and returns the first whose Specification equals
		/// the argument exactly. Non-matches are disposed, and entries that fail to load are
		/// skipped silently by the empty catch.
		/// </summary>
		private ISidDocument GetCompatibleZippedSidDocument(string specification)
		{
			using (var zipFile = OpenZipFile())
			{
				foreach (string sidFileName in _sidFileNames)
				{
					try
					{
						ISidDocument sidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFileName));
						if (sidDoc.Specification == specification)
						{
							_cachedSidDocuments.Add(sidDoc); // cached SIDs become part of the tool and are disposed when the tool is disposed
							return sidDoc;
						}
						// Dispose the unused SID document
						sidDoc.Dispose();
					}
					catch (Exception)
					{
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Starts from a default SidFileProperties so that a FormatException leaves Identifier
		/// null; GetSidFileProperties() uses that null to drop the entry. Other exception types
		/// propagate.
		/// </summary>
		private SidFileProperties GetSidFileProperties(ZipFile zipFile, String sidFileName)
		{
			var sidFileProperties = new SidFileProperties();
			try
			{
				using (var sidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFileName)))
				{
					sidFileProperties = new SidFileProperties
					{
						Identifier = sidDoc.Identifier,
						Location = "Sealed Tool : " + ToolDocument.FileName,
						Specification = sidDoc.Specification,
						Description = sidDoc.ApplicationDescription,
						FileName = sidFileName,
						SecurityDllPath = sidDoc.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath
					};
				}
			}
			catch (FormatException e)
			{
				Trace.WriteLine(String.Format("SidFileStore: Unable to open SID file {0}: {1}", sidFileName, e.Message));
			}
			return sidFileProperties;
		}

		/// <summary>Extract a security dll from the zip file into a new temporary directory</summary>
		/// <param name="zipFile">Zip file of the sealed tool</param>
		/// <param name="sidDoc">Sid document used for finding the name of the dll in the zip</param>
		/// <param name="sidFileName">Path to the ??.sdd.xml file in the zip</param>
		private void ExtractSecurityDll(ZipFile zipFile, SidDocument sidDoc, String sidFileName)
		{
			// Each extraction gets its own new directory, so DLLs with the same name from
			// different SIDs do not overwrite each other.
			string tempDirectory = CreateTempPath();
			string securityFileName = sidDoc.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath;
			string localSecurityFileName = Path.Combine(tempDirectory, securityFileName);
			// The SID's DLL path is rewritten to the local copy, so the returned SidDocument
			// points at the extracted file, not at the name stored in the zip.
			sidDoc.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath = localSecurityFileName;

			Stream localStream = null;
			try
			{
				// A rooted DLL name or one with ".." segments would make Path.Combine resolve
				// outside tempDirectory; such a path is rejected before any file is created.
				if (!IsInsideDirectory(tempDirectory, localSecurityFileName))
				{
					throw new InvalidDataException("Security dll path does not resolve inside the extraction directory: " + securityFileName);
				}
				localStream = new FileStream(localSecurityFileName, FileMode.Create, FileAccess.Write);
				// The zip entry is found relative to the SID entry's folder; for an SID in folder
				// "a" and DLL name "seed.dll", the entry looked up is Path.Combine("a",
				// "seed.dll").
				Stream stream = ExtractFileFromZip(zipFile, Path.Combine(Path.GetDirectoryName(sidFileName), securityFileName));
				stream.CopyTo(localStream);
				localStream.Flush();
				// The directory is registered for deletion in Dispose only after the copy
				// succeeds; on failure the catch block deletes it immediately.
				_tempPathsToDelete.Add(tempDirectory);
			}
			catch
			{
				if (localStream != null)
				{
					localStream.Close();
				}
				Directory.Delete(tempDirectory, true); // clean up silently.
				throw;
			}
			finally
			{
				if (localStream != null)
				{
					localStream.Close();
				}
			}
		}

		private static bool IsInsideDirectory(String directory, String path)
		{
			// A trailing separator is appended so that a sibling such as "C:\Temp\TKabc2" does not
			// pass as inside "C:\Temp\TKabc" by prefix. The match ignores case.
			String fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
			                       + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
		}

		private String CreateTempPath()
		{
			String tempDir;
			// A new random name is drawn until neither a directory nor a file of that name exists,
			// and only then is the directory created.
			do
			{
				tempDir = Path.Combine(Path.GetTempPath(), "TK" + Path.GetRandomFileName());
			} while (Directory.Exists(tempDir) || File.Exists(tempDir));

			Directory.CreateDirectory(tempDir);
			return tempDir;
		}

		public bool IsOneAndOnlySidProvider
		{
			get { return true; }
		}

		public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifer)
		{
			// The identifier is turned into a file name, and OpenSidDocument matches it against
			// the file name part of each SID entry.
			return OpenSidDocument(sidIdentifer.AsFilename);
		}

		private ISidDocument GetCompatibleSidDocument(String specification)
		{
			// The cache is checked first, so a specification that matched before returns the same
			// instance without extracting from the zip again.
			var sidDoc = _cachedSidDocuments.Find(sidDocument => sidDocument.Specification.Equals(specification));
			if (sidDoc != null)
			{
				Trace.WriteLine("Found compatible cached SID document:  " + sidDoc.Identifier);
				return sidDoc;
			}

			sidDoc = GetCompatibleZippedSidDocument(specification);
			if (sidDoc != null)
			{
				Trace.WriteLine("Found compatible SID Document:  " + specification);
				return sidDoc;
			}
			Trace.WriteLine("Did not find compatible SID document.");
			return null;
		}

		/// <summary>
		/// Returns at most one document per specification, in argument order, and skips
		/// specifications with no match. A repeated specification yields the same cached instance
		/// again.
		/// </summary>
		public List<ISidDocument> GetFirstCompatibleSidDocuments(String[] specifications)
		{
			var retList = new List<ISidDocument>();
			foreach (String spec in specifications)
			{
				var sidDoc = GetCompatibleSidDocument(spec);
				if (sidDoc != null)
					retList.Add(sidDoc);
			}
			return retList;
		}

		/// <summary>
		/// Builds fresh, uncached documents keyed by zip entry name. Documents that match no
		/// specification are disposed, and entries that fail to load are skipped.
		/// </summary>
		public Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications)
		{
			var dictionary = new Dictionary<string, ISidDocument>();
			using (var zipFile = OpenZipFile())
			{
				foreach (string sidFilename in _sidFileNames)
				{
					try
					{
						ISidDocument newSidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFilename));
						foreach (string spec in specifications)
						{
							if (newSidDoc.Specification == spec)
							{
								dictionary.Add(sidFilename, newSidDoc);
							}
						}
						if (!dictionary.ContainsKey(sidFilename))
						{
							newSidDoc.Dispose();
						}
					}
					catch (Exception)
					{
					}
				}
				return dictionary;
			}
		}
		#endregion

		#region ISidFileReader Members
		/// <summary>
		/// Entries that could not be parsed come back with a null Identifier and are left out of
		/// the array.
		/// </summary>
		public SidFileProperties[] GetSidFileProperties()
		{
			var sidList = new List<SidFileProperties>();
			using (var zipFile = OpenZipFile())
			{
				foreach (String sidFileName in _sidFileNames)
				{
					var sidFileProperty = GetSidFileProperties(zipFile, sidFileName);
					if (sidFileProperty.Identifier != null)
					{
						sidList.Add(sidFileProperty);
					}
				}
				return sidList.ToArray();
			}
		}

		/// <summary>
		/// Matches on the file name part only, case-sensitively, and the first match wins; null
		/// means no entry matched. The document is not cached, and its security DLL is extracted
		/// when one is configured.
		/// </summary>
		public ISidDocument OpenSidDocument(String sidFilePath)
		{
			using (var zipFile = OpenZipFile())
			{
				foreach (String sidFileName in _sidFileNames)
				{
					if (Path.GetFileName(sidFileName).Equals(Path.GetFileName(sidFilePath)))
					{
						var sidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFileName));
						if (sidDoc.XcpApplicationProtocolConfiguration.ContainsSecurityDllPath)
						{
							ExtractSecurityDll(zipFile, sidDoc, sidFileName);
						}
						return sidDoc;
					}
				}
				return null;
			}
		}

		public void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier)
		{
			// This provider always throws here; SIDs are reached only through the lookup methods
			// above.
			throw new NotImplementedException("Cannot read sid documents with a sealed tool.");
		}
		#endregion

		#region Private members
		/// <summary>
		/// Entry [0] is deserialized, and its zip entry name becomes FileName, which Save and the
		/// SID Location text then use.
		/// </summary>
		private void DeserializeToolDocument()
		{
			using (var zipFile = OpenZipFile())
			{
				// [0] should be tool document as we have saved it
				Stream inZippedStream = ExtractFileFromZip(zipFile, zipFile.EntryFilenames[0]);

				_toolDocument = ToolDocument.Open(inZippedStream, _toolDocumentName, _conversionBinder, _getContext);
				_toolDocument.FileName = zipFile.EntryFilenames[0];
			}
		}
		#endregion

		#region Members
		/// <summary>
		/// Written by Save and the only header version OpenZipFile accepts.
		/// </summary>
		private const ushort Version = 1;
		private ToolDocument _toolDocument;
		private readonly List<String> _sidFileNames = new List<string>();
		private readonly List<String> _securityFileNames = new List<string>();
		private readonly Stream _stream;
		private String _toolDocumentName;
		private Func<int, SerializationBinder> _conversionBinder;
		private Func<int, DocumentSerializationContext> _getContext;
		/// <summary>
		/// Overwritten with the header version each time OpenZipFile reads the stream.
		/// </summary>
		private ushort _version = Version;
		/// <summary>
		/// Filled only by GetCompatibleZippedSidDocument; Dispose clears the list.
		/// </summary>
		private readonly List<ISidDocument> _cachedSidDocuments = new List<ISidDocument>();
		/// <summary>
		/// Temporary DLL directories that Dispose deletes.
		/// </summary>
		private readonly List<String> _tempPathsToDelete = new List<String>();
		#endregion
	}
}
