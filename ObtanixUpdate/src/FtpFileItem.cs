// A file of an update on an FTP host; its directory adds and removes it.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Obtanix.Update
{
    public class FtpFileItem : Item
    {
        private readonly FtpDirectoryItem _parent;
        private readonly FtpHost _host;

        public FtpFileItem(string name, FtpDirectoryItem parent, ItemAction action, FtpHost host)
            : base(name, parent, action)
        {
            _parent = parent;
            _host = host;
        }

        public override bool IsExpanded { get { return true; } }

        public override Task Expand(CancellationToken cancel) { return Task.FromResult(0); }

        public override Task AddFile(Stream data, PathName filePath, CancellationToken cancel, IProgress<uint> progress) { throw new InvalidOperationException(); }

        public override Task RemoveFile(PathName filePath, CancellationToken cancel) { throw new InvalidOperationException(); }

        public override Task AddDirectory(PathName directoryPath, CancellationToken cancel) { throw new InvalidOperationException(); }

        public override Task RemoveDirectory(PathName directoryPath, CancellationToken cancel) { throw new InvalidOperationException(); }

        public override Task ExpectDirectory(PathName directoryPath, CancellationToken cancel) { throw new InvalidOperationException(); }

        public override async Task CancelAction(CancellationToken cancel)
        {
            // An added file is deleted again; any other action is only dropped.
            if (Action == ItemAction.Add)
            {
                await _host.Send(Path, WebRequestMethods.Ftp.DeleteFile, cancel);
                _parent.SubItems.Remove(this);
            }
            Action = ItemAction.None;
        }

        public override bool CanAddFile() { return false; }

        public override bool CanRemoveFile() { return false; }

        public override bool CanAddDirectory() { return false; }

        public override bool CanRemoveDirectory() { return false; }

        public override bool CanExpectDirectory() { return false; }

        public override long GetSize(PathName localFileRootPath)
        {
            if (Action != ItemAction.Add && Action != ItemAction.Copy)
                return 0;
            var file = new FileInfo(localFileRootPath.Append(Path).ToString());
            return file.Exists ? file.Length : 0;
        }

        public override void Render(IFormatter formatter)
        {
            formatter.WriteFile(Action, Path);
        }
    }
}
