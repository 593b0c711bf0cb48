/*
 * Reads an ASAP2 (A2L) description line by line and turns its PROJECT, HEADER, MODULE and
 * MEASUREMENT blocks into ASAPDatabase, ASAPDevice and Measurement objects. Most parse methods
 * take the current line and an A2LStreamReader, read further lines themselves, strip comments with
 * ClearComments, and classify each line by asking GetASAP2Keyword which enum keyword it starts
 * with. Several blocks end at their "/end" line or at the first line that opens another keyword.
 * ParseProject and ParseModule then leave that line in value and set holdlast, so the line is not
 * lost. The quote-aware splitter shares two static buffers that each call clears first. Malformed
 * input throws XCPException, and a cancelled token throws OperationCanceledException between
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        /// <summary>
        /// These marks are used by IsComment and ContainsComment and are matched as plain text, so
        /// the same characters inside a quoted string also count.
        /// </summary>
        private const String COMMENT_BLOCK_START_TAG = "/*";

        private const String COMMENT_BLOCK_END_TAG = "*/";

        private const String COMMENT_SINGLE_TAG = "//";

        /// <summary>
        /// IsBeginTag, IsEndTag, the keyword checks and ParseProject match these tags as plain
        /// substrings anywhere in a line, not as whole tokens.
        /// </summary>
        private const string A2L_BEGIN_TAG = "/begin";

        private const string A2L_END_TAG = "/end";

        private const string A2L_INCLUDE_TAG = "/include";

        /// <summary>
        /// Matches a whole line that starts exactly with "/begin", with no leading whitespace, and
        /// names IF_DATA XCPplus in that case. It must end in one hex ("0x" prefix) or decimal
        /// number, optionally followed by whitespace; any other trailing text, a comment included,
        /// makes it fail.
        /// </summary>
        private const string IF_DATA_XCPPLUS_REGEX = @"^\/begin\s+IF_DATA\s+XCPplus\s+\b(0x[0-9A-Fa-f]+|\d+)\b\s*$";

        /// <summary>
        /// Captures everything between the first quote after DEFAULT_VALUE and a quote that must
        /// close the line; ".*" is greedy, so inner quotes stay in the capture.
        /// </summary>
        private const string DEFAULT_VALUE_REGEX = "^\\s*DEFAULT_VALUE\\s+\"(.*)\"$";

        /// <summary>
        /// Keeps the low 29 bits, the width of an extended CAN identifier; for example, 0x98FEF100
        /// masked gives 0x18FEF100.
        /// </summary>
        public const uint EXTENDED_CAN_IDENTIFIER_MASK = 0x1FFFFFFF;

        /// <summary>
        /// Only bit 31 is set, which lies outside the 29-bit identifier mask, so setting or
        /// clearing it leaves the masked identifier unchanged; 0x98FEF100 has it set.
        /// </summary>
        public const uint USES_EXTENDED_IDENTIFIERS_MASK = 0x80000000;

        /// <summary>
        /// Shared scratch buffer for SplitDelimitersIgnoreBetweenQuotes; it collects the current
        /// token and is cleared at the start of each call and after each token.
        /// </summary>
        internal static StringBuilder mStringSplitterHelper;

        /// <summary>
        /// Shared result list for the same splitter, cleared at the start of each call; the
        /// splitter returns a new array built from it, so a returned result is not overwritten by
        /// the next call.
        /// </summary>
        internal static List<String> mStringSplitterHelperList;

        /// <summary>
        /// Passed to String.Split and to SplitDelimitersIgnoreBetweenQuotes; the splitter tests
        /// each character as a one-character string, so multi-character entries only take effect in
        /// String.Split.
        /// </summary>
        private static string[] WHITESPACE_DELIMITERS;

        /// <summary>
        /// Used to cut text that was built with AppendLine back into separate entries, in
        /// RemoveEmptyEntries and ParseModule.
        /// </summary>
        private static string[] NEWLINE_DELIMITERS;

        /// <summary>
        /// Splits value on the given delimiters but keeps delimiters that fall between double
        /// quotes, and the quote characters stay in the pieces. A quote toggles the in-quotes flag.
        /// A backslash directly before a quote is dropped, and that quote is kept as a plain
        /// character without toggling. Empty pieces are never produced. For example, with a space
        /// delimiter, NAME "a b" 1 gives three pieces: NAME, "a b" and 1.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal static String[] SplitDelimitersIgnoreBetweenQuotes(string value, string[] delimiters, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            mStringSplitterHelper.Clear();
            mStringSplitterHelperList.Clear();
            bool escaped = false;

            int i = 0;
            int len = value.Length;
            char c;
            while (i < len)
            {
                c = value[i];
                // Escape case: skip the backslash and fall through to append the quote. This
                // bypasses both the delimiter test and the quote toggle, so an escaped quote never
                // opens or closes a quoted span.
                if (i + 1 < len && c == '\\' && value[i + 1] == '"')
                {
                    i++;
                    c = value[i];
                }
                else
                {
                    // A delimiter outside quotes ends the current token; consecutive delimiters
                    // are simply skipped, because an empty buffer is never added.
                    if (delimiters.Contains(c.ToString()) && !escaped)
                    {
                        if (mStringSplitterHelper.Length > 0)
                        {
                            mStringSplitterHelperList.Add(mStringSplitterHelper.ToString());
                            mStringSplitterHelper.Clear();
                        }
                        i++;
                        continue;
                    }
                    if (c == '"')
                    {
                        escaped = !escaped;
                    }
                }

                mStringSplitterHelper.Append(c);
                i++;
            }
            // Flush the last token, which has no delimiter after it.
            if (mStringSplitterHelper.Length > 0)
            {
                mStringSplitterHelperList.Add(mStringSplitterHelper.ToString());
                mStringSplitterHelper.Clear();
            }
            return mStringSplitterHelperList.ToArray();
        }

        internal static void ClearComments(ref string value)
        {
            // The same comment rules as ObdaFenCore's A2L parser: a "//" inside quotes and a "*/"
            // before any "/*" are kept, so "X \"a//b\" 1 // c" becomes "X \"a//b\" 1 ".
            XCPHelper.ClearComments(ref value);
        }

        /// <summary>
        /// Removes every occurrence of the keyword's enum name as a plain substring, with no
        /// word-boundary check. Removing MODULE from "/begin MODULE M1" leaves "/begin  M1", and
        /// the text would also be cut out of any longer name that contains it. A null or empty
        /// value is left as it is.
        /// </summary>
        internal static void RemoveKeyword(ASAP2_KEYWORDS keyword, ref string value)
        {
            if (!string.IsNullOrEmpty(value) && value.Contains(keyword.ToString()))
            {
                value = value.Replace(keyword.ToString(), string.Empty);
            }
        }

        /* 
         * Starting from the begining of a string to look for a tag.
         * If found, return the value removed from the tag first.
         * If not found, return the original value.
         */
        internal static string RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS keyword, string value)
        {
            // Leading whitespace is ignored, then only "/begin", exactly one space and the keyword
            // name are matched, so "/begin  MEASUREMENT" with two spaces is returned unchanged.
            // When it matches, the returned remainder starts right after the keyword and keeps its
            // leading whitespace.
            string toRemove = (A2L_BEGIN_TAG + ' ' + keyword.ToString());
            if (value.TrimStart().StartsWith(toRemove))
            {
                return value.TrimStart().Substring(toRemove.Length);
            }
            return value;
        }

        /// <summary>
        /// A2ML version of RemoveKeyword that removes the keyword only where it stands as a whole
        /// whitespace-separated word. Every occurrence is first replaced by "***". The loop then
        /// takes the first "***" each time and either deletes it or puts the keyword text back.
        /// Enum names cannot contain '*', so each pass removes one stub and the loop ends. For
        /// example, IF_DATA in "/begin IF_DATA XCP" becomes "/begin  XCP", but in "MY_IF_DATA" it
        /// is restored.
        /// </summary>
        internal static void RemoveKeyword(A2ML_KEYWORDS keyword, ref string value)
        {
            if (!string.IsNullOrEmpty(value) && value.Contains(keyword.ToString()))
            {
                string stub = "***";
                int index;
                string oldvalue = keyword.ToString();
                int oldlength = oldvalue.Length;

                value = value.Replace(oldvalue, stub);
                do
                {
                    index = value.IndexOf(stub);
                    if (index < 0)
                    {
                        break;
                    }
                    else if (index == 0)
                    {
                        // At the start of the string only what follows matters: the stub is
                        // deleted if it is the whole string or is followed by whitespace.
                        if (stub.Length == value.Length)
                        {
                            value = value.Remove(index, stub.Length);
                        }
                        else if (char.IsWhiteSpace(value[stub.Length]))
                        {
                            value = value.Remove(index, stub.Length);
                        }
                        else
                        {
                            value = value.Remove(index, stub.Length);
                            value = value.Insert(index, oldvalue);
                        }
                    }
                    else
                    {
                        // Elsewhere the stub needs whitespace before it, and either the end of the
                        // string or whitespace after it.
                        if (char.IsWhiteSpace(value[index - 1]) && (index + stub.Length == value.Length || char.IsWhiteSpace(value[index + stub.Length])))
                        {
                            value = value.Remove(index, stub.Length);
                        }
                        else
                        {
                            value = value.Remove(index, stub.Length);
                            value = value.Insert(index, oldvalue);
                        }
                    }
                }
                while (value.Contains(stub));
            }
        }

        /// <summary>
        /// Comments are cleared before the keyword is removed, so keyword text that appears only in
        /// a trailing comment goes away with the comment.
        /// </summary>
        internal static void RemoveKeywordAndComments(ASAP2_KEYWORDS keyword, ref string value)
        {
            ClearComments(ref value);
            RemoveKeyword(keyword, ref value);
        }

        internal static bool IsComment(ref string value)
        {
            return (!String.IsNullOrEmpty(value) &&
                ((value.StartsWith(COMMENT_BLOCK_START_TAG) && value.EndsWith(COMMENT_BLOCK_END_TAG)) ||
                (value.StartsWith(COMMENT_BLOCK_START_TAG) && !value.Contains(COMMENT_BLOCK_END_TAG)) ||
                (value.StartsWith(COMMENT_SINGLE_TAG))));
        }

        /// <summary>
        /// True if both block marks appear anywhere, in either order, or "//" appears anywhere,
        /// quoted text included; it only detects a comment and does not locate it.
        /// </summary>
        internal static bool ContainsComment(ref string value)
        {
            return !String.IsNullOrEmpty(value) && ((value.Contains(COMMENT_BLOCK_START_TAG) && value.Contains(COMMENT_BLOCK_END_TAG)) || (value.Contains(COMMENT_SINGLE_TAG)));
        }

        /// <summary>
        /// True when the line is null or whitespace, starts with "//", or holds no ASAP2 keyword.
        /// GetASAP2Keyword clears comments on its ref argument, so the caller's string comes back
        /// comment-free whenever the keyword check runs.
        /// </summary>
        internal static bool IgnoreLine(ref string value)
        {
            return (!(!String.IsNullOrWhiteSpace(value) && !value.StartsWith(COMMENT_SINGLE_TAG)) || !ContainsASAP2Keyword(ref value));
        }

        internal static bool ContainsASAP2Keyword(ref string value)
        {
            ASAP2_KEYWORDS keyword;
            return GetASAP2Keyword(ref value, out keyword);
        }

        /// <summary>
        /// Decides whether the line's first word is exactly this keyword. It works on a
        /// comment-free copy: every "/begin" and "/end" is deleted, each keyword occurrence becomes
        /// "#####", and leading whitespace is trimmed. The result must start with '#' and either
        /// hold only markers and whitespace or have whitespace after its last '#'. For example,
        /// "/begin MEASUREMENT x" gives "##### x" and passes. Tested for ECU_ADDRESS,
        /// "ECU_ADDRESS_EXTENSION 0" gives "#####_EXTENSION 0", where '_' follows the last '#', so
        /// it fails.
        /// </summary>
        internal static bool IsASAP2Keyword(ref string value, ASAP2_KEYWORDS keyword)
        {
            bool iscontained = !string.IsNullOrWhiteSpace(value) && value.Contains(keyword.ToString());
            if (iscontained)
            {
                string replacedvalue = string.Copy(value);
                ClearComments(ref replacedvalue);
                replacedvalue = replacedvalue.Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Replace(keyword.ToString(), "#####").TrimStart();
                return replacedvalue.StartsWith("#") && (string.IsNullOrWhiteSpace(replacedvalue.Replace("#####", string.Empty)) ||
                    char.IsWhiteSpace(replacedvalue, Math.Min(replacedvalue.LastIndexOf("#") + 1, replacedvalue.Length - 1)));
            }
            return false;
        }

        /// <summary>
        /// Same test as IsASAP2Keyword, checked against the A2ML keyword names.
        /// </summary>
        internal static bool IsA2MLKeyword(ref string value, A2ML_KEYWORDS keyword)
        {
            bool iscontained = !string.IsNullOrWhiteSpace(value) && value.Contains(keyword.ToString());
            if (iscontained)
            {
                string replacedvalue = string.Copy(value);
                ClearComments(ref replacedvalue);
                replacedvalue = replacedvalue.Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Replace(keyword.ToString(), "#####").TrimStart();
                return replacedvalue.StartsWith("#") && (string.IsNullOrWhiteSpace(replacedvalue.Replace("#####", string.Empty)) ||
                    char.IsWhiteSpace(replacedvalue, Math.Min(replacedvalue.LastIndexOf("#") + 1, replacedvalue.Length - 1)));
            }
            return false;
        }

        /// <summary>
        /// Looser than IsASAP2Keyword: true when "/begin" and the keyword name both occur anywhere
        /// in the line, in any order, as plain substrings.
        /// </summary>
        internal static bool IsBeginASAP2Keyword(ref string value, ASAP2_KEYWORDS keyword)
        {
            return IsBeginTag(ref value) && value.Contains(keyword.ToString());
        }

        /// <summary>
        /// Same loose test with "/end"; ParseHeader and ParseMeasurement use it to find the closing
        /// line of their blocks.
        /// </summary>
        internal static bool IsEndASAP2Keyword(ref string value, ASAP2_KEYWORDS keyword)
        {
            return IsEndTag(ref value) && value.Contains(keyword.ToString());
        }

        /// <summary>
        /// The A2ML form; ParseMeasurement uses it to skip a whole IF_DATA block up to a line that
        /// holds both "/end" and IF_DATA.
        /// </summary>
        internal static bool IsEndA2MLKeyword(ref string value, A2ML_KEYWORDS keyword)
        {
            return IsEndTag(ref value) && value.Contains(keyword.ToString());
        }

        /// <summary>
        /// Plain substring tests: any non-blank line containing "/end", or below "/begin", counts,
        /// wherever the tag occurs.
        /// </summary>
        internal static bool IsEndTag(ref string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.Contains(A2L_END_TAG);
        }

        internal static bool IsBeginTag(ref string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.Contains(A2L_BEGIN_TAG);
        }

        /// <summary>
        /// The caller's string is comment-stripped in place first. The method then returns the
        /// first keyword, in ascending order of the enum values, for which IsASAP2Keyword holds. On
        /// false, keyword stays at A2ML as a placeholder; ParseMeasurement's switch has no A2ML
        /// case, so such lines fall through it.
        /// </summary>
        internal static bool GetASAP2Keyword(ref string value, out ASAP2_KEYWORDS keyword)
        {
            keyword = ASAP2_KEYWORDS.A2ML;
            ClearComments(ref value);

            ASAP2_KEYWORDS[] keywords = Enum.GetValues(typeof(ASAP2_KEYWORDS)) as ASAP2_KEYWORDS[];
            foreach (var kw in keywords)
            {
                if (IsASAP2Keyword(ref value, kw))
                {
                    keyword = kw;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends each following comment-free line to value, with no separator, until it reads a
        /// line with any ASAP2 keyword or the stream ends. The keyword line is left in value and is
        /// not appended. At least one line is read even if value already holds a keyword. For
        /// example, "A" followed by the lines "B" and "/end MEASUREMENT" gives result "AB" and
        /// leaves value as "/end MEASUREMENT".
        /// </summary>
        internal static void ReadToNextASAPKeywordOrEndTag(ref string value, StreamReader reader, out string result)
        {
            var position = 0L;
            ASAP2_KEYWORDS asapkeyword;
            var sb = new StringBuilder(value);
            do
            {
                position = reader.BaseStream.Position;
                value = reader.ReadLine();
                ClearComments(ref value);
                if (GetASAP2Keyword(ref value, out asapkeyword))
                    break;
                sb.Append(value);
            } while (!reader.EndOfStream);
            result = sb.ToString();
        }

        /// <summary>
        /// A2ML counterpart of GetASAP2Keyword; on false, keyword stays at IF_DATA as a
        /// placeholder.
        /// </summary>
        internal static bool GetA2MLKeyword(ref string value, out A2ML_KEYWORDS keyword)
        {
            keyword = A2ML_KEYWORDS.IF_DATA;
            ClearComments(ref value);

            A2ML_KEYWORDS[] keywords = Enum.GetValues(typeof(A2ML_KEYWORDS)) as A2ML_KEYWORDS[];
            foreach (var kw in keywords)
            {
                if (IsA2MLKeyword(ref value, kw))
                {
                    keyword = kw;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All the hex/dec parsers follow one rule. After trimming, a "0x" or "0X" prefix selects
        /// NumberStyles.HexNumber for the rest; otherwise the plain TryParse reads a decimal with
        /// the current culture. Hex text allows no sign, and for signed types a full-width hex
        /// value is read as two's complement, so "0xFFFFFFFF" gives -1. Further examples: " 0x1A "
        /// gives 26, "-5" gives -5, and "0x" alone fails.
        /// </summary>
        internal static bool TryParseIntHexDec(string value, out int result)
        {
            String nvalue = value.Trim().ToUpper();
            if (nvalue.StartsWith("0X"))
            {
                return int.TryParse(nvalue.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }
            else
            {
                return int.TryParse(nvalue, out result);
            }
        }

        /// <summary>
        /// Same rule for long; ParseMeasurement uses it as the fallback for accuracy and limits
        /// that are not floats.
        /// </summary>
        internal static bool TryParseLongHexDec(string value, out long result)
        {
            String nvalue = value.Trim().ToUpper();
            if (nvalue.StartsWith("0X"))
            {
                return long.TryParse(nvalue.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }
            else
            {
                return long.TryParse(nvalue, out result);
            }
        }

        /// <summary>
        /// Same rule for uint: "0xFFFFFFFF" gives 4294967295, and a negative decimal such as "-5"
        /// fails.
        /// </summary>
        internal static bool TryParseUIntHexDec(string value, out uint result)
        {
            String nvalue = value.Trim().ToUpper();
            if (nvalue.StartsWith("0X"))
            {
                return uint.TryParse(nvalue.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }
            else
            {
                return uint.TryParse(nvalue, out result);
            }
        }

        /// <summary>
        /// Same rule for byte: "0x100" or "256" is out of range, so the method returns false with
        /// result 0.
        /// </summary>
        internal static bool TryParseByteHexDec(string value, out byte result)
        {
            String nvalue = value.Trim().ToUpper();
            if (nvalue.StartsWith("0X"))
            {
                return byte.TryParse(nvalue.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }
            else
            {
                return byte.TryParse(nvalue, out result);
            }
        }

        /// <summary>
        /// Same rule for ushort, with range 0 to 65535; "0xFFFF" gives 65535.
        /// </summary>
        internal static bool TryParseUShortHexDec(string value, out ushort result)
        {
            String nvalue = value.Trim().ToUpper();
            if (nvalue.StartsWith("0X"))
            {
                return ushort.TryParse(nvalue.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
            }
            else
            {
                return ushort.TryParse(nvalue, out result);
            }
        }

        /// <summary>
        /// value is a copy here, so clearing its comments does not affect the caller. The method is
        /// true only for an IF_DATA line that, once "/begin" is removed, splits into exactly two
        /// whitespace-separated words, the second equal to tag ignoring case. "/begin IF_DATA XCP"
        /// matches tag "xcp". "/begin IF_DATA XCPplus 0x0102" has three words and fails here;
        /// MatchesIfDataXCPplusTag reads that form.
        /// </summary>
        internal static bool MatchesIfDataTag(string value, string tag)
        {
            ClearComments(ref value);
            ASAP2_KEYWORDS keyword;
            if (!string.IsNullOrWhiteSpace(value) && !String.IsNullOrWhiteSpace(tag) && GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.IF_DATA)
            {
                string[] vals = value.Replace(A2L_BEGIN_TAG, String.Empty).Trim().Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                if (vals != null && vals.Length == 2)
                {
                    if (!vals[1].Trim().ToUpper().Equals(tag.ToUpper()))
                    {
                        return false;
                    }
                    else return true;
                }
            }
            return false;
        }

        internal static bool MatchesIfDataXCPplusTag(String value, out int version)
        {
            if (Regex.IsMatch(value, IF_DATA_XCPPLUS_REGEX))
            {
                // Regex.Split also returns captured groups, so the only non-blank piece is the
                // captured hex or decimal version. For example, "/begin IF_DATA XCPplus 0x0102"
                // yields "0x0102", which parses to 258.
                string[] vals = Regex.Split(value, IF_DATA_XCPPLUS_REGEX).Where(x => !String.IsNullOrWhiteSpace(x)).ToArray();
                if (vals != null && vals.Length == 1 && TryParseIntHexDec(vals[0], out version))
                {
                    return true;
                }
            }
            // On any failure version is reset to 0, so a false result never carries a partly
            // parsed number.
            version = 0;
            return false;
        }

        /// <summary>
        /// Trims every entry and drops blank ones by writing the survivors into one AppendLine
        /// buffer, then splitting it again on NEWLINE_DELIMITERS. An entry that itself contains one
        /// of those delimiters therefore becomes several entries. A null or empty array is left as
        /// it is.
        /// </summary>
        internal static void RemoveEmptyEntries(ref string[] value)
        {
            if (value == null || value.Length == 0)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (String entry in value)
            {
                if (!string.IsNullOrWhiteSpace(entry.Trim()))
                {
                    sb.AppendLine(entry.Trim());
                }
            }
            value = sb.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The parse loops call this once per line, so a cancellation takes effect before the next
        /// line is handled; the exception is created without the token.
        /// </summary>
        private static void CheckCancellation(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Reads "ASAP2_VERSION number upgrade" after comments and the keyword text are removed,
        /// and exactly two decimal integers must remain. "ASAP2_VERSION 1 71" sets 1 and 71. Hex, a
        /// third word such as a leading "/begin", or a missing upgrade throws XCPException. Blank
        /// lines and any line containing "/end" return with nothing changed.
        /// </summary>
        internal static void ParseASAPVersion(string value, ref ASAPDatabase database)
        {
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                return;
            }

            RemoveKeywordAndComments(ASAP2_KEYWORDS.ASAP2_VERSION, ref value);
            int number, upgrade;
            string[] vers = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (vers == null || vers.Length != 2)
            {
                throw new XCPException("Invalid length of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");
            }
            if (!int.TryParse(vers[0], out number))
            {
                throw new XCPException("Invalid version number of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");
            }
            if (!int.TryParse(vers[1], out upgrade))
            {
                throw new XCPException("Invalid upgrade number of ASAP2VERSION!", ASAP2_KEYWORDS.ASAP2_VERSION, "ParseASAPVersion");
            }
            database.ASAPVersion = number;
            database.ASAPUpgradeVersion = upgrade;
        }

        /// <summary>
        /// Collects the PROJECT block's lines after the opening line in value; the opening line's
        /// own text is not used. Reading stops at the first MODULE line, which is put back into
        /// value with holdlast set. Of the other comment-free, non-blank lines, the first becomes
        /// ProjectName and the second ProjectDescription, both trimmed with quotes kept. Any later
        /// line containing "/include" adds its remaining text to ProjectIncludeReferences. For
        /// example, the lines P1, "Demo", /include "a.a2l" and /begin MODULE M give name P1,
        /// description "Demo" and include "a.a2l".
        /// </summary>
        internal static void ParseProject(ref string value, ref bool holdlast, ref A2LStreamReader reader, ref ASAPDatabase database, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                return;
            }

            List<string> values = new List<string>();
            // Cleared first, so holdlast is true afterwards only when a MODULE line was found.
            holdlast = false;
            string prev = reader.ReadLine();
            do
            {
                CheckCancellation(cancellationToken);
                ASAP2_KEYWORDS asapkeyword;

                // GetASAP2Keyword also strips comments from prev, so a MODULE name inside a
                // trailing comment does not end the project.
                if (GetASAP2Keyword(ref prev, out asapkeyword) && asapkeyword == ASAP2_KEYWORDS.MODULE)
                {
                    holdlast = true;
                    value = prev;
                    break;
                }

                if (GetASAP2Keyword(ref prev, out asapkeyword) && asapkeyword == ASAP2_KEYWORDS.HEADER)
                {
                    // The header is parsed here, up to its "/end HEADER" line, and none of its
                    // lines is kept as a project element.
                    ParseHeader(prev, ref reader, ref database, cancellationToken);
                    prev = string.Empty;
                }

                ClearComments(ref prev);
                if (!string.IsNullOrWhiteSpace(prev))
                {
                    values.Add(prev);
                }
                prev = reader.ReadLine();
            } while (!reader.EndOfStream);

            // Also thrown when the MODULE line is the last line of the stream, because EndOfStream
            // is already true after the break.
            if (reader.EndOfStream)
            {
                throw new XCPException("No module exists in this A2L file!", ASAP2_KEYWORDS.PROJECT, "ParseProject");
            }

            // Name and description are positional. A project whose name and description sit on the
            // opening line itself leaves this list short and throws, unless later lines happen to
            // fill it.
            if (values.Count < 2)
            {
                throw new XCPException("Project must contain at least 2 elements!", ASAP2_KEYWORDS.PROJECT, "ParseProject");
            }
            string projectvalue = values[0];
            values.RemoveAt(0);
            database.ProjectName = projectvalue.Trim();
            projectvalue = values[0];
            values.RemoveAt(0);
            database.ProjectDescription = projectvalue.Trim();
            if (values.Count > 0)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    projectvalue = values[i];
                    // Only lines after the name and description are searched; every "/include" in
                    // the line is removed, and the rest, quotes included, is stored.
                    if (projectvalue.Contains(A2L_INCLUDE_TAG))
                    {
                        database.ProjectIncludeReferences.Add(projectvalue.Replace(A2L_INCLUDE_TAG, string.Empty).Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Starts with value as the "/begin HEADER" line and reads until a line holding "/end" and
        /// HEADER. A VERSION line with exactly two words sets ProjectVersion with all quotes
        /// removed, so VERSION "V1.2" gives V1.2. A quoted version containing a space splits into
        /// more words and is ignored. PROJECT_NO likewise needs two words and is stored as written.
        /// Lines read here keep their comments, so a trailing comment adds words and causes the
        /// line to be skipped.
        /// </summary>
        internal static void ParseHeader(string value, ref A2LStreamReader reader, ref ASAPDatabase database, CancellationToken cancellationToken)
        {
            do
            {
                CheckCancellation(cancellationToken);
                string[] prvs = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.HEADER))
                    break;
                if (IsASAP2Keyword(ref value, ASAP2_KEYWORDS.VERSION) && prvs != null && prvs.Length == 2)
                    database.ProjectVersion = prvs[1].Trim().Replace("\"", String.Empty);
                else if (IsASAP2Keyword(ref value, ASAP2_KEYWORDS.PROJECT_NO) && prvs != null && prvs.Length == 2)
                    database.ProjectNumber = prvs[1].Trim();
                value = reader.ReadLine();
            } while (!reader.EndOfStream);
            // Also thrown when "/end HEADER" is the last line of the stream, since EndOfStream is
            // tested after the break.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid Project Header!", ASAP2_KEYWORDS.HEADER, "ParseHeader");
            }
        }

        /// <summary>
        /// Buffers the MODULE opening line and every following line without another keyword. The
        /// ASAPDevice is built when the first line with a different keyword arrives. The buffer,
        /// with "/begin" and the MODULE text removed, must split on NEWLINE_DELIMITERS into exactly
        /// two entries: the name and the description with quotes removed. For example, "/begin
        /// MODULE M1" followed by a line "ECU" gives name M1 and description ECU. A name and
        /// description on one line give a single entry and throw.
        /// </summary>
        internal static void ParseModule(ref string value, ref bool holdlast, ref A2LStreamReader reader, out ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
            }
            ClearComments(ref value);
            asapdevice = null;

            StringBuilder sb = new StringBuilder();
            ASAP2_KEYWORDS asapkeyword;
            do
            {
                CheckCancellation(cancellationToken);
                // A MODULE line, such as the opening line itself, is buffered like plain text;
                // only a different keyword ends the header part of the module.
                if (GetASAP2Keyword(ref value, out asapkeyword) && asapkeyword != ASAP2_KEYWORDS.MODULE)
                {
                    string newvalue = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.MODULE, ref newvalue);
                    String[] data = newvalue.Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (data == null || data.Length != 2 || string.IsNullOrEmpty(data[0]))
                    {
                        throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
                    }

                    String name = data[0].Trim();
                    String descr = data[1].Replace("\"", string.Empty).Trim();
                    asapdevice = new ASAPDevice(name, descr);
                    break;
                }
                sb.AppendLine(value);

                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid MODULE!", ASAP2_KEYWORDS.MODULE, "ParseModule");
            }

            // Always true after the break above, since value still holds the line that matched
            // there; holdlast is only ever set here, never cleared.
            if (GetASAP2Keyword(ref value, out asapkeyword))
            {
                holdlast = true;
            }
        }

        /// <summary>
        /// Parses one MEASUREMENT block in two passes and adds the result to asapdevice. The first
        /// pass buffers lines from the opening line until "/end MEASUREMENT" or the first line with
        /// another keyword. It then reads eight positional fields: name, description, datatype,
        /// conversion, resolution, accuracy, lower and upper limit. The second pass starts at the
        /// line that ended the first and applies optional keyword lines until a MEASUREMENT line is
        /// reached. Blank input, or a line containing "/end", returns without reading.
        /// </summary>
        internal static void ParseMeasurement(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                return;
            }

            Measurement measurement = null;
            ClearComments(ref value);

            ASAP2_KEYWORDS asapkeyword;
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(cancellationToken);
                value = reader.ReadLine();
                ClearComments(ref value);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEASUREMENT)
                    || (GetASAP2Keyword(ref value, out asapkeyword) && asapkeyword != ASAP2_KEYWORDS.MEASUREMENT))
                {
                    // The quote-aware split keeps a description with spaces as one field. A name,
                    // a quoted "Vehicle speed", a datatype, a conversion and four numbers give
                    // exactly eight fields; any other count throws.
                    string[] vals = SplitDelimitersIgnoreBetweenQuotes(RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.MEASUREMENT, sb.ToString()), WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (vals == null || vals.Length != 8)
                    {
                        throw new XCPException("Invalid default measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                    }

                    string name = vals[0].Replace(A2L_BEGIN_TAG, String.Empty).Replace(ASAP2_KEYWORDS.MEASUREMENT.ToString(), string.Empty).Trim();
                    // Only the outer quotes are trimmed from the description, while the conversion
                    // below loses every quote.
                    string descr = vals[1].Trim().Trim('"').Trim();

                    DATATYPE data;
                    // The datatype must match a DATATYPE name exactly, since this Enum.TryParse
                    // overload is case-sensitive.
                    if (!Enum.TryParse<DATATYPE>(vals[2].Trim(), out data))
                    {
                        throw new XCPException("Invalid measurement datatype!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                    }

                    string conversion = vals[3].Replace("\"", String.Empty).Trim();

                    int resolution;
                    // Resolution is read as a decimal only, so a hex value here throws.
                    if (!int.TryParse(vals[4].Trim(), out resolution))
                    {
                        throw new XCPException("Invalid measurement resolution!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                    }
                    float accuracy;
                    // Accuracy and both limits try float first in the invariant culture, then fall
                    // back to a hex or decimal long, so "0x10" gives 16.0.
                    if (!float.TryParse(vals[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out accuracy))
                    {
                        long templong;
                        if (!TryParseLongHexDec(vals[5].Trim(), out templong))
                        {
                            throw new XCPException("Invalid measurement accuracy!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        }
                        else
                        {
                            accuracy = templong;
                        }
                    }
                    float lowlimit;
                    if (!float.TryParse(vals[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lowlimit))
                    {
                        long templong;
                        if (!TryParseLongHexDec(vals[6].Trim(), out templong))
                        {
                            throw new XCPException("Invalid measurement lower limit!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        }
                        else
                        {
                            lowlimit = templong;
                        }
                    }
                    float uplimit;
                    if (!float.TryParse(vals[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out uplimit))
                    {
                        long templong;
                        if (!TryParseLongHexDec(vals[7].Trim(), out templong))
                        {
                            throw new XCPException("Invalid measurement upper limit!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
                        }
                        else
                        {
                            uplimit = templong;
                        }
                    }
                    measurement = new Measurement(name, descr, data, conversion, resolution, accuracy, lowlimit, uplimit);
                    // The device's ModCommon byte order, when present, becomes the default; a
                    // BYTE_ORDER line in the second pass overrides it.
                    if (asapdevice.ModCommon.HasValue)
                    {
                        measurement.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;
                    }
                    break;
                }

                sb.AppendLine(value);
            } while (!reader.EndOfStream);

            // Also thrown when the block's last line is the last line of the stream, since
            // EndOfStream is tested after the break.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid Measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
            }

            if (measurement == null)
            {
                throw new XCPException("Invalid Measurement!", ASAP2_KEYWORDS.MEASUREMENT, "ParseMeasurement");
            }

            do
            {
                CheckCancellation(cancellationToken);
                // A MEASUREMENT line ends this pass. "/end MEASUREMENT" qualifies because
                // IsASAP2Keyword ignores "/end", and so would the opening line of a next block.
                if (GetASAP2Keyword(ref value, out asapkeyword) && asapkeyword == ASAP2_KEYWORDS.MEASUREMENT)
                {
                    break;
                }
                // Lines without a keyword leave asapkeyword at its A2ML placeholder, which has no
                // case here, so they are skipped; so are keywords without a case.
                switch (asapkeyword)
                {
                    case ASAP2_KEYWORDS.ECU_ADDRESS:
                        {
                            //mandatory kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // Exactly two words are required, and the address may be hex or
                            // decimal, so ECU_ADDRESS 0x1000 stores 4096; hex values above
                            // 0x7FFFFFFF come out negative.
                            int val;
                            if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.ECU_ADDRESS.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ECU_ADDRESS, "ParseMeasurement");
                            }
                            measurement.ECUAddress = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        {
                            //optional kw
                            string iden;
                            // ParseDisplayIdentifier receives only this line, and a false result
                            // becomes an XCPException that names the measurement.
                            if (!ParseDisplayIdentifier(value, out iden))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.DISPLAY_IDENTIFIER.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseMeasurement");
                            }
                            measurement.DisplayIdentifier = iden;
                            break;
                        }
                    case ASAP2_KEYWORDS.FORMAT:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (vals == null || vals.Length != 2)
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.FORMAT.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.FORMAT, "ParseMeasurement");
                            }
                            // The format must be a single word and only its outer quotes are
                            // stripped, so FORMAT "%6.2" stores %6.2.
                            measurement.Format = vals[1].TrimStart('"').TrimEnd('"');
                            break;
                        }
                    case ASAP2_KEYWORDS.READ_WRITE:
                        {
                            //optional kw
                            measurement.IsReadWrite = true;
                            break;
                        }
                    case ASAP2_KEYWORDS.ARRAY_SIZE:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            int val;
                            if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.ARRAY_SIZE.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ARRAY_SIZE, "ParseMeasurement");
                            }
                            // ARRAY_SIZE is stored as a one-dimensional MatrixDim, so ARRAY_SIZE 4
                            // gives MatrixDim(4, 1, 1); when a MATRIX_DIM line also appears,
                            // whichever comes last wins.
                            measurement.MatrixDim = new MatrixDim(val, 1, 1);
                            break;
                        }
                    case ASAP2_KEYWORDS.BIT_MASK:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            int val;
                            if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.BIT_MASK.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.BIT_MASK, "ParseMeasurement");
                            }
                            // Hex or decimal, so BIT_MASK 0xFF stores 255.
                            measurement.BitMask = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        {
                            //optional kw
                            BYTE_ORDER val = BYTE_ORDER.MSB_LAST;
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The word must match a BYTE_ORDER name exactly; val starts as
                            // MSB_LAST but is stored only after a successful parse.
                            if (vals == null || vals.Length != 2 || !Enum.TryParse<BYTE_ORDER>(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.BYTE_ORDER.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseMeasurement");
                            }
                            measurement.ByteOrder = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.BIT_OPERATION:
                        {
                            //optional kw
                            BitOperation val;
                            // BIT_OPERATION, VIRTUAL, FUNCTION_LIST and ANNOTATION pass the reader
                            // along with the line to their parsers, while MAX_REFRESH and
                            // MATRIX_DIM pass only the current line.
                            ParseBitOperation(value, ref reader, out val, cancellationToken);
                            measurement.BitOperation = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.MAX_REFRESH:
                        {
                            //optional kw
                            MaxRefresh val;
                            ParseMaxRefresh(value, out val);
                            measurement.MaxRefresh = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.VIRTUAL:
                        {
                            //optional kw
                            Virtual val;
                            ParseVirtual(value, ref reader, out val, cancellationToken);
                            measurement.Virtual = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        {
                            //optional kw
                            FunctionList val;
                            ParseFunctionList(value, ref reader, out val, cancellationToken);
                            measurement.FunctionList = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.ERROR_MASK:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            int val;
                            if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.ERROR_MASK.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ERROR_MASK, "ParseMeasurement");
                            }
                            measurement.ErrorMask = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (vals == null || vals.Length != 2)
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.REF_MEMORY_SEGMENT.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseMeasurement");
                            }
                            // A single word is required, and only its outer quotes are stripped.
                            measurement.ReferenceMemorySegment = vals[1].TrimStart('"').TrimEnd('"');
                            break;
                        }
                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        {
                            //optional kw
                            string[] vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            int val;
                            if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1], out val))
                            {
                                throw new XCPException("Invalid " + ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION.ToString() + " in MEASUREMENT: " + measurement.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseMeasurement");
                            }
                            // The extension is parsed like the address, as hex or decimal int.
                            measurement.ECUAddressExtension = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.MATRIX_DIM:
                        {
                            //optional kw
                            MatrixDim val;
                            ParseMatrixDim(value, out val);
                            measurement.MatrixDim = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            //optional kw
                            Annotation val;
                            ParseAnnotation(value, ref reader, out val, cancellationToken);
                            measurement.Annotation = val;
                            break;
                        }
                    case ASAP2_KEYWORDS.IF_DATA:
                        {
                            // The test first runs on the opening IF_DATA line, which holds no
                            // "/end", so lines are read and dropped until one holds both "/end"
                            // and IF_DATA.
                            while (!IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                            {
                                CheckCancellation(cancellationToken);
                                value = reader.ReadLine();
                                ClearComments(ref value);
                            }
                            break;
                        }
                }
                // Each pass ends by reading the next comment-free line, and the loop stops at the
                // end of the stream.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);
            // The measurement is added once per call, after both passes, and the line that ended
            // the second pass is left in value.
            asapdevice.AddMeasurement(measurement);
        }
    }
}
