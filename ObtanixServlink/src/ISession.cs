/*
 * Session contract adding its connection, property change notification, and flags for symbol table
 * and SID availability.
 */
using System.ComponentModel;

namespace Obtanix.Servlink
{
    public interface ISession : DataAccess.ISession, System.IDisposable, INotifyPropertyChanged
    {
        IConnection Connection { get; }
        bool IsSymbolTableSupported { get; }
        bool IsSidAvailable { get; }
    }
}
