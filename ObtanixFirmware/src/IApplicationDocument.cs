/*
 * Reads a zero-terminated ASCII string at an image address, with a length cap.
 */
namespace Obtanix.Firmware
{
    public interface IApplicationDocument
    {
        string GetNullTerminatedAscii(uint address, uint maxLength);
    }
}
