using System;
using System.Collections.Generic;
using ObdaFen.Common.Enumerations;
using ObdaFen.Core.Interpreters;
using ObdaFen.Core.Network;
using ObdaFen.Core.Serial;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class InterpreterTests
    {
        [Fact]
        public void InterpreterPairsResponsesWithTheirCommand()
        {
            var interpreter = new XcpInterpreter(0x7E0, 0x7E8);
            var t = new DateTime(2020, 1, 1);
            interpreter.Interpret(new[]
            {
                new NetworkMessage(new byte[] { 0xFF, 0x00 }, t, 0x7E0),
                new NetworkMessage(new byte[] { 0xFF, 0x15, 0x00, 8, 0, 8, 1, 1 }, t, 0x7E8),
                new NetworkMessage(new byte[] { 0x12, 0x34 }, t, 0x7E0),   // not a command code
                new NetworkMessage(new byte[] { 0x01, 0x02 }, t, 0x123),   // not on the XCP identifiers
            });

            Assert.Equal(2, interpreter.Count);
            Assert.Equal("Mode = Normal", interpreter.GetMessageAt(0).ToString());
            Assert.Equal(NetworkMessageDirection.Response, interpreter.GetMessageAt(1).Direction);
            Assert.NotEqual("No Interpretation Possible", interpreter.GetMessageAt(1).ToString());
        }

        [Fact]
        public void SerialMessageSplitAcrossTwoReadsIsDecoded()
        {
            // PID 0x10, UInt8 (type 1, one byte), interval 5, value 0x2A, checksum 0xB1.
            var pids = new List<byte> { 0x10 };
            var buffer = new List<byte> { 0x10, 0x10, 0x05 };
            Assert.False(SerialProtocols.GetMotoSimSerialMessage(ref buffer, ref pids, out byte pid, out byte[] data, out int precision, out ObdaFen.Core.Messages.DataType type, out bool isNegative, out int interval));

            buffer.AddRange(new byte[] { 0x2A, 0xB1 });
            Assert.True(SerialProtocols.GetMotoSimSerialMessage(ref buffer, ref pids, out pid, out data, out precision, out type, out isNegative, out interval));
            Assert.Equal(0x10, pid);
            Assert.Equal(new byte[] { 0x2A }, data);
            Assert.Equal(ObdaFen.Core.Messages.DataType.UInt8, type);
            Assert.Equal(5, interval);
            Assert.Empty(buffer);
        }
    }
}
