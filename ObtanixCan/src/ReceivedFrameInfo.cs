// One data frame read from a CAN channel.
using System;

namespace Obtanix.Can
{
    public class ReceivedFrameInfo
    {
        public ReceivedFrameInfo(CanIdentifier identifier, byte[] data, DateTime timeStamp)
        {
            Identifier = identifier;
            Data = data;
            TimeStamp = timeStamp;
        }

        public CanIdentifier Identifier { get; private set; }

        public byte[] Data { get; private set; }

        public DateTime TimeStamp { get; private set; }
    }
}
