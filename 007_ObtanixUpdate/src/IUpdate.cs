// Added: the update that a wizard loads (firmware or update files); members from the callers.
using System;

namespace Obtanix.Update
{
    public interface IUpdate : IDisposable
    {
        long TotalUpdateSize { get; }
        string SidId { get; }
    }
}
