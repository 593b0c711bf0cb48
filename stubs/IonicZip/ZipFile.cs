// Stand-in for the old DotNetZip API (Ionic.Utils.Zip.ZipFile): reads and writes zip archives through System.IO.Compression.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Ionic.Utils.Zip
{
    public class ZipFile : IDisposable
    {
        private readonly Stream _stream;
        private readonly List<string> _filesToAdd = new List<string>();
        private ZipArchive _archive;

        public ZipFile(Stream stream)
        {
            _stream = stream;
        }

        public static ZipFile Read(Stream stream)
        {
            return new ZipFile(stream) { _archive = new ZipArchive(stream, ZipArchiveMode.Read, true) };
        }

        public ReadOnlyCollection<string> EntryFilenames
        {
            get { return _archive.Entries.Select(e => e.FullName).ToList().AsReadOnly(); }
        }

        public void AddFile(string fileName)
        {
            _filesToAdd.Add(fileName);
        }

        public void Extract(string entryName, Stream output)
        {
            var entry = _archive.GetEntry(EntryName(entryName));
            if (entry == null)
                throw new ArgumentException("No entry named " + entryName + " in the zip file.");
            using (var input = entry.Open())
                input.CopyTo(output);
        }

        public void Save()
        {
            using (var archive = new ZipArchive(_stream, ZipArchiveMode.Create, true))
            {
                foreach (var fileName in _filesToAdd)
                    archive.CreateEntryFromFile(fileName, EntryName(fileName));
            }
        }

        // Entries keep the file's path without its root, as DotNetZip stores them.
        private static string EntryName(string fileName)
        {
            return fileName.Substring(Path.GetPathRoot(fileName).Length).Replace('\\', '/');
        }

        public void Dispose()
        {
            if (_archive != null)
                _archive.Dispose();
        }
    }
}
