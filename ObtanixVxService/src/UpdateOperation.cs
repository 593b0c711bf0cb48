// Applies an update's items, in their order, to the device's file system below a destination directory.
namespace Obtanix.VxService
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Obtanix.Update;

    internal class UpdateOperation
    {
        private readonly ImmutableUpdateInfo _updateInfo;

        public UpdateOperation(ImmutableUpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
        }

        public async Task Execute(Item destination, IProgress<uint> progress, CancellationToken cancel)
        {
            foreach (var entry in _updateInfo.Entries)
            {
                cancel.ThrowIfCancellationRequested();
                switch (entry.Action)
                {
                    case ItemAction.Add:
                    case ItemAction.Copy:
                        if (entry.IsDirectory)
                            await CopyDirectory(destination, entry, progress, cancel);
                        else
                            await AddFile(destination, _updateInfo.LocalFileRootPath.Append(entry.Path).ToString(), entry.Path, progress, cancel);
                        break;
                    case ItemAction.Remove:
                        if (entry.IsDirectory)
                            await destination.RemoveDirectory(entry.Path, cancel);
                        else
                            await destination.RemoveFile(entry.Path, cancel);
                        break;
                    case ItemAction.Expect:
                        await destination.ExpectDirectory(entry.Path, cancel);
                        break;
                }
            }
        }

        /// <summary>
        /// An added directory is made empty; a copied one is made and filled with every local file
        /// and folder under it.
        /// </summary>
        private async Task CopyDirectory(Item destination, ImmutableUpdateInfo.Entry entry, IProgress<uint> progress, CancellationToken cancel)
        {
            await destination.AddDirectory(entry.Path, cancel);
            if (entry.Action != ItemAction.Copy)
                return;
            var localRoot = _updateInfo.LocalFileRootPath.Append(entry.Path).ToString();
            foreach (var directory in Directory.GetDirectories(localRoot, "*", SearchOption.AllDirectories))
                await destination.AddDirectory(entry.Path.Append(new PathName(directory.Substring(localRoot.Length))), cancel);
            foreach (var file in _updateInfo.LocalFiles(entry))
                await AddFile(destination, file, entry.Path.Append(new PathName(file.Substring(localRoot.Length))), progress, cancel);
        }

        private static async Task AddFile(Item destination, string localFile, PathName path, IProgress<uint> progress, CancellationToken cancel)
        {
            using (var data = File.OpenRead(localFile))
                await destination.AddFile(data, path, cancel, progress);
        }
    }
}
