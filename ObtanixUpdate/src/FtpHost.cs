// The FTP server that an update's items live on, with the account that logs in to it.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Obtanix.Update
{
    public class FtpHost
    {
        private readonly NetworkCredential _credentials;

        public FtpHost(string host, string name, string password)
        {
            Host = host;
            _credentials = new NetworkCredential(name, password);
        }

        public string Host { get; private set; }

        private FtpWebRequest CreateRequest(PathName path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + Host + PathName.Root.Append(path)));
            request.Method = method;
            request.Credentials = _credentials;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;
            return request;
        }

        public async Task<string> Send(PathName path, string method, CancellationToken cancel)
        {
            var request = CreateRequest(path, method);
            using (cancel.Register(request.Abort))
            using (var response = await request.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return await reader.ReadToEndAsync();
        }

        public async Task Upload(PathName path, Stream data, CancellationToken cancel, IProgress<uint> progress)
        {
            var request = CreateRequest(path, WebRequestMethods.Ftp.UploadFile);
            using (cancel.Register(request.Abort))
            {
                using (var stream = await request.GetRequestStreamAsync())
                {
                    var buffer = new byte[8192];
                    int count;
                    while ((count = await data.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, count, cancel);
                        if (progress != null)
                            progress.Report((uint)count);
                    }
                }
                using (await request.GetResponseAsync())
                {
                }
            }
        }
    }
}
