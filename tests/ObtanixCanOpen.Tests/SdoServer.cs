using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Can;

namespace Obtanix.CanOpen.Tests
{
    // The SDO server of CANopen node 5: expedited and segmented upload and download over its object dictionary.
    internal sealed class SdoServer
    {
        public const uint NodeId = 5;
        public const string SoftwareVersion = "V1.2.3-ENGINE";
        public const uint ReadOnlyObject = 0x200200;
        private static readonly CanIdentifier RequestId = new CanIdentifier(false, 0x600 + NodeId);
        private static readonly CanIdentifier ReplyId = new CanIdentifier(false, 0x580 + NodeId);

        public readonly Dictionary<uint, byte[]> Objects = new Dictionary<uint, byte[]>
        {
            { 0x101801, BitConverter.GetBytes(0x170u) },
            { 0x101804, BitConverter.GetBytes(42u) },
            { 0x100A00, Encoding.ASCII.GetBytes(SoftwareVersion) },
            { ReadOnlyObject, new byte[] { 1, 0 } },
        };
        public readonly List<byte> Requests = new List<byte>();
        private byte[] _upload;
        private int _position;
        private uint _downloadObject;
        private MemoryStream _download;

        public static readonly KeyValuePair<CanIdentifier, byte[]> Heartbeat =
            new KeyValuePair<CanIdentifier, byte[]>(new CanIdentifier(false, 0x700 + NodeId), new byte[] { 0x05 });

        public IEnumerable<KeyValuePair<CanIdentifier, byte[]>> Answer(CanIdentifier id, byte[] r)
        {
            if (!id.Equals(RequestId)) return new KeyValuePair<CanIdentifier, byte[]>[0];
            Requests.Add(r[0]);
            return new[] { new KeyValuePair<CanIdentifier, byte[]>(ReplyId, Reply(r)) };
        }

        private byte[] Reply(byte[] r)
        {
            var mux = (uint)(r[1] | r[2] << 8) << 8 | r[3];
            var toggle = (byte)(r[0] & 0x10);
            switch (r[0] & 0xE0)
            {
                case 0x40:                                                     // initiate upload
                    if (!Objects.TryGetValue(mux, out _upload)) return Abort(r, 0x06020000);
                    _position = 0;
                    if (_upload.Length <= 4)
                        return Frame((byte)(0x43 | (4 - _upload.Length) << 2), r, _upload);
                    return Frame(0x41, r, BitConverter.GetBytes(_upload.Length));
                case 0x60:                                                     // upload segment
                    var count = Math.Min(7, _upload.Length - _position);
                    var last = _position + count == _upload.Length ? 1 : 0;
                    var segment = new byte[8];
                    segment[0] = (byte)(toggle | (7 - count) << 1 | last);
                    Array.Copy(_upload, _position, segment, 1, count);
                    _position += count;
                    return segment;
                case 0x20:                                                     // initiate download
                    if (mux == ReadOnlyObject) return Abort(r, 0x06010002);
                    _downloadObject = mux;
                    _download = new MemoryStream();
                    if ((r[0] & 0x02) != 0)
                    {
                        _download.Write(r, 4, 4 - (r[0] >> 2 & 3));
                        Objects[mux] = _download.ToArray();
                    }
                    return Frame(0x60, r, new byte[0]);
                case 0x00:                                                     // download segment
                    _download.Write(r, 1, 7 - (r[0] >> 1 & 7));
                    if ((r[0] & 1) != 0) Objects[_downloadObject] = _download.ToArray();
                    return new byte[] { (byte)(0x20 | toggle), 0, 0, 0, 0, 0, 0, 0 };
                default:
                    return Abort(r, 0x05040001);
            }
        }

        private static byte[] Frame(byte command, byte[] request, byte[] data)
        {
            var frame = new byte[8];
            frame[0] = command;
            Array.Copy(request, 1, frame, 1, 3);
            Array.Copy(data, 0, frame, 4, data.Length);
            return frame;
        }

        private static byte[] Abort(byte[] request, uint code) { return Frame(0x80, request, BitConverter.GetBytes(code)); }
    }
}
