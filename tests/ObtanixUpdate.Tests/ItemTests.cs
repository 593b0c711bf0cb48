using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Obtanix.Update.Tests
{
    public class ItemTests
    {
        [Fact]
        public async Task FilesAndDirectoriesAreAddedRemovedAndExpanded()
        {
            using (var server = new LoopbackFtpServer())
            {
                Directory.CreateDirectory(Path.Combine(server.Root, "bin"));
                File.WriteAllText(Path.Combine(server.Root, "old.txt"), "old");
                var root = new FtpDirectoryItem("/", null, ItemAction.Copy, new FtpHost(server.Host, "user", "secret"));

                await root.Expand(CancellationToken.None);
                Assert.True(root.IsExpanded);
                Assert.Equal(new[] { "bin", "old.txt" }, root.SubItems.Select(i => i.Name).OrderBy(n => n));
                Assert.IsType<FtpDirectoryItem>(root.SubItems.Single(i => i.Name == "bin"));

                await root.AddDirectory(new PathName("lib"), CancellationToken.None);
                long written = 0;
                var data = new MemoryStream(new byte[20000]);
                await root.AddFile(data, new PathName("lib/app.bin"), CancellationToken.None, new SyncProgress(n => written += n));
                await root.RemoveFile(new PathName("old.txt"), CancellationToken.None);
                await root.RemoveDirectory(new PathName("bin"), CancellationToken.None);

                Assert.Equal(20000, written);
                Assert.Equal(20000, new FileInfo(Path.Combine(server.Root, "lib", "app.bin")).Length);
                Assert.False(File.Exists(Path.Combine(server.Root, "old.txt")));
                Assert.False(Directory.Exists(Path.Combine(server.Root, "bin")));
                var lib = (FtpDirectoryItem)root.SubItems.Single();
                Assert.Equal(ItemAction.Add, lib.Action);
                Assert.Equal(new PathName("/lib/app.bin"), lib.SubItems.Single().Path);
            }
        }

        [Fact]
        public async Task MissingFilesAndDirectoriesFail()
        {
            using (var server = new LoopbackFtpServer())
            {
                var root = new FtpDirectoryItem("/", null, ItemAction.Copy, new FtpHost(server.Host, "user", "secret"));
                await Assert.ThrowsAsync<WebException>(() => root.RemoveFile(new PathName("none.txt"), CancellationToken.None));
                await Assert.ThrowsAsync<WebException>(() => root.ExpectDirectory(new PathName("none"), CancellationToken.None));
                Assert.Empty(root.SubItems);
            }
        }

        [Fact]
        public async Task CancellingAnAddedItemTakesItAwayButTheRootCannotCancel()
        {
            using (var server = new LoopbackFtpServer())
            {
                var root = new FtpDirectoryItem("/", null, ItemAction.Copy, new FtpHost(server.Host, "user", "secret"));
                await root.AddFile(new MemoryStream(new byte[3]), new PathName("a.txt"), CancellationToken.None, null);
                var added = root.SubItems.Single();

                Assert.True(added.CanCancelAction());
                Assert.False(root.CanCancelAction());
                await added.CancelAction(CancellationToken.None);

                Assert.False(File.Exists(Path.Combine(server.Root, "a.txt")));
                Assert.Empty(root.SubItems);
            }
        }

        [Fact]
        public void ItemsAreEqualByTypeAndPathAndTheRootPathIgnoresItsName()
        {
            var host = new FtpHost("127.0.0.1", "user", "secret");
            var root = new FtpDirectoryItem("device", null, ItemAction.Copy, host);
            var other = new FtpDirectoryItem("/", null, ItemAction.None, host);

            Assert.Equal(PathName.Root, root.Path);
            Assert.Equal(root, other);
            Assert.Equal(root.GetHashCode(), other.GetHashCode());
            Assert.NotEqual<Item>(new FtpFileItem("x", root, ItemAction.None, host), new FtpDirectoryItem("x", root, ItemAction.None, host));
            Assert.Equal(new PathName("/x"), new FtpFileItem("x", root, ItemAction.None, host).Path);
        }

        private sealed class SyncProgress : IProgress<uint>
        {
            private readonly Action<uint> _report;
            public SyncProgress(Action<uint> report) { _report = report; }
            public void Report(uint value) { _report(value); }
        }
    }
}
