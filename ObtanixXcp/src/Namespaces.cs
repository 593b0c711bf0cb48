// Placeholder: an empty namespace that the XCP files import and take nothing from.
namespace Obtanix.Utility.Collections
{
}
