// Stand-in for a namespace of the product's MotoSim core: the files import it and use nothing from it.
namespace Obtanix.MotoSim.Core.Common
{
}
