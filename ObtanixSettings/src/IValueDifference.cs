/*
 * One named difference between two settings, with both values as text, exportable to a difference
 * formatter under a culture.
 */
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;
using System.Globalization;

namespace Obtanix.Settings
{
    public interface IValueDifference
    {
        string Name { get; }

        string Value1 { get; }

        string Value2 { get; }

        void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo);
    }
}
