// The files import this namespace of the product's MotoSim core and use nothing from it.
namespace Obtanix.MotoSim.Core.Common
{
}
