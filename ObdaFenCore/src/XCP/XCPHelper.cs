/*
 * Reads A2L (ASAP2) description text line by line and fills an ASAPDatabase (version, project,
 * header) and ASAPDevice objects (module, measurements) from a StreamReader. Small string helpers
 * do the groundwork: they strip comments, spot /begin and /end tags, find keywords, split on
 * whitespace outside quotes, and parse hex or decimal numbers. Keyword detection runs through
 * GetASAP2Keyword, which strips comments from the caller's string in place and tests each enum
 * value with IsASAP2Keyword. The parse methods share the reader's position and often read one line
 * past the data they need. ParseProject and ParseModule hand such a look-ahead line back through
 * value and holdlast, so the caller handles it instead of reading a new line. Loops call
 * CheckCancellation so that a BackgroundWorker cancel request stops parsing by throwing.
 */
using ObdaFen.Core.A2L;
using ObdaFen.Core.CAN;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        #region Public Static Fields

        /// <summary>
        /// Keeps the low 29 bits, the width of an extended CAN identifier; for example 0x9FFFFFFF
        /// &amp; mask gives 0x1FFFFFFF.
        /// </summary>
        public const UInt32 EXTENDED_CAN_IDENTIFIER_MASK = 0x1FFFFFFF;

        /// <summary>
        /// Selects bit 31 only, the bit just above the 29 identifier bits kept by the mask above,
        /// so the two masks split a 32-bit value into a flag and an identifier.
        /// </summary>
        public const UInt32 USES_EXTENDED_IDENTIFIERS_MASK = 0x80000000;

        #endregion Public Static Fields

        #region Private Const Fields

        /// <summary>
        /// Block-opening marker; the tag tests look for it anywhere in a line, not only at the
        /// start.
        /// </summary>
        private const String A2L_BEGIN_TAG = "/begin";

        /// <summary>
        /// Block-closing marker; IsEndTag treats any line that contains this text as an end line.
        /// </summary>
        private const String A2L_END_TAG = "/end";

        /// <summary>
        /// ParseProject takes the text after this marker on a project line as an include reference.
        /// </summary>
        private const String A2L_INCLUDE_TAG = "/include";

        /// <summary>
        /// Comment markers used by ClearComments, IsComment and ContainsComment; the block tests
        /// use plain Contains, so markers inside quoted text also count there.
        /// </summary>
        private const String COMMENT_BLOCK_START_TAG = "/*";

        private const String COMMENT_BLOCK_END_TAG = "*/";

        private const String COMMENT_SINGLE_TAG = "//";

        /// <summary>
        /// Group 1 captures everything from the first quote after DEFAULT_VALUE to the quote that
        /// ends the line; the greedy match means inner quotes stay in the capture.
        /// </summary>
        private const String DEFAULT_VALUE_REGEX = "^\\s*DEFAULT_VALUE\\s+\"(.*)\"$";

        /// <summary>
        /// Matches a whole line "/begin IF_DATA XCPplus n", where n is 0x-prefixed hex or decimal
        /// and only trailing whitespace may follow; the single capture group holds n, which
        /// Regex.Split returns as a piece.
        /// </summary>
        private const String IF_DATA_XCPPLUS_REGEX = "^\\/begin\\s+IF_DATA\\s+XCPplus\\s+\\b(0x[0-9A-Fa-f]+|\\d+)\\b\\s*$";

        #endregion Private Const Fields

        #region Public Static Methods

        /// <summary>
        /// Splits on single-character delimiters except inside double quotes, and keeps the quote
        /// characters in the tokens; each delimiter is compared as a one-character string. Empty
        /// tokens are never emitted. Example with delimiter " ": a "b c"  d gives [a, "b c", d]. A
        /// backslash before a quote is dropped and the quote is kept as a literal that does not
        /// toggle quoting.
        /// </summary>
        public static String[] SplitDelimitersIgnoreBetweenQuotes(string value, string[] delimiters, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            // The static builder and list are shared across calls, so both are reset first; the
            // caller gets a new array from ToArray.
            mStringSplitterHelper.Clear();
            mStringSplitterHelperList.Clear();

            bool quote = false;
            int len = value.Length;
            char c;

            for (int i = 0; i < len; i++)
            {
                c = value[i];

                // escaping "
                if (i + 1 < len && c == '\\' && value[i + 1] == '"')
                {
                    // Skips the backslash and appends only the quote, without flipping the quote
                    // state, so text like "x \" y" stays one token.
                    i++;
                    c = value[i];
                }
                else
                {
                    // A delimiter outside quotes ends the current token; runs of delimiters flush
                    // only non-empty text, which is why no empty entries appear.
                    if (delimiters.Contains(c.ToString()) && quote == false)
                    {
                        if (mStringSplitterHelper.Length > 0)
                        {
                            mStringSplitterHelperList.Add(mStringSplitterHelper.ToString());
                            mStringSplitterHelper.Clear();
                        }
                        continue;
                    }

                    // The quote toggles the state but is still appended below, so quoted tokens
                    // keep their quotes.
                    if (c == '"') quote = !quote;
                }

                mStringSplitterHelper.Append(c);
            }

            // Flushes the last token when the text does not end with a delimiter.
            if (mStringSplitterHelper.Length > 0)
            {
                mStringSplitterHelperList.Add(mStringSplitterHelper.ToString());
                mStringSplitterHelper.Clear();
            }

            return mStringSplitterHelperList.ToArray();
        }

        /// <summary>
        /// Strips comments in place. The guard skips all work unless both block markers, or the
        /// single marker, appear somewhere in the text. Null or empty input is left unchanged.
        /// </summary>
        public static void ClearComments(ref String value)
        {
            if (String.IsNullOrEmpty(value)) return;
            if ((value.Contains(COMMENT_BLOCK_START_TAG) && value.Contains(COMMENT_BLOCK_END_TAG))
                || value.Contains(COMMENT_SINGLE_TAG))
            {
                //block comments, each from its start tag to the first end tag after it
                int start, end;
                while ((start = value.IndexOf(COMMENT_BLOCK_START_TAG)) >= 0 && (end = value.IndexOf(COMMENT_BLOCK_END_TAG, start)) >= 0)
                    value = value.Remove(start, end - start + COMMENT_BLOCK_END_TAG.Length);

                //single comment
                int single = IndexOfOutsideQuotes(value, COMMENT_SINGLE_TAG);
                // A line whose trimmed text begins with "//" becomes empty. Otherwise the text is
                // cut at the first "//" outside quotes, so NAME "a//b" // c becomes NAME "a//b"
                // followed by the space before the comment.
                if (value.Trim().StartsWith(COMMENT_SINGLE_TAG))
                    value = String.Empty;
                else if (single >= 0)
                    value = value.Substring(0, single);
            }
        }

        /// <summary>
        /// Scans left to right and tracks quote state; a quote preceded by a backslash does not
        /// toggle it. Returns the first ordinal match of tag found outside quotes, or -1 if there
        /// is none.
        /// </summary>
        private static Int32 IndexOfOutsideQuotes(String value, String tag)
        {
            bool quote = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"' && (i == 0 || value[i - 1] != '\\')) quote = !quote;
                else if (!quote && String.CompareOrdinal(value, i, tag, 0, tag.Length) == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// Plain substring replace of the enum name everywhere in the text, including where it is
        /// part of a longer word; the A2ML overload below checks word boundaries instead.
        /// </summary>
        public static void RemoveKeyword(ASAP2_KEYWORDS keyword, ref String value)
        {
            if (String.IsNullOrEmpty(value)) return;
            if (value.Contains(keyword.ToString()))
            {
                value = value.Replace(keyword.ToString(), String.Empty);
            }
        }

        /// <summary>
        /// Strips "/begin KEYWORD" with exactly one space between the two words, after skipping
        /// leading whitespace, and returns the rest. Example: "  /begin MEASUREMENT speed" returns
        /// " speed". Text that does not start this way is returned unchanged.
        /// </summary>
        public static String RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS keyword, String value)
        {
            String beginTag = A2L_BEGIN_TAG + " " + keyword.ToString();
            if (value.TrimStart().StartsWith(beginTag))
            {
                return value.TrimStart().Substring(beginTag.Length);
            }
            return value;
        }

        /// <summary>
        /// Removes the keyword only where it stands as a whole word with whitespace or the text
        /// edge on both sides. Every occurrence is first replaced by a "***" placeholder. Each pass
        /// then resolves the leftmost placeholder: it is dropped when it has word boundaries, or
        /// turned back into the keyword text otherwise. Example: "/begin IF_DATA XCP" becomes
        /// "/begin  XCP", while "MY_IF_DATA" is restored unchanged.
        /// </summary>
        public static void RemoveKeyword(A2ML_KEYWORDS keyword, ref String value)
        {
            if (String.IsNullOrEmpty(value)) return;
            //special route for matched keyword :)
            if (value.Contains(keyword.ToString()))
            {
                var asterisk = "***";

                var idx = 0;
                var keywordStr = keyword.ToString();
                var keywordStrLen = keywordStr.Length;
                value = value.Replace(keywordStr, asterisk);
                // Each pass resolves exactly one placeholder; restored text no longer contains
                // "***", so the next IndexOf finds the next unresolved one.
                while (true)
                {
                    idx = value.IndexOf(asterisk);
                    if (idx < 0) break;
                    else if (idx == 0) //beginning
                    {
                        //end?
                        if (asterisk.Length == value.Length)
                        {
                            //remove entire asterisk
                            value = value.Remove(idx, asterisk.Length);
                        }
                        else if (Char.IsWhiteSpace(value[asterisk.Length])) //next is valid delimiter?
                        {
                            //remove entire asterisk
                            value = value.Remove(idx, asterisk.Length);
                        }
                        else
                        {
                            // No whitespace follows, so the keyword is the start of a longer word
                            // and its original text is put back.
                            value = value.Remove(idx, asterisk.Length);
                            value = value.Insert(idx, keywordStr);
                        }

                    }
                    else //everywhere else middle+end
                    {
                        //delimieter before and after?
                        if (Char.IsWhiteSpace(value[idx - 1]) && (idx + asterisk.Length == value.Length || Char.IsWhiteSpace(value[idx + asterisk.Length])))
                        {
                            //remove entire asterisk
                            value = value.Remove(idx, asterisk.Length);
                        }
                        else
                        {
                            // The keyword is missing whitespace on one side, so it is part of a
                            // longer word and its original text is restored.
                            value = value.Remove(idx, asterisk.Length);
                            value = value.Insert(idx, keywordStr);
                        }
                    }

                    // find more matches
                    if (!value.Contains(asterisk))
                        break;
                }
            }
        }

        /// <summary>
        /// Comments go first, so a keyword that appears only inside a comment is not counted and
        /// removed with the rest.
        /// </summary>
        public static void RemoveKeywordAndComments(ASAP2_KEYWORDS keyword, ref String value)
        {
            ClearComments(ref value);
            RemoveKeyword(keyword, ref value);
        }

        /// <summary>
        /// Checks if line is comment
        /// </summary>
        public static Boolean IsComment(ref String value)
        {
            if (String.IsNullOrEmpty(value)) return false;
            return ((value.StartsWith(COMMENT_BLOCK_START_TAG) && value.EndsWith(COMMENT_BLOCK_END_TAG))
                  || (value.StartsWith(COMMENT_BLOCK_START_TAG) && !value.Contains(COMMENT_BLOCK_END_TAG)) //needed for brackets inside
                  || value.StartsWith(COMMENT_SINGLE_TAG));
        }

        /// <summary>
        /// Checks if line contains comment
        /// </summary>
        public static Boolean ContainsComment(ref String value)
        {
            if (String.IsNullOrEmpty(value)) return false;
            // Same test ClearComments uses to decide whether to do anything; a "//" inside quotes
            // also makes this true.
            return ((value.Contains(COMMENT_BLOCK_START_TAG) && value.Contains(COMMENT_BLOCK_END_TAG)) || value.Contains(COMMENT_SINGLE_TAG));
        }

        /// <summary>
        /// Checks if line will be ignored
        /// </summary>
        public static Boolean IgnoreLine(ref String value)
        {
            // Blank lines and lines starting with "//" are ignored, and so is any other line
            // without a keyword. The keyword lookup strips comments from the caller's string
            // through ref as a side effect.
            if (String.IsNullOrWhiteSpace(value) || value.StartsWith(COMMENT_SINGLE_TAG)) return true;
            return !ContainsASAP2Keyword(ref value);
        }

        /// <summary>
        /// Checks if line contains ASAP2 key word
        /// </summary>
        public static Boolean ContainsASAP2Keyword(ref String value)
        {
            ASAP2_KEYWORDS keyword;
            // The found keyword is discarded; only whether one exists matters. The comment
            // stripping still changes the caller's string.
            return GetASAP2Keyword(ref value, out keyword);
        }

        /// <summary>
        /// Checks if line is ASAP2 key word.
        /// </summary>
        public static Boolean IsASAP2Keyword(ref String value, ASAP2_KEYWORDS keyword)
        {
            // Contains is only a quick filter. On a copy, so the caller's text is untouched,
            // comments and tags are removed and the keyword becomes "#####". It must then lead the
            // line and be followed by whitespace or nothing. Example: "/begin MEASUREMENT speed"
            // gives "##### speed", and index 5 is a space, so the result is true.
            // "ECU_ADDRESS_EXTENSION 0" tested for ECU_ADDRESS gives "#####_EXTENSION 0", and '_'
            // follows, so the result is false. Math.Min keeps the index inside the string.
            var result = (!String.IsNullOrWhiteSpace(value) && value.Contains(keyword.ToString()));
            if (result)
            {
                var line = String.Copy(value);
                ClearComments(ref line);
                line = line.Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Replace(keyword.ToString(), "#####").TrimStart();
                return line.StartsWith("#") && (String.IsNullOrWhiteSpace(line.Replace("#####", String.Empty))
                    || Char.IsWhiteSpace(line, Math.Min(line.LastIndexOf("#") + 1, line.Length - 1)));
            }
            return false;
        }

        public static Boolean IsA2MLKeyword(ref String value, A2ML_KEYWORDS keyword)
        {
            // Same leading-whole-word test as IsASAP2Keyword, applied to an A2ML keyword name.
            var result = (!String.IsNullOrWhiteSpace(value) && value.Contains(keyword.ToString()));
            if (result)
            {
                var line = String.Copy(value);
                ClearComments(ref line);
                line = line.Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Replace(keyword.ToString(), "#####").TrimStart();
                return line.StartsWith("#") && (String.IsNullOrWhiteSpace(line.Replace("#####", String.Empty))
                    || Char.IsWhiteSpace(line, Math.Min(line.LastIndexOf("#") + 1, line.Length - 1)));
            }
            return false;
        }

        public static Boolean IsBeginASAP2Keyword(ref String value, ASAP2_KEYWORDS keyword)
        {
            // Two independent substring tests: "/begin" and the keyword name may appear anywhere
            // in the line, not necessarily next to each other.
            return (IsBeginTag(ref value) && value.Contains(keyword.ToString()));
        }

        public static Boolean IsEndASAP2Keyword(ref String value, ASAP2_KEYWORDS keyword)
        {
            // True for any line containing "/end" that also contains the keyword text anywhere,
            // for example "/end MEASUREMENT".
            return (IsEndTag(ref value) && value.Contains(keyword.ToString()));
        }

        public static Boolean IsEndA2MLKeyword(ref String value, A2ML_KEYWORDS keyword)
        {
            return (IsEndTag(ref value) && value.Contains(keyword.ToString()));
        }

        /// <summary>
        /// Checks if line is END tag for ASAP2
        /// </summary>
        public static Boolean IsEndTag(ref String value)
        {
            // Substring test, so "/end" inside quoted text also makes a line count as an end line.
            return (!String.IsNullOrWhiteSpace(value) && value.Contains(A2L_END_TAG));
        }

        /// <summary>
        /// Checks if line is BEGIN tag for ASAP2
        /// </summary>
        public static Boolean IsBeginTag(ref String value)
        {
            return (!String.IsNullOrWhiteSpace(value) && value.Contains(A2L_BEGIN_TAG));
        }

        /// <summary>
        /// Gets ASAP2 key word
        /// </summary>
        public static Boolean GetASAP2Keyword(ref String value, out ASAP2_KEYWORDS keyword)
        {
            // The out value is meaningful only when true is returned; otherwise it stays A2ML,
            // which callers such as the measurement switch treat as no keyword. Comments are
            // stripped from the caller's string first. The first enum value, in the order
            // Enum.GetValues returns, that passes IsASAP2Keyword wins.
            keyword = ASAP2_KEYWORDS.A2ML;
            ClearComments(ref value);

            foreach (var tag in (ASAP2_KEYWORDS[])Enum.GetValues(typeof(ASAP2_KEYWORDS)))
            {
                if (IsASAP2Keyword(ref value, tag))
                {
                    keyword = tag;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads until next keyword or end of file appeared
        /// </summary>
        public static void ReadToNextASAPKeywordOrEndTag(ref String value, StreamReader reader, out String result)
        {
            Int64 pos;
            ASAP2_KEYWORDS keyword;
            var str = new StringBuilder(value);
            do
            {
                // The result collects comment-free lines, joined without separators, after the
                // starting text. The first line that holds a keyword is left in value and not
                // appended, so the caller can handle it next. If the reader is already at its end,
                // ReadLine yields null, which appends nothing.
                pos = reader.BaseStream.Position;
                value = reader.ReadLine();
                ClearComments(ref value);
                if (GetASAP2Keyword(ref value, out keyword)) //never comes after END
                {
                    break;
                }
                else
                {
                    str.Append(value);
                }
            }
            while (!reader.EndOfStream);
            result = str.ToString();
        }

        /// <summary>
        /// Gets A2ML key word
        /// </summary>
        public static Boolean GetA2MLKeyword(ref String value, out A2ML_KEYWORDS keyword)
        {
            // Same search over A2ML keywords; when nothing matches, the out value stays IF_DATA
            // and only the false return tells the caller.
            keyword = A2ML_KEYWORDS.IF_DATA;
            ClearComments(ref value);
            foreach (var tag in (A2ML_KEYWORDS[])Enum.GetValues(typeof(A2ML_KEYWORDS)))
            {
                if (IsA2MLKeyword(ref value, tag))
                {
                    keyword = tag;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A "0x" or "0X" prefix selects invariant hex parsing of the rest; anything else is parsed
        /// as a decimal integer with the default Int32.TryParse rules. Hex is read as a bit
        /// pattern, so "0xFFFFFFFF" gives -1, "0x1F" gives 31, and "1F" fails.
        /// </summary>
        public static Boolean TryParseIntHexDec(String value, out Int32 result)
        {
            var upper = value.Trim().ToUpper();
            if (upper.StartsWith("0X"))
            {
                return Int32.TryParse(upper.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            }
            else
            {
                return Int32.TryParse(upper, out result);
            }
        }

        /// <summary>
        /// Same prefix rule for 64 bits; "0x80000000" gives 2147483648 here, where the Int32
        /// version gives a negative number.
        /// </summary>
        public static Boolean TryParseLongHexDec(String value, out Int64 result)
        {
            var upper = value.Trim().ToUpper();
            if (upper.StartsWith("0X"))
            {
                return Int64.TryParse(upper.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            }
            else
            {
                return Int64.TryParse(upper, out result);
            }
        }

        /// <summary>
        /// Unsigned 32-bit version: "0xFFFFFFFF" gives 4294967295, and a negative decimal such as
        /// "-1" fails.
        /// </summary>
        public static Boolean TryParseUIntHexDec(String value, out UInt32 result)
        {
            var upper = value.Trim().ToUpper();
            if (upper.StartsWith("0X"))
            {
                return UInt32.TryParse(upper.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            }
            else
            {
                return UInt32.TryParse(upper, out result);
            }
        }

        /// <summary>
        /// Byte version: "0xFF" and "255" both give 255; "0x100" fails on overflow.
        /// </summary>
        public static Boolean TryParseByteHexDec(String value, out Byte result)
        {
            var upper = value.Trim().ToUpper();
            if (upper.StartsWith("0X"))
            {
                return Byte.TryParse(upper.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            }
            else
            {
                return Byte.TryParse(upper, out result);
            }
        }

        /// <summary>
        /// UInt16 version: "0xFFFF" gives 65535, and "65536" fails on overflow.
        /// </summary>
        public static Boolean TryParseUShortHexDec(String value, out UInt16 result)
        {
            var upper = value.Trim().ToUpper();
            if (upper.StartsWith("0X"))
            {
                return UInt16.TryParse(upper.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            }
            else
            {
                return UInt16.TryParse(upper, out result);
            }
        }

        /// <summary>
        /// True only for an IF_DATA line that, once "/begin" is removed, has exactly two tokens,
        /// IF_DATA and the tag, compared case-insensitively. Example: "/begin IF_DATA XCP" with tag
        /// "xcp" gives true. "/begin IF_DATA XCPplus 0x0103" has three tokens and gives false;
        /// MatchesIfDataXCPplusTag handles that form. Comments are stripped only from the local
        /// copy of value.
        /// </summary>
        public static Boolean MatchesIfDataTag(String value, String tag)
        {
            ClearComments(ref value);
            ASAP2_KEYWORDS key;
            if (String.IsNullOrWhiteSpace(value) || String.IsNullOrWhiteSpace(tag)
                || !GetASAP2Keyword(ref value, out key) || key != ASAP2_KEYWORDS.IF_DATA)
                return false;

            var lineItems = value.Replace(A2L_BEGIN_TAG, String.Empty).Trim().Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (lineItems == null || lineItems.Length != 2 || !lineItems[1].Trim().ToUpper().Equals(tag.ToUpper()))
                return false;

            return true;
        }

        public static Boolean MatchesIfDataXCPplusTag(String value, out Int32 version)
        {
            // No comments are stripped here, and the pattern is anchored to the whole line, so a
            // trailing comment makes the match fail.
            if (Regex.IsMatch(value, IF_DATA_XCPPLUS_REGEX))
            {
                // Regex.Split with a capture group returns the captured number between empty
                // pieces; after blanks are filtered, "/begin IF_DATA XCPplus 0x0103" leaves
                // ["0x0103"], which parses to 259.
                var splits = Regex.Split(value, IF_DATA_XCPPLUS_REGEX).Where(x => !String.IsNullOrWhiteSpace(x)).ToArray();
                if (splits != null && splits.Length == 1 && TryParseIntHexDec(splits[0], out version))
                    return true;
            }
            // version is 0 whenever the line does not match or the number does not parse.
            version = 0;
            return false;
        }

        public static void RemoveEmptyEntries(ref String[] value)
        {
            //no empty entries
            if (value == null || value.Length == 0) return;
            // Trims each entry, drops blank ones, then joins with newlines and splits again. An
            // entry with an embedded line break therefore comes back as several entries. A null or
            // empty array is left as it is.
            StringBuilder builder = new StringBuilder();
            foreach (var entry in value)
            {
                if (!String.IsNullOrWhiteSpace(entry.Trim()))
                {
                    builder.AppendLine(entry.Trim());
                }
            }
            value = builder.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void CheckCancellation(ref BackgroundWorker worker)
        {
            // Throws only when a worker is given, supports cancellation and has a request pending;
            // the exception carries the cancel out of every parse loop that calls this.
            if (worker != null && worker.WorkerSupportsCancellation && worker.CancellationPending)
                throw new OperationCanceledException();
        }

        #endregion Public Static Methods

        #region Public Static Parse Methods

        /// <summary>
        /// Parses ASAP2 version
        /// </summary>
        public static void ParseASAPVersion(String value, ref ASAPDatabase database)
        {
            // End-tag and blank lines are ignored. The rest, without keyword and comments, must be
            // exactly two tokens of plain digits; NumberStyles.None rejects signs and separators.
            // Example: "ASAP2_VERSION 1 61" gives major 1 and upgrade 61, while "1.61" is one
            // token and throws the length error.
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value)) return;
            RemoveKeywordAndComments(ASAP2_KEYWORDS.ASAP2_VERSION, ref value);

            Int32 major, upgrade;
            String[] asapVersion = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

            if (asapVersion == null || asapVersion.Length != 2)
                throw new XCPException("Invalid length of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");
            if (!Int32.TryParse(asapVersion[0], NumberStyles.None, CultureInfo.InvariantCulture, out major))
                throw new XCPException("Invalid version number of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");
            if (!Int32.TryParse(asapVersion[1], NumberStyles.None, CultureInfo.InvariantCulture, out upgrade))
                throw new XCPException("Invalid upgrade number of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");

            database.ASAPVersion = major;
            database.ASAPUpgradeVersion = upgrade;
        }

        /// <summary>
        /// Parses project
        /// </summary>
        public static void ParseProject(ref String value, ref Boolean holdlast, ref StreamReader reader, ref ASAPDatabase database, ref BackgroundWorker worker)
        {
            // value, the project start line, is only checked here; name, description and includes
            // come from the lines read after it.
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value)) return;
            List<String> lines = new List<String>();

            // Reset so the caller reads its next line normally unless a MODULE line is handed
            // back.
            holdlast = false;
            String line = reader.ReadLine();
            do
            {
                CheckCancellation(ref worker);

                ASAP2_KEYWORDS keyword;
                if (GetASAP2Keyword(ref line, out keyword) && keyword == ASAP2_KEYWORDS.MODULE) //we cant have more modules per project
                {
                    // The MODULE line is returned in value with holdlast set, so the caller parses
                    // it without reading past it.
                    holdlast = true;
                    value = line;
                    break;
                }

                // The header is parsed here, while the reader is at its lines, up to the header end
                // line, so none of its lines count as project elements.
                if (GetASAP2Keyword(ref line, out keyword) && keyword == ASAP2_KEYWORDS.HEADER)
                {
                    ParseHeader(line, ref reader, ref database, ref worker);
                    // Set to null so the comment and blank checks skip it; ParseHeader has already
                    // consumed the lines through the header end.
                    line = null;
                }

                ClearComments(ref line);
                if (!String.IsNullOrWhiteSpace(line))
                {
                    lines.Add(line);
                }
                line = reader.ReadLine();
            }
            while (!reader.EndOfStream);

            // An exhausted reader after the loop counts as a file without a module.
            if (reader.EndOfStream)
                throw new XCPException("No module exists in this A2L file!", ASAP2_KEYWORDS.PROJECT, "ParseProject");
            // The first two collected lines are taken in order, for example MyProject and "Demo
            // project"; quotes in the description are kept.
            if (lines.Count < 2)
                throw new XCPException("Project must contain at least 2 elements!", ASAP2_KEYWORDS.PROJECT, "ParseProject");

            String item = lines[0];
            lines.RemoveAt(0);
            database.ProjectName = item.Trim();
            item = lines[0];
            lines.RemoveAt(0);
            database.ProjectDescription = item.Trim();

            if (lines.Count > 0)
            {
                for (Int32 i = 0; i < lines.Count; i++)
                {
                    item = lines[i];
                    // The text after "/include", trimmed, is stored as a reference; collected
                    // lines without that marker are dropped.
                    if (item.Contains(A2L_INCLUDE_TAG))
                    {
                        database.ProjectIncludeReferences.Add(item.Replace(A2L_INCLUDE_TAG, String.Empty).Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Parses project header
        /// </summary>
        public static void ParseHeader(String value, ref StreamReader reader, ref ASAPDatabase database, ref BackgroundWorker worker)
        {
            // Starts at the header's own opening line and checks each line until the "/end HEADER"
            // line. Tokens are split without stripping comments, so a trailing comment, or a
            // quoted value containing spaces, gives more than two tokens and the field is skipped.
            // VERSION has its quotes removed, and PROJECT_NO is stored as it is.
            do
            {
                CheckCancellation(ref worker);
                String[] values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.HEADER))
                {
                    break;
                }
                else if (IsASAP2Keyword(ref value, ASAP2_KEYWORDS.VERSION) && values != null && values.Length == 2)
                {
                    database.ProjectVersion = values[1].Trim().Replace("\"", String.Empty);
                }
                else if (IsASAP2Keyword(ref value, ASAP2_KEYWORDS.PROJECT_NO) && values != null && values.Length == 2)
                {
                    database.ProjectNumber = values[1].Trim();
                }
                value = reader.ReadLine();
            }
            while (!reader.EndOfStream);

            // Running out of lines before the header end is treated as a malformed header.
            if (reader.EndOfStream)
                throw new XCPException("Invalid Project Header!", ASAP2_KEYWORDS.HEADER, "ParseHeader");
        }

        /// <summary>
        /// Parses module
        /// </summary>
        public static void ParseModule(ref String value, ref Boolean holdlast, ref StreamReader reader, out ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            // Accumulates lines, the "/begin MODULE" line included, until the first line with a
            // keyword other than MODULE. The collected text, without "/begin" and "MODULE", must
            // come to exactly two lines, name and description. Example: "/begin MODULE ECU"
            // followed by "Engine control" in quotes gives name ECU and description Engine control
            // without quotes. Name and description on a single line give one entry and throw.
            if (String.IsNullOrWhiteSpace(value))
                throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
            ClearComments(ref value);
            // Stays null unless the header text parses; every failure path throws, so callers get
            // a device on a normal return.
            asapdevice = null;

            String[] values;
            ASAP2_KEYWORDS key;
            String name, description;
            var builder = new StringBuilder();
            do
            {
                CheckCancellation(ref worker);
                if (GetASAP2Keyword(ref value, out key) && key != ASAP2_KEYWORDS.MODULE)
                {
                    String headerText = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.MODULE, ref headerText);
                    values = headerText.Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (values == null || values.Length != 2 || String.IsNullOrEmpty(values[0]))
                        throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
                    name = values[0].Trim();
                    description = values[1].Replace("\"", String.Empty).Trim();
                    asapdevice = new ASAPDevice(name, description);
                    break;
                }
                else
                {
                    // Each line goes in on its own line, so the header text can later be split
                    // back into lines.
                    builder.AppendLine(value);
                    value = reader.ReadLine();
                    ClearComments(ref value);
                }
            }
            while (!reader.EndOfStream);

            // The keyword line that ended the header is left in value with holdlast set, so the
            // caller handles it next.
            if (reader.EndOfStream) throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
            if (GetASAP2Keyword(ref value, out key))
                holdlast = true;
        }

        /// <summary>
        /// Parses measurement
        /// </summary>
        public static void ParseMeasurement(String value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            // Works in two phases. First, lines are gathered until "/end MEASUREMENT" or another
            // keyword line; the gathered text, split on whitespace outside quotes, must give
            // exactly eight fields: name, description, datatype, conversion, resolution, accuracy,
            // lower limit and upper limit. Then optional keyword lines are applied until a
            // MEASUREMENT keyword line, and the result is added to the device.
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value)) return;
            Measurement measurement = null;
            ClearComments(ref value);
            //read main part
            String name, description;
            DATATYPE datatype;
            String conversion; Int32 resolution; Single accuracy, lowerlimit, upperlimit;
            String[] values;
            ASAP2_KEYWORDS key;
            var builder = new StringBuilder(value);

            do
            {
                CheckCancellation(ref worker);
                value = reader.ReadLine();
                ClearComments(ref value);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEASUREMENT) || (GetASAP2Keyword(ref value, out key) && key != ASAP2_KEYWORDS.MEASUREMENT))
                {
                    // Quoted descriptions with spaces stay one field because the split respects
                    // quotes; the begin tag is removed only when it is followed by exactly one
                    // space.
                    values = SplitDelimitersIgnoreBetweenQuotes(RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.MEASUREMENT, builder.ToString()), WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    if (values == null || values.Length != 8)
                        throw new XCPException("Invalid default measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                    name = values[0].Replace(A2L_BEGIN_TAG, String.Empty).Replace("MEASUREMENT", String.Empty).Trim();
                    description = values[1].Trim().Trim('"').Trim();

                    //datatype
                    if (!Enum.TryParse(values[2].Trim(), out datatype))
                        throw new XCPException("Invalid measurement datatype!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");

                    //conversion name
                    conversion = values[3].Replace("\"", String.Empty).Trim();

                    //resolution
                    if (!Int32.TryParse(values[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out resolution))
                        throw new XCPException("Invalid measurement resolution!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");

                    //accuracy
                    Int64 hexValue;
                    // Single parsing with NumberStyles.Any does not accept a 0x prefix, so hex
                    // values take the fallback path; for example "0xFF" fails here and then gives
                    // 255.
                    if (!Single.TryParse(values[5].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out accuracy))
                    {
                        if (!TryParseLongHexDec(values[5].Trim(), out hexValue))
                            throw new XCPException("Invalid measurement accuracy!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        accuracy = hexValue;
                    }

                    //lower limit
                    if (!Single.TryParse(values[6].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out lowerlimit))
                    {
                        if (!TryParseLongHexDec(values[6].Trim(), out hexValue))
                            throw new XCPException("Invalid measurement lower limit!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        lowerlimit = hexValue;
                    }

                    //upper limit
                    if (!Single.TryParse(values[7].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out upperlimit))
                    {
                        if (!TryParseLongHexDec(values[7].Trim(), out hexValue))
                            throw new XCPException("Invalid measurement upper limit!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        upperlimit = hexValue;
                    }

                    //new measurement basic!
                    measurement = new Measurement(name, description, datatype, conversion, resolution, accuracy, lowerlimit, upperlimit);
                    // The module-wide byte order from MOD_COMMON is set first, so a BYTE_ORDER
                    // line read in the second phase overrides it.
                    if (asapdevice.ModCommon.HasValue) measurement.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;
                    break;
                }
                builder.AppendLine(value);
            } while (!reader.EndOfStream);

            // Running out of lines before the main part ends is an error; the null check below
            // covers a loop that ended without building a measurement.
            if (reader.EndOfStream)
                throw new XCPException("Invalid Measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");

            if (measurement == null)
                throw new XCPException("Invalid Measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");

            //reading of additional parameters of measurement
            do
            {
                CheckCancellation(ref worker);
                // The line that ended the first phase is processed first; "/end MEASUREMENT" stops
                // the loop at once. Lines without a keyword leave key as A2ML, which matches no
                // case and is skipped.
                if (GetASAP2Keyword(ref value, out key) && key == ASAP2_KEYWORDS.MEASUREMENT) break;
                switch (key)
                {
                    case ASAP2_KEYWORDS.ECU_ADDRESS:
                        // Expects exactly two tokens, such as ECU_ADDRESS 0x1234; hex above
                        // 0x7FFFFFFF is read as a negative Int32.
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        Int32 address;
                        if (values == null || values.Length != 2 || !TryParseIntHexDec(values[1], out address))
                            throw new XCPException("Invalid ECU_ADDRESS in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ECU_ADDRESS, "ParseMeasurement");
                        measurement.ECUAddress = address;
                        break;

                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        Boolean success;
                        String displayidentifier;
                        // A false result aborts the whole parse with the measurement's name in the
                        // message.
                        success = ParseDisplayIdentifier(value, out displayidentifier);
                        if (!success)
                            throw new XCPException("Invalid DISPLAY_IDENTIFIER in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseMeasurement");
                        measurement.DisplayIdentifier = displayidentifier;
                        break;

                    case ASAP2_KEYWORDS.FORMAT:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2)
                            throw new XCPException("Invalid FORMAT in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.FORMAT, "ParseMeasurement");
                        // Only quotes at the ends are stripped, so FORMAT "%6.2" stores %6.2; a
                        // format containing spaces gives more than two tokens and throws.
                        measurement.Format = values[1].TrimStart('"').TrimEnd('"');
                        break;

                    case ASAP2_KEYWORDS.READ_WRITE:
                        // READ_WRITE takes no arguments; its presence alone sets the flag.
                        measurement.IsReadWrite = true;
                        break;

                    case ASAP2_KEYWORDS.ARRAY_SIZE:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2 || !TryParseIntHexDec(values[1], out address))
                            throw new XCPException("Invalid ARRAY_SIZE in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ARRAY_SIZE, "ParseMeasurement");
                        // address is reused as a scratch variable; the parsed count becomes the
                        // array size.
                        measurement.ArraySize = address;
                        break;

                    case ASAP2_KEYWORDS.BIT_MASK:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2 || !TryParseIntHexDec(values[1], out address))
                            throw new XCPException("Invalid BIT_MASK in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.BIT_MASK, "ParseMeasurement");
                        measurement.BitMask = address;
                        break;

                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        // Enum.TryParse here is case-sensitive, and the initial value is
                        // overwritten or the parse throws.
                        BYTE_ORDER bo = BYTE_ORDER.MSB_LAST;
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out bo))
                            throw new XCPException("Invalid BYTE_ORDER in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseMeasurement");
                        measurement.ByteOrder = bo;
                        break;

                    case ASAP2_KEYWORDS.BIT_OPERATION:
                        BitOperation bitOperation;
                        // The reader is passed along because this keyword's data is handed to a
                        // helper that receives the stream.
                        ParseBitOperation(value, ref reader, out bitOperation, ref worker);
                        measurement.BitOperation = bitOperation;
                        break;

                    case ASAP2_KEYWORDS.MAX_REFRESH:
                        MaxRefresh maxRefresh;
                        // Parsed from this line alone; no further lines are read for it.
                        ParseMaxRefresh(value, out maxRefresh);
                        measurement.MaxRefresh = maxRefresh;
                        break;

                    case ASAP2_KEYWORDS.VIRTUAL:
                        Virtual virtualMeasurement;
                        ParseVirtual(value, ref reader, out virtualMeasurement, ref worker);
                        measurement.Virtual = virtualMeasurement;
                        break;

                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        FunctionList functionList;
                        ParseFunctionList(value, ref reader, out functionList, ref worker);
                        measurement.FunctionList = functionList;
                        break;

                    case ASAP2_KEYWORDS.ERROR_MASK:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2 || !TryParseIntHexDec(values[1], out address))
                            throw new XCPException("Invalid ERROR_MASK in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ERROR_MASK, "ParseMeasurement");
                        measurement.ErrorMask = address;
                        break;

                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2)
                            throw new XCPException("Invalid REF_MEMORY_SEGMENT in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseMeasurement");
                        measurement.ReferenceMemorySegment = values[1].TrimStart('"').TrimEnd('"');
                        break;

                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2 || !TryParseIntHexDec(values[1], out address))
                            throw new XCPException("Invalid ECU_ADDRESS_EXTENSION in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseMeasurement");
                        measurement.ECUAddressExtension = address;
                        break;

                    case ASAP2_KEYWORDS.MATRIX_DIM:
                        MatrixDim matrixDim;
                        ParseMatrixDim(value, out matrixDim);
                        measurement.MatrixDim = matrixDim;
                        break;

                    case ASAP2_KEYWORDS.ANNOTATION:
                        Annotation annotation;
                        ParseAnnotation(value, ref reader, out annotation, ref worker);
                        measurement.Annotation = annotation;
                        break;

                    case ASAP2_KEYWORDS.IF_DATA:
                        // Measurement-level IF_DATA content is skipped, not stored; the loop tests
                        // the current line first, so an IF_DATA block that ends on the same line
                        // stops at once.
                        while (!IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                        {
                            CheckCancellation(ref worker);
                            value = reader.ReadLine();
                            ClearComments(ref value);
                        }
                        break;
                }

                // Advances after each handled line; the loop also ends when the reader runs out.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Added once the second phase ends, with all optional fields applied.
            asapdevice.AddMeasurement(measurement);
        }
        #endregion Public Static Parse Methods
    }
}
