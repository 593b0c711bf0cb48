/*
 * Escapes the nine characters that are reserved in file names as percent codes, and turns the
 * codes back into those characters.
 */
using System;
namespace Obtanix.Sid
{
	public class FilenameStringConverter
	{
		public static string Encode(string rawString)
		{
			string result = rawString;
			for (int i = 0; i < result.Length; ++i)
			{
				int index = Reserved.IndexOf(result[i]);
				if (index >= 0)
				{
					result = result.Remove(i, 1);
					result = result.Insert(i, Replacement[index]);
					// Skips past the three inserted characters so they are not rescanned; for
					// example, "a:b" becomes "a%3ab".
					i += (Replacement[index].Length - 1);
				}
			}
			return result;
		}

		public static string Decode(string filename)
		{
			string result = filename;
			for (int i = 0; i < Replacement.Length; ++i)
			{
				// Both lower- and upper-case codes are restored, so "%3a" and "%3A" each decode to
				// ":".
				result = result.Replace(Replacement[i].ToLower(), new string(Reserved[i], 1));
				result = result.Replace(Replacement[i].ToUpper(), new string(Reserved[i], 1));
			}
			return result;
		}

		private const string Reserved = "\\/:*?\"<>|";
		/// <summary>
		/// Parallel to Reserved: the entry at each index replaces the character at the same index.
		/// </summary>
		private static readonly String[] Replacement = new String[]{"%5c", "%2f", "%3a", "%2a", "%3f", "%22", "%3c", "%3e", "%7c"};
	}
}
