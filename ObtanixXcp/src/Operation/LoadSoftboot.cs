// Downloads the softboot image to its address, as a value write of raw bytes.
using System;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
    internal class LoadSoftboot : WriteValue
    {
        private readonly byte[] _data;
        private readonly Action<uint> _written;

        public LoadSoftboot(uint address, bool isLittleEndian, int maximumBlockSize, TimeSpan minimumBlockSeperationTime,
            byte[] data, Action<uint> written, Action<XcpOperation> finished)
            : base(address, isLittleEndian, maximumBlockSize, minimumBlockSeperationTime, null, new IntegerDescriptor(8, false), finished)
        {
            Address = address;
            _data = data;
            _written = written;
        }

        public uint Address { get; private set; }

        protected override MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            return new MemoryDataStream(_data, isLittleEndian, true);
        }

        protected override void SignalFinished(bool succeeded)
        {
            if (succeeded && _written != null)
                _written((uint)_data.Length);
            base.SignalFinished(succeeded);
        }
    }
}
