#region Using

using System.Collections.Concurrent;
using System.Linq;

#endregion Using

namespace ObdaFen.Core.Network
{
    /// <summary>
    /// Implements a generic base class for networking messages extracted from network sockets
    /// </summary>
    public abstract class NetMessageFramer<T> where T: INetMessage
    {
        #region Public Methods
        /// <summary>
        /// The queue is shared with the receiving side. The result reports whether a message was
        /// produced into the out argument.
        /// </summary>
        public abstract bool GetMessage(ref ConcurrentQueue<byte> queue, out T message);
        /// <summary>
        /// Clears any partly framed state.
        /// </summary>
        public abstract void Reset();
        #endregion
    }
}
