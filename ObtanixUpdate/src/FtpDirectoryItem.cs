// A directory of an update on an FTP host: lists, adds and removes what is under it.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Obtanix.Update
{
    public class FtpDirectoryItem : Item
    {
        // Unix "drwxr-xr-x 1 owner group 0 Jan 01 00:00 name" and DOS "01-01-20 12:00AM <DIR> name" listings.
        private static readonly Regex UnixLine = new Regex(@"^(?<type>[-dl])\S*\s+\S+\s+\S+\s+\S+\s+\d+\s+\S+\s+\S+\s+\S+\s(?<name>.+)$");
        private static readonly Regex DosLine = new Regex(@"^\S+\s+\S+\s+(?<type><DIR>|\d+)\s+(?<name>.+)$");

        private readonly FtpDirectoryItem _parent;
        private readonly FtpHost _host;
        private bool _isExpanded;

        public FtpDirectoryItem(string name, FtpDirectoryItem parent, ItemAction action, FtpHost host)
            : base(name, parent, action)
        {
            _parent = parent;
            _host = host;
            SubItems = new ObservableCollection<Item>();
        }

        public ObservableCollection<Item> SubItems { get; private set; }

        public override bool HasSubItems { get { return true; } }

        public override bool IsExpanded { get { return _isExpanded; } }

        public override async Task Expand(CancellationToken cancel)
        {
            var listing = await _host.Send(Path, WebRequestMethods.Ftp.ListDirectoryDetails, cancel);
            SubItems.Clear();
            foreach (var line in listing.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = UnixLine.Match(line);
                if (!match.Success)
                    match = DosLine.Match(line);
                if (!match.Success)
                    continue;
                var name = match.Groups["name"].Value.Trim();
                if (name == "." || name == "..")
                    continue;
                var type = match.Groups["type"].Value;
                SubItems.Add(type == "d" || type == "<DIR>"
                    ? (Item)new FtpDirectoryItem(name, this, ItemAction.None, _host)
                    : new FtpFileItem(name, this, ItemAction.None, _host));
            }
            SetProperty(ref _isExpanded, true, "IsExpanded");
        }

        public override async Task AddFile(Stream data, PathName filePath, CancellationToken cancel, IProgress<uint> progress)
        {
            await _host.Upload(Path.Append(filePath), data, cancel, progress);
            SetSubItem(filePath, false, ItemAction.Add);
        }

        public override async Task RemoveFile(PathName filePath, CancellationToken cancel)
        {
            await _host.Send(Path.Append(filePath), WebRequestMethods.Ftp.DeleteFile, cancel);
            SetSubItem(filePath, false, ItemAction.None);
        }

        public override async Task AddDirectory(PathName directoryPath, CancellationToken cancel)
        {
            await _host.Send(Path.Append(directoryPath), WebRequestMethods.Ftp.MakeDirectory, cancel);
            SetSubItem(directoryPath, true, ItemAction.Add);
        }

        public override async Task RemoveDirectory(PathName directoryPath, CancellationToken cancel)
        {
            await _host.Send(Path.Append(directoryPath), WebRequestMethods.Ftp.RemoveDirectory, cancel);
            SetSubItem(directoryPath, true, ItemAction.None);
        }

        public override async Task ExpectDirectory(PathName directoryPath, CancellationToken cancel)
        {
            // Listing a directory that is not there fails, and so does the expectation.
            await _host.Send(Path.Append(directoryPath), WebRequestMethods.Ftp.ListDirectoryDetails, cancel);
            SetSubItem(directoryPath, true, ItemAction.Expect);
        }

        public override async Task CancelAction(CancellationToken cancel)
        {
            // An added directory is removed again; any other action is only dropped.
            if (Action == ItemAction.Add && _parent != null)
            {
                await _host.Send(Path, WebRequestMethods.Ftp.RemoveDirectory, cancel);
                _parent.SubItems.Remove(this);
            }
            Action = ItemAction.None;
        }

        public override bool CanAddFile() { return true; }

        public override bool CanRemoveFile() { return true; }

        public override bool CanAddDirectory() { return true; }

        public override bool CanRemoveDirectory() { return true; }

        public override bool CanExpectDirectory() { return true; }

        public override long GetSize(PathName localFileRootPath)
        {
            // A copied directory sends every local file under it; otherwise only its items' files.
            var local = localFileRootPath.Append(Path).ToString();
            if (Action == ItemAction.Copy)
                return Directory.Exists(local)
                    ? new DirectoryInfo(local).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
                    : 0;
            return SubItems.Sum(item => item.GetSize(localFileRootPath));
        }

        public override void Render(IFormatter formatter)
        {
            formatter.WriteDirectory(Action, Path);
            foreach (var item in SubItems)
                item.Render(formatter);
        }

        // Keeps the listed tree in step with a change at path, where the tree holds its directory.
        private void SetSubItem(PathName path, bool isDirectory, ItemAction action)
        {
            var names = path.Names;
            var directory = this;
            for (int i = 0; i < names.Length - 1 && directory != null; i++)
                directory = directory.SubItems.OfType<FtpDirectoryItem>().FirstOrDefault(d => d.Name == names[i]);
            if (directory == null || names.Length == 0)
                return;
            var existing = directory.SubItems.FirstOrDefault(item => item.Name == path.FileName);
            if (action == ItemAction.None)
            {
                if (existing != null)
                    directory.SubItems.Remove(existing);
            }
            else if (existing != null)
                existing.Action = action;
            else
                directory.SubItems.Add(isDirectory
                    ? (Item)new FtpDirectoryItem(path.FileName, directory, action, _host)
                    : new FtpFileItem(path.FileName, directory, action, _host));
        }
    }
}
