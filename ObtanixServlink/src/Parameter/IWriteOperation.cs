/*
 * Contract for writing a parameter's text value. Success and the written value come back through
 * the finished delegate, and the contract also has a write permission flag, a session setter and
 * an abort.
 */
using Obtanix.Sid;

namespace Obtanix.Servlink.Parameter
{
    internal delegate void WriteOperationFinishedDelegate(bool didSucceed, TextValue writtenValue);

    internal interface IWriteOperation
    {
        bool WriteAllowed
        {
            get;
        }
        void SendWriteValue(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock);
        void SendWriteValue2(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock);
        ISession Session { set; }
        void Abort();
    }
}
