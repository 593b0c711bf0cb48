using System;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>RESERVED entry of a record layout: a position holding unused bytes of the given size.</summary>
    [Serializable]
    public struct Reserved : ISerializable
    {
        int mPosition;
        DATASIZE mDatasize;

        public int Position { get { return mPosition; } }

        public DATASIZE Datasize { get { return mDatasize; } }

        public Reserved(int position, DATASIZE datasize)
        {
            mPosition = position;
            mDatasize = datasize;
        }

        public Reserved(SerializationInfo info, StreamingContext context)
        {
            mPosition = info.GetInt32("Position");
            mDatasize = (DATASIZE)info.GetValue("Datasize", typeof(DATASIZE));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Position", Position);
            info.AddValue("Datasize", (object)Datasize);
        }
    }
}
