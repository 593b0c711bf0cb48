using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Can;

namespace Obtanix.Xcp.Tests
{
    // Answers XCP on CAN as a slave would: little endian, MAX_CTO 8, master block mode, seed and key on programming.
    internal sealed class XcpSlave
    {
        public static readonly CanIdentifier CommandId = new CanIdentifier(false, 0x7E0);
        public static readonly CanIdentifier ResponseId = new CanIdentifier(false, 0x7E8);
        public const string ApplicationName = "ENGINE-CTRL-APP1";
        private static readonly byte[] Seed = { 0x11, 0x22, 0x33, 0x44 };

        public readonly byte[] Memory = new byte[0x10000];
        public readonly List<byte> Commands = new List<byte>();
        public readonly List<uint> Cleared = new List<uint>();
        public byte Protection = 0x10;
        public uint RefusedAddress = 0xFF00;
        private uint _mta;
        private int _blockRemaining;

        public static byte[] KeyFor(byte[] seed) { return seed.Select(b => (byte)(b ^ 0x5A)).ToArray(); }

        public IEnumerable<KeyValuePair<CanIdentifier, byte[]>> Answer(CanIdentifier id, byte[] request)
        {
            if (!id.Equals(CommandId)) return new KeyValuePair<CanIdentifier, byte[]>[0];
            Commands.Add(request[0]);
            return Reply(request).Select(data => new KeyValuePair<CanIdentifier, byte[]>(ResponseId, data)).ToList();
        }

        private IEnumerable<byte[]> Reply(byte[] r)
        {
            switch (r[0])
            {
                case 0xFF: return Ok(0x11, 0x80, 8, 8, 0, 1, 1);                    // CONNECT: CAL/PAG and PGM, optional info, Intel
                case 0xFB: return Ok(0, 0x01, 0, 4, 0, 0, 1);                       // GET_COMM_MODE_INFO: master block of 4
                case 0xFA:                                                          // GET_ID: upload the name from the MTA
                    _mta = 0x8000;
                    Array.Copy(System.Text.Encoding.ASCII.GetBytes(ApplicationName), 0, Memory, 0x8000, ApplicationName.Length);
                    return Ok(0, 0, 0, (byte)ApplicationName.Length, 0, 0, 0);
                case 0xF6: _mta = BitConverter.ToUInt32(r, 4); return Ok();          // SET_MTA
                case 0xF4:                                                          // SHORT_UPLOAD
                    var address = BitConverter.ToUInt32(r, 4);
                    if (address == RefusedAddress) return Error(0x22);
                    return Ok(Memory.Skip((int)address).Take(r[1]).ToArray());
                case 0xF5: return Upload(r[1]);                                     // UPLOAD, several frames
                case 0xF0: case 0xD0: return BlockStart(r);                         // DOWNLOAD, PROGRAM
                case 0xEF: case 0xCA: return BlockNext(r);                          // DOWNLOAD_NEXT, PROGRAM_NEXT
                case 0xFD: return Ok(0, Protection, 0, 0, 0);                       // GET_STATUS
                case 0xF8: return Ok(new byte[] { (byte)Seed.Length }.Concat(Seed).ToArray()); // GET_SEED
                case 0xF7:                                                          // UNLOCK
                    if (!r.Skip(2).Take(r[1]).SequenceEqual(KeyFor(Seed))) return Error(0x25);
                    Protection = 0;
                    return Ok(Protection);
                case 0xD2: return Ok(0, 0x01, 8, 4, 0, 0);                          // PROGRAM_START
                case 0xD1:                                                          // PROGRAM_CLEAR
                    if (Protection != 0) return Error(0x25);
                    Cleared.Add(_mta); Cleared.Add(BitConverter.ToUInt32(r, 4));
                    return Ok();
                case 0xCC: case 0xC8: case 0xCF: return Ok();                       // PROGRAM_PREPARE, PROGRAM_VERIFY, PROGRAM_RESET
                default: return Error(0x20);
            }
        }

        private IEnumerable<byte[]> Upload(int count)
        {
            for (var done = 0; done < count; done += 7)
            {
                yield return Ok(Memory.Skip((int)_mta).Take(Math.Min(7, count - done)).ToArray()).Single();
                _mta += (uint)Math.Min(7, count - done);
            }
        }

        private IEnumerable<byte[]> BlockStart(byte[] r)
        {
            _blockRemaining = r[1];
            return Store(r);
        }

        private IEnumerable<byte[]> BlockNext(byte[] r)
        {
            if (r[1] != _blockRemaining) return Error(0x29);
            return Store(r);
        }

        private IEnumerable<byte[]> Store(byte[] r)
        {
            var count = Math.Min(6, _blockRemaining);
            Array.Copy(r, 2, Memory, _mta, count);
            _mta += (uint)count;
            _blockRemaining -= count;
            return _blockRemaining == 0 ? Ok() : new byte[0][];
        }

        private static IEnumerable<byte[]> Ok(params byte[] data) { return new[] { new byte[] { 0xFF }.Concat(data).ToArray() }; }

        private static IEnumerable<byte[]> Error(byte code) { return new[] { new byte[] { 0xFE, code } }; }
    }
}
