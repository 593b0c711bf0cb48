/*
 * Declares an internal class that has no members.
 */
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility.Converters
{
    internal class NullToFalseConverter
    {
    }
}
