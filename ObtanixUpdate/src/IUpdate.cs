// The update that a wizard loads (firmware or update files).
using System;

namespace Obtanix.Update
{
    public interface IUpdate : IDisposable
    {
        long TotalUpdateSize { get; }
        string SidId { get; }
    }
}
