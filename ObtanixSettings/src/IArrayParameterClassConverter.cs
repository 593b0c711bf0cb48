/*
 * Exposes the ArrayParameter that an implementing converter works on.
 */
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    internal interface IArrayParameterClassConverter
    {
        ArrayParameter Parameter { get; }
    }
    
}
