// An update read from its description file: the platform it is for, what to do before and after, and the items to change.
namespace Obtanix.VxService
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Obtanix.Update;

    public enum PreLoadOption
    {
        None,
        StopApplication
    }

    public enum PostLoadOption
    {
        None,
        StartApplication,
        RestartApplication,
        RebootDevice
    }

    /// <summary>
    /// The file starts with the line "[Update]", then "Key=Value" lines (PlatformId, SidId,
    /// PreLoad, PostLoad, StartApp), then "[Items]" and one "Action File|Directory /path" line per
    /// item. Local files lie under the description file's folder at the item's path.
    /// </summary>
    public class ImmutableUpdateInfo : IUpdate
    {
        public const string Header = "[Update]";
        const string ItemsHeader = "[Items]";

        public sealed class Entry
        {
            public ItemAction Action;
            public bool IsDirectory;
            public PathName Path;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public ImmutableUpdateInfo(string fileName)
        {
            var lines = File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0 || lines[0] != Header)
                throw new FormatException(fileName + " is not an update description.");
            LocalFileRootPath = new PathName(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            PlatformId = string.Empty;
            SidId = string.Empty;
            StartAppFilePath = new PathName(string.Empty);
            var inItems = false;
            foreach (var line in lines.Skip(1))
            {
                if (line == ItemsHeader)
                    inItems = true;
                else if (inItems)
                    _entries.Add(ParseEntry(line));
                else
                    ParseSetting(line);
            }
        }

        public string PlatformId { get; private set; }
        public string SidId { get; private set; }
        public PreLoadOption PreLoadBehavior { get; private set; }
        public PostLoadOption PostLoadBehavior { get; private set; }
        public PathName StartAppFilePath { get; private set; }
        public PathName LocalFileRootPath { get; private set; }
        public IEnumerable<Entry> Entries { get { return _entries; } }

        public long TotalUpdateSize
        {
            get { return _entries.Sum(e => LocalFiles(e).Sum(f => new FileInfo(f).Length)); }
        }

        /// <summary>
        /// The local files an entry sends: its own file when added or copied, every file under a
        /// copied directory.
        /// </summary>
        public IEnumerable<string> LocalFiles(Entry entry)
        {
            var local = LocalFileRootPath.Append(entry.Path).ToString();
            if (entry.IsDirectory)
                return entry.Action == ItemAction.Copy && Directory.Exists(local)
                    ? Directory.GetFiles(local, "*", SearchOption.AllDirectories)
                    : new string[0];
            return entry.Action == ItemAction.Add || entry.Action == ItemAction.Copy ? new[] { local } : new string[0];
        }

        public void Dispose()
        {
        }

        private void ParseSetting(string line)
        {
            var index = line.IndexOf('=');
            if (index < 1)
                throw new FormatException("Update setting expected: " + line);
            var value = line.Substring(index + 1).Trim();
            switch (line.Substring(0, index).Trim())
            {
                case "PlatformId": PlatformId = value; break;
                case "SidId": SidId = value; break;
                case "PreLoad": PreLoadBehavior = ParseEnum<PreLoadOption>(value); break;
                case "PostLoad": PostLoadBehavior = ParseEnum<PostLoadOption>(value); break;
                case "StartApp": StartAppFilePath = new PathName(value); break;
                default: throw new FormatException("Unknown update setting: " + line);
            }
        }

        private static Entry ParseEntry(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 || (parts[1] != "File" && parts[1] != "Directory"))
                throw new FormatException("Update item expected: " + line);
            return new Entry { Action = ParseEnum<ItemAction>(parts[0]), IsDirectory = parts[1] == "Directory", Path = new PathName(parts[2]) };
        }

        private static T ParseEnum<T>(string value) where T : struct
        {
            T result;
            if (!Enum.TryParse(value, out result) || !Enum.IsDefined(typeof(T), result))
                throw new FormatException("Unknown " + typeof(T).Name + ": " + value);
            return result;
        }
    }
}
