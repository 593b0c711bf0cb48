using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>
    /// The request to resume normal operation after the parameter memory has been flashed.
    /// </summary>
    public sealed class EndProgramming : Request
    {
        /// <summary>
        /// Constructs the <see cref="EndProgramming"/> based on timeout constraints.
        /// </summary>
        /// <param name="finished">Finished delegate.</param>
        public EndProgramming(FinishedDelegate finished)
            : base(finished)
        {
        }

        /// <summary>
        /// The Request Identifier
        /// </summary>
        protected override byte Identifier
        {
            // The device matches requests by this byte, so it must stay unique among request
            // types.
            get { return 0x45; }
        }
    }

    /// <summary>
    /// Request for the product indentifier.
    /// </summary>
    /// <remarks>
    /// Replaces the obsolete GetUseAppKey Servlink request.
    /// </remarks>
    public sealed class GetProductIdentifier : Request
    {
        /// <summary>
        /// GetProductIdentifier constructor.
        /// </summary>
        /// <param name="finished">Reply Delegate.</param>
        public GetProductIdentifier(FinishedDelegate finished)
            : base(finished)
        {
        }

        /// <summary>
        /// Gets the Request Identifier.
        /// </summary>
        protected override byte Identifier
        {
            get { return 0x57; }
        }

        /// <summary>
        /// String containing the product identifier.
        /// </summary>
        public string ProductIdentifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// Reads the reply parameters from a stream.
        /// </summary>
        /// <param name="inStream">Data that contains arguments.</param>
        protected override void ReadReplyArguments(DataStream inStream)
        {
            // The reply carries one ASCII string; the base class calls this only to parse reply
            // arguments.
            _identifier = inStream.ReadString(System.Text.Encoding.ASCII);
        }

        /// <summary>
        /// Stored Program Identifier.
        /// </summary>
        private string _identifier;
    }

    /// <summary>
    /// The request to shutdown before flashing the parameter memory.
    /// </summary>
    public sealed class Shutdown : Request
    {
        /// <summary>
        /// Constructs the <see cref="Request" /> based on timeout constraints.
        /// </summary>
        /// <param name="finished">Finished delegate.</param>
        public Shutdown(FinishedDelegate finished)
            : base(finished)
        {
        }

        /// <summary>
        /// The Request Identifier
        /// </summary>
        protected override byte Identifier
        {
            // Delegates to the static property so callers can learn the function number without
            // building a request.
            get { return FunctionIdentifier; }
        }

        /// <summary>
        /// Gets the function number for the Shutdown operation.
        /// </summary>
        public static byte FunctionIdentifier
        {
            get { return 0x11; }
        }
    }

    /// <summary>
    /// The operation to write operational data on the device.
    /// </summary>
    public class WriteToProgramMemory : Request
    {
        /// <summary>
        /// Constructs the <see cref="Request" /> based on timeout constraints.
        /// </summary>
        /// <param name="addr">Destination address in device memory.</param>
        /// <param name="data">Input data.</param>
        /// <param name="finished">Finished delegate.</param>
        public WriteToProgramMemory(uint addr, byte[] data, FinishedDelegate finished)
            : base(finished)
        {
            // The array is kept by reference, so changes made to it before the request is
            // serialized are what get sent.
            _addr = addr;
            _data = data;
        }

        /// <summary>
        /// The Request Identifier
        /// </summary>
        protected override byte Identifier
        {
            get { return 0x47; }
        }

        /// <summary>
        /// Writes the request-specific parameters to a stream.
        /// </summary>
        /// <param name="outStream">The place to write parameters.</param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Wire layout: 4-byte address, 2-byte length, then the raw bytes, one per WriteUInt8
            // call.
            outStream.WriteUInt32(_addr);
            // The length is cast to ushort, so an array of 65536 bytes would be announced as
            // length 0; keep buffers below that.
            outStream.WriteUInt16((ushort)_data.Length);
            foreach (byte dataByte in _data)
            {
                outStream.WriteUInt8(dataByte);
            }
        }

        private readonly byte[] _data;
        private readonly uint _addr;
    }
}
