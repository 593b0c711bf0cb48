// Test helper: a small FTP server on 127.0.0.1 serving a temporary folder (passive mode only).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Obtanix.Update.Tests
{
    sealed class LoopbackFtpServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public LoopbackFtpServer()
        {
            Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ftp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            _listener.Start();
            Task.Run(Accept);
        }

        public string Root { get; private set; }

        public string Host { get { return "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Dispose()
        {
            _listener.Stop();
            Directory.Delete(Root, true);
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync();
                    var ignored = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { }
        }

        private string Local(string cwd, string arg)
        {
            var path = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
            return System.IO.Path.Combine(Root, path.Trim('/'));
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                TcpListener data = null;
                var cwd = "/";
                writer.WriteLine("220 ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var space = line.IndexOf(' ');
                    var command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    var arg = space < 0 ? "" : line.Substring(space + 1);
                    var local = Local(cwd, arg);
                    switch (command)
                    {
                        case "USER": writer.WriteLine("331 password"); break;
                        case "PASS": writer.WriteLine("230 logged in"); break;
                        case "PWD": writer.WriteLine("257 \"" + cwd + "\""); break;
                        case "CWD":
                            if (Directory.Exists(local)) { cwd = "/" + local.Substring(Root.Length).Trim('/'); writer.WriteLine("250 ok"); }
                            else writer.WriteLine("550 missing");
                            break;
                        case "TYPE": case "OPTS": case "MODE": case "STRU": writer.WriteLine("200 ok"); break;
                        case "SYST": writer.WriteLine("215 UNIX"); break;
                        case "PASV":
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            var port = ((IPEndPoint)data.LocalEndpoint).Port;
                            writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                            break;
                        case "STOR":
                            writer.WriteLine("150 open");
                            using (var connection = data.AcceptTcpClient())
                            using (var file = File.Create(local))
                                connection.GetStream().CopyTo(file);
                            data.Stop();
                            writer.WriteLine("226 done");
                            break;
                        case "LIST":
                            if (arg.StartsWith("-")) local = Local(cwd, "");
                            if (!Directory.Exists(local)) { writer.WriteLine("550 missing"); break; }
                            writer.WriteLine("150 open");
                            using (var connection = data.AcceptTcpClient())
                            using (var list = new StreamWriter(connection.GetStream(), Encoding.ASCII))
                            {
                                foreach (var directory in Directory.GetDirectories(local))
                                    list.Write("drwxr-xr-x 1 owner group 0 Jan 01 00:00 " + System.IO.Path.GetFileName(directory) + "\r\n");
                                foreach (var file in Directory.GetFiles(local).Select(f => new FileInfo(f)))
                                    list.Write("-rw-r--r-- 1 owner group " + file.Length + " Jan 01 00:00 " + file.Name + "\r\n");
                            }
                            data.Stop();
                            writer.WriteLine("226 done");
                            break;
                        case "DELE":
                            if (File.Exists(local)) { File.Delete(local); writer.WriteLine("250 deleted"); }
                            else writer.WriteLine("550 missing");
                            break;
                        case "MKD": Directory.CreateDirectory(local); writer.WriteLine("257 created"); break;
                        case "RMD":
                            if (Directory.Exists(local)) { Directory.Delete(local); writer.WriteLine("250 removed"); }
                            else writer.WriteLine("550 missing");
                            break;
                        case "QUIT": writer.WriteLine("221 bye"); return;
                        default: writer.WriteLine("502 not implemented"); break;
                    }
                }
            }
        }
    }
}
