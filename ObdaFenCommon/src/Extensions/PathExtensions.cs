/*
 * Checks strings against the platform's invalid file-name and path characters, either as a bare
 * file name or as a directory part plus a file name split at the last separator.
 */
using System;
using System.IO;
using System.Linq;

namespace ObdaFen.Common.Extensions
{
    public static class PathExtensions
    {
        public static bool IsValidFileName(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidFileNameChars)
            {
                if (fileName.Contains(invalidChar))
                    return false;
            }

            return true;
        }

        public static bool IsValidAbsolutePathFileName(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // colon holds the index of the last separator. A string with no separator, or one
            // ending in it, has no file part and is rejected.
            var colon = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            if (colon < 0)
                return false;

            if (colon == fileName.Length - 1)
                return false;

            // The directory part keeps its trailing separator, so each half is checked against its
            // own set of invalid characters.
            var filePath = fileName.Substring(0, colon + 1);
            var file = fileName.Substring(colon + 1, fileName.Length - colon - 1);

            return filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0 &&
                   file.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

    }
}
