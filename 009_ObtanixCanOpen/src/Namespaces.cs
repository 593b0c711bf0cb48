// Namespaces that the CANopen files import and take nothing from.
namespace Obtanix.Can.Sockets
{
}
