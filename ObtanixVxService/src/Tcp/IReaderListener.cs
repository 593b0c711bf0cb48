/*
 * Defines a one-method interface through which an implementer receives a string.
 */
namespace Obtanix.VxService.Tcp
{
    public interface IReaderListener
    {
        void AcceptString(string str);
    }
}
