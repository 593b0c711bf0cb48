using System;
using ObdaFen.Common.Enumerations;
using ObdaFen.Core.Interpreters;
using ObdaFen.Core.Network;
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
    }
}
