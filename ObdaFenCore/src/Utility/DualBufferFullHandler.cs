using System.Linq;

namespace ObdaFen.Core.Utility
{
    /// <summary>
    /// Comment: In this handler we can check the buffer's properties or move the items from the filled secondary buffer
    /// </summary>
    public delegate void DualBufferFullHandler(int bufferSize);

}
