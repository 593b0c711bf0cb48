/*
 * Callbacks for the start of device programming, each data write by address, and the end, each
 * with a failure variant.
 */
namespace Obtanix.Servlink.Programming
{
    public interface IProgrammingListener
    {
        void OnBeginProgramming();
        void OnBeginProgrammingFailed(int result);

        void OnDataWriteFailed(uint address, int result);
        void OnDataWritten(uint address);

        void OnDeviceProgrammed();
        void OnDeviceProgrammingFailed();
    }
}
