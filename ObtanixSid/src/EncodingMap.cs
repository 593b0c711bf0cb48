/*
 * Maps a fixed set of encoding names to Encoding instances and back. The table is built once in
 * the static constructor and only read afterwards.
 */
using System.Collections;
using System;
using System.Text;
using System.Collections.Specialized;

namespace Obtanix.Sid
{
	public static class EncodingMap
	{
		/// <summary>
		/// UTF-8 entries throw on invalid bytes, and their first argument decides whether a byte
		/// order mark is emitted; for UTF-16 the first argument means big-endian and the second
		/// means mark.
		/// </summary>
		static EncodingMap()
		{
			_encodingMap = new ListDictionary();
			_encodingMap.Add("ASCII", Encoding.ASCII);
			_encodingMap.Add("UTF-8", new UTF8Encoding(false, true));
			_encodingMap.Add("UTF-16LE", new UnicodeEncoding(false, false));
			_encodingMap.Add("UTF-16BE", new UnicodeEncoding(true, false));
			_encodingMap.Add("UTF-8 BOM", new UTF8Encoding(true, true));
			_encodingMap.Add("UTF-16LE BOM", new UnicodeEncoding(false, true));
			_encodingMap.Add("UTF-16BE BOM", new UnicodeEncoding(true, true));
		}

		/// <summary>
		/// Lookup uses the exact, case-sensitive key; an unknown name reads as null and becomes a
		/// FormatException.
		/// </summary>
		public static Encoding GetEncoding(string encodingString)
		{
			Encoding encoding = (Encoding) _encodingMap[encodingString];
			if (encoding == null)
			{
				throw new FormatException(string.Format("Encoding ({0}) not supported.", encodingString));
			}
			return encoding;
		}

		public static string GetEncodingString(Encoding encoding)
		{
			foreach (DictionaryEntry pair in _encodingMap)
			{
				// Matching uses only the runtime type, and ListDictionary keeps insertion order.
				// So every UTF8Encoding gives "UTF-8" and every UnicodeEncoding gives "UTF-16LE",
				// whatever its byte order or mark, and an unmatched type gives an empty string.
				if (pair.Value.GetType().Equals(encoding.GetType()))
				{
					return (string) pair.Key;
				}
			}
			return string.Empty;
		}

		public static IEnumerator Names
		{
			get { return _encodingMap.Keys.GetEnumerator(); }
		}

		private static readonly ListDictionary _encodingMap;
	}
}
