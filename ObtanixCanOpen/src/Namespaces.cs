// Placeholder: an empty namespace that the CANopen files import and take nothing from.
namespace Obtanix.Can.Sockets
{
}
