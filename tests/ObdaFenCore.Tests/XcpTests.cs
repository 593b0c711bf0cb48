using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObdaFen.Core.Network;
using ObdaFen.Core.XCP;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.TcpIp;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class XcpTests
    {
        internal static ASAPDatabase ParseEngine()
        {
            ASAPDatabase database = null;
            BackgroundWorker worker = null;
            try
            {
                A2LParser.Parse(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "engine.a2l"), out database, ref worker);
            }
            catch (NotImplementedException) when (Type.GetType("Mono.Runtime") != null)
            {
                // The parser's finally block waits with GC.WaitForFullGCComplete, which Mono does not implement; that hides
                // the parse error, which ErrorDetails still holds.
                Assert.Equal("Detailed Error Information N/A", A2LParser.ErrorDetails);
            }
            return database;
        }

        /// <summary>
        /// An XCP slave on a loopback socket: answers each command frame (LEN, CTR, packet) from a
        /// table and records the command packets it got.
        /// </summary>
        private sealed class LoopbackSlave : IDisposable
        {
            private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread mThread;
            private readonly Func<byte[], byte[]> mAnswer;
            public readonly List<byte[]> Commands = new List<byte[]>();

            public LoopbackSlave(Func<byte[], byte[]> answer)
            {
                mAnswer = answer;
                mListener.Start();
                mThread = new Thread(Serve) { IsBackground = true };
                mThread.Start();
            }

            public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

            private void Serve()
            {
                try
                {
                    using (var client = mListener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        ushort counter = 0;
                        var header = new byte[4];
                        while (Read(stream, header))
                        {
                            var packet = new byte[header[0] | (header[1] << 8)];
                            if (!Read(stream, packet))
                                break;
                            lock (Commands)
                                Commands.Add(packet);
                            byte[] response = mAnswer(packet);
                            var frame = new byte[4 + response.Length];
                            frame[0] = (byte)response.Length;
                            frame[2] = (byte)counter;
                            frame[3] = (byte)(counter++ >> 8);
                            Buffer.BlockCopy(response, 0, frame, 4, response.Length);
                            stream.Write(frame, 0, frame.Length);
                            if (packet[0] == 0xDD)
                            {
                                var daq = new byte[] { 2, 0, (byte)counter, (byte)(counter++ >> 8), 0x00, 0x2A };
                                stream.Write(daq, 0, daq.Length);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            private static bool Read(NetworkStream stream, byte[] buffer)
            {
                int read = 0;
                while (read < buffer.Length)
                {
                    int n = stream.Read(buffer, read, buffer.Length - read);
                    if (n <= 0)
                        return false;
                    read += n;
                }
                return true;
            }

            public void Dispose()
            {
                mListener.Stop();
            }
        }

        /// <summary>
        /// Answers as the Intel-order slave of engine.a2l: SHORT_UPLOAD and SET_MTA take their address low byte first,
        /// uploads read the memory from that address and DOWNLOAD writes it at the MTA.
        /// </summary>
        private static Func<byte[], byte[]> Answer(byte[] memory)
        {
            int mta = 0;
            return command =>
            {
                long address = command.Length == 8 ? BitConverter.ToUInt32(command, 4) : 0;
                switch (command[0])
                {
                    case 0xFF: return new byte[] { 0xFF, 0x15, 0x00, 8, 8, 0, 1, 1 };  // CONNECT: DAQ+CAL, Intel, byte granularity, MAX_CTO/DTO 8
                    case 0xFD: return new byte[] { 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00 }; // GET_STATUS: nothing protected
                    case 0xF4:                                                           // SHORT_UPLOAD
                        if (address + command[1] > memory.Length)
                            return new byte[] { 0xFE, 0x22 };                            // ERR_OUT_OF_RANGE
                        return new byte[] { 0xFF }.Concat(memory.Skip((int)address).Take(command[1])).ToArray();
                    case 0xF6:                                                           // SET_MTA
                        if (address >= memory.Length)
                            return new byte[] { 0xFE, 0x22 };
                        mta = (int)address;
                        return new byte[] { 0xFF };
                    case 0xF0:                                                           // DOWNLOAD
                        Buffer.BlockCopy(command, 2, memory, mta, command[1]);
                        mta += command[1];
                        return new byte[] { 0xFF };
                    case 0xDD: return new byte[] { 0xFF };                               // START_STOP_SYNCH
                    default: return new byte[] { 0xFE, 0x20 };                           // ERR_CMD_UNKNOWN
                }
            };
        }

        private static byte[] EngineMemory()
        {
            var memory = new byte[0x1002];
            memory[0x1000] = 0xB8;  // EngineSpeed raw 3000
            memory[0x1001] = 0x0B;
            return memory;
        }

        [Fact]
        public void DescriptionFileParses()
        {
            var database = ParseEngine();
            Assert.True(database != null, A2LParser.ErrorDetails);
            // The project's HEADER block gives the version and the project number.
            Assert.Equal("BG5.0815", database.ProjectVersion);
            Assert.Equal("M4711Z1", database.ProjectNumber);
            var device = database.ASAPDevices["Engine"];
            Assert.Equal(0x1000, device.Measurements["EngineSpeed"].ECUAddress);
            Assert.Equal(5555, device.XCPOnTcpIp.Port);
            Assert.True(device.Measurements["EngineSpeed"].CanConvert);

            // A hex timeout, a FORMULA, and an AXIS_PTS header on one line with "//" in its text all load.
            Assert.Equal(2000u, device.XCPCommon.ProtocolLayer.T1);
            Assert.Equal("sqrt(X1)", device.ComputeMethods["CM_Root"].Formula.Expression);
            var axis = device.AxisPoints["SpeedAxis"];
            Assert.Equal("speed axis, see http://example.com", axis.LongIdentifier);
            // Axis points without function values write back in their axis data type.
            byte[] raw;
            Assert.True(axis.ConvertBack(6000, out raw));
            Assert.Equal(new byte[] { 0xB8, 0x0B }, raw);
        }

        [Fact]
        public void XcpPlusTagReadsDecimalAndHexVersions()
        {
            int version;
            Assert.True(XCPHelper.MatchesIfDataXCPplusTag("/begin IF_DATA XCPplus 258", out version));
            Assert.Equal(258, version);
            Assert.True(XCPHelper.MatchesIfDataXCPplusTag("/begin IF_DATA XCPplus 0x01AB", out version));
            Assert.Equal(0x1AB, version);
        }

        [Fact]
        public void StatusReplyReadsTheClearDaqRequestFromItsOwnBit()
        {
            XCPStatusResponseData status;
            XCP_ERROR_CODES error;
            Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateStatusResponse(new byte[] { 0xFF, 0x08, 0x00, 0x00, 0x00, 0x00 }, out status, out error));
            Assert.True(status.ClearDAQRequest);
            Assert.False(status.StoreDAQRequest);
        }

        private static byte[] Exchange(ConcurrentNetConnection connection, XCPTcpIpMessage command)
        {
            XCPTcpIpMessage response = null;
            Assert.True(connection.Send(command));
            Assert.True(connection.WaitForCommandMessage(2000) && connection.TryDequeue(out response));
            return response.Data;
        }

        [Fact]
        public void MasterCommandsAndResponsesOverLoopbackTcp()
        {
            var device = ParseEngine().ASAPDevices["Engine"];
            var speed = device.Measurements["EngineSpeed"];
            var memory = EngineMemory();
            using (var slave = new LoopbackSlave(Answer(memory)))
            using (var connection = new ConcurrentNetConnection())
            {
                Assert.True(connection.Connect(IPAddress.Loopback, slave.Port, 2000), connection.LastError);
                XCP_ERROR_CODES error;

                XCPConnectionResponseData connect;
                Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateConnectionResponse(
                    Exchange(connection, new XCPTcpIpMessage(0, XCPOnCANHelper.GetConnectMessage(XCP_CONNECTION_MODE.NORMAL))), out connect, out error));
                Assert.True(connect.DAQListsAvailable);
                Assert.Equal(BYTE_ORDER.MSB_LAST, connect.ByteOrder);
                Assert.Equal(8, connect.MaxCTO);
                Assert.Equal(8, connect.MaxDTO);  // an Intel-order slave sends it low byte first

                // Upload and download are built as XCPTcpIpDriver builds them for this Intel-order device.
                XCPUploadResponseData upload;
                Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateUploadResponse(
                    Exchange(connection, XCPOnTcpIpHelper.GetShortUploadMessage(1, 2, 0, speed.ECUAddress.Value)), true, out upload, out error));
                double physical;
                Assert.True(speed.Convert(BitConverter.ToUInt16(upload.DataElements, 0), out physical));
                Assert.Equal(6000, physical);  // raw 3000 through COEFFS 0 1 0 0 0 2

                Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateSetMTAResponse(
                    Exchange(connection, new XCPTcpIpMessage(2, XCPOnCANHelper.GetSetMTAMessage(speed.ECUAddress.Value, 0, device.XCPCommon.ProtocolLayer.IsLittleEndian))), out error));
                Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateDownloadResponse(
                    Exchange(connection, new XCPTcpIpMessage(3, XCPOnCANHelper.GetDownloadByteAddressingMessage(2, new byte[] { 0x10, 0x27 }))), out error));
                Assert.Equal(new byte[] { 0x10, 0x27 }, memory.Skip(0x1000));

                // XCPCANDriver's SHORT_UPLOAD reads it back; it and WRITE_DAQ carry the address in the device's byte order too.
                Assert.Equal(XCPResult.SUCCESS, XCPOnCANHelper.ValidateUploadResponse(
                    Exchange(connection, new XCPTcpIpMessage(4, XCPOnCANHelper.GetShortUploadMessage(2, 0, speed.ECUAddress.Value, true))), true, out upload, out error));
                Assert.Equal(10000, BitConverter.ToUInt16(upload.DataElements, 0));
                Assert.Equal(new byte[] { 0xF4, 2, 0, 0, 0, 0, 0x10, 0x00 }, XCPOnCANHelper.GetShortUploadMessage(2, 0, 0x1000, false));
                Assert.Equal(new byte[] { 0xE1, 0xFF, 2, 0, 0x78, 0x56, 0x34, 0x12 }, XCPOnCANHelper.GetWriteDAQMessage(0xFF, 2, 0, 0x12345678, true));
                Assert.Equal(new byte[] { 0xE1, 0xFF, 2, 0, 0x12, 0x34, 0x56, 0x78 }, XCPOnCANHelper.GetWriteDAQMessage(0xFF, 2, 0, 0x12345678, false));
                Assert.Equal(new byte[] { 0xE1, 0xFF, 2, 0, 0x78, 0x56, 0x34, 0x12 }, XCPOnTcpIpHelper.GetWriteDAQMessage(0, 0xFF, 2, 0, 0x12345678, true).Data);
                // DAQ list and event channel numbers go in the device's byte order as well.
                Assert.Equal(new byte[] { 0xE0, 0, 1, 0, 2, 0, 1, 0 }, XCPOnTcpIpHelper.GetSetDAQListModeMessage(0, default(ObdaFen.Protocols.Xcp.DAQListMode), 1, 2, 1, 0, true).Data);
                Assert.Equal(new byte[] { 0xDE, 1, 1, 0 }, XCPOnCANHelper.GetStartStopDAQListMessage(StartStopDAQListMode.Start, 1, true));

                // An unknown command is answered with an error packet and not taken as success.
                Assert.Equal(XCPResult.ERROR, XCPOnCANHelper.ValidateClearDAQListResponse(
                    Exchange(connection, new XCPTcpIpMessage(4, XCPOnCANHelper.GetClearDAQListConfigurationMessage(0, true))), out error));
                Assert.Equal(XCP_ERROR_CODES.ERR_CMD_UNKNOWN, error);

                // Starting DAQ makes the slave send a DAQ packet, which goes to the DAQ queue.
                Exchange(connection, new XCPTcpIpMessage(5, XCPOnCANHelper.GetStartStopDAQListSynchMessage(StartStopDAQListSynchMode.StartSelected)));
                XCPTcpIpMessage daq;
                int pid = -1;
                Assert.True(connection.TryDequeueDaqMessage(out daq, 2000) && daq.IsDAQPacket(out pid));
                Assert.Equal(0, pid);

                lock (slave.Commands)
                {
                    Assert.Equal(new byte[] { 0xFF, 0x00 }, slave.Commands[0]);
                    Assert.Equal(new byte[] { 0xF0, 2, 0x10, 0x27 }, slave.Commands[3]);
                }
            }
        }
    }
}
