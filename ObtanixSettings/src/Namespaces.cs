// A namespace the settings files import and take nothing from, and the file name form of a specification.
namespace SystemExtensions
{
}

namespace Obtanix.Settings
{
    internal static class SpecificationExtensions
    {
        /// <summary>
        /// The specification as a file name (reserved characters percent-coded).
        /// </summary>
        public static string Encode(this string specification)
        {
            return Obtanix.Sid.FilenameStringConverter.Encode(specification);
        }
    }
}
