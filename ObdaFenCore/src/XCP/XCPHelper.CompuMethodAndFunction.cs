/*
 * Reads ASAP2 (A2L) description blocks from a StreamReader and turns them into CompuMethod,
 * CompuTab, CompuVerbalTab and Function entries on an ASAPDevice. Each block parser receives the
 * opening line that the caller has already read, and works in two phases. First it gathers the
 * positional header lines until a line is its closing tag or carries another keyword, then splits
 * that text into one field per line. Afterwards it walks the remaining lines, handling optional
 * keywords until its closing tag. Nested blocks go to sub-parsers that share the same reader and
 * read through their own closing line; malformed input raises XCPException.
 */
using ObdaFen.Common.Helpers;
using ObdaFen.Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        /// <summary>
        /// Parses a COMPU_METHOD block whose opening line is in value and whose later lines come
        /// from reader, then registers it with asapdevice. The header must be exactly five lines:
        /// name, long identifier, conversion type, format and unit. FORMULA, COEFFS, COMPU_TAB_REF
        /// and REF_UNIT are optional and are read in the body phase.
        /// </summary>
        public static void ParseCompuMethod(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            // A blank opening line, or one that is itself a closing tag, is rejected before
            // anything is read, so the reader is not advanced on this error.
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
            }
            // Comments are cleared from the opening line before it seeds the builder, and from
            // every line read afterwards.
            XCPHelper.ClearComments(ref value);
            string name = null;
            string longIdentifier = null;
            CONVERSION_TYPE conversionType = CONVERSION_TYPE.NONE;
            string format = null;
            string unit = null;
            // The builder starts with the opening line. Later lines are added by AppendLine, which
            // puts the newline after the added text, so the opening line and the first header line
            // end up joined with no separator between them.
            StringBuilder stringBuilder = new StringBuilder(value);
            CompuMethod compuMethod = default(CompuMethod);
            string[] parts;
            ASAP2_KEYWORDS keyword;
            // Header phase. Each pass reads one line. The line that stops the gathering is not
            // appended; it stays in value and is the first line the body phase looks at.
            do
            {
                // CheckCancellation runs on every pass of every loop in this file, before the next
                // line is read or examined.
                XCPHelper.CheckCancellation(ref worker);
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                // Gathering stops at the closing COMPU_METHOD line, or at the first line whose
                // keyword is anything else, such as FORMULA or COEFFS. A line carrying the
                // COMPU_METHOD keyword that is not the closing tag does not stop it.
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_METHOD) || (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.COMPU_METHOD))
                {
                    string content = string.Empty;
                    // Only the /begin and /end markers are stripped here. The COMPU_METHOD word
                    // stays at the front of the text.
                    content = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
                    // Cuts off the 12 characters of the COMPU_METHOD keyword. Example: the opening
                    // line "/begin COMPU_METHOD" followed by the lines CM1, "speed", RAT_FUNC,
                    // "%6.2" and "km/h" becomes "COMPU_METHODCM1" plus newline-separated fields
                    // after the strip, so the substring starts at CM1. If the text is shorter than
                    // 12 characters, Substring throws.
                    content = content.Substring(12, content.Length - 12).Trim();
                    // Each remaining line is one header field. RemoveEmptyEntries drops empty
                    // lines, so empty lines between fields do not count toward the five.
                    parts = content.Split(XCPHelper.NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (parts == null || parts.Length != 5)
                    {
                        throw new XCPException("Invalid compute method!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
                    }
                    name = parts[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid compute method name!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
                    }
                    // Quotes are removed wherever they occur in the long identifier, format and
                    // unit, not only at the ends.
                    longIdentifier = parts[1].Replace("\"", string.Empty).Trim();
                    // This Enum.TryParse overload is case-sensitive and also accepts numeric text.
                    // A line such as 3 therefore parses to the enum value 3 instead of failing.
                    if (!Enum.TryParse<CONVERSION_TYPE>(parts[2].Trim(), out conversionType))
                    {
                        throw new XCPException("Invalid compute method conversion type!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
                    }
                    format = parts[3].Replace("\"", string.Empty).Trim();
                    unit = parts[4].Replace("\"", string.Empty).Trim();
                    compuMethod = new CompuMethod(name, longIdentifier, conversionType, format, unit);
                    break;
                }
                // Every line before the stop line is appended, each followed by a newline, so the
                // later split sees one field per line.
                stringBuilder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // This also fires when the line that stopped the header was the final line of the
            // stream, so at least one more line must follow it.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
            }
            // Body phase. The first pass examines the line left over from the header phase, and
            // each later pass examines the line read at the bottom of the loop.
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                // The only normal exit is a line whose keyword is COMPU_METHOD. After the header
                // phase, that is the closing line.
                if (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.COMPU_METHOD)
                {
                    break;
                }
                // Keywords without a case here fall through, and their line is passed over.
                switch (keyword)
                {
                    case ASAP2_KEYWORDS.FORMULA:
                        {
                            Formula formula;
                            // ParseFormula reads on through the closing FORMULA line with the same
                            // reader. The ReadLine at the bottom of this loop therefore picks up
                            // the line after the formula block.
                            XCPHelper.ParseFormula(value, ref reader, out formula, ref worker);
                            compuMethod.Formula = formula;
                            break;
                        }
                    case ASAP2_KEYWORDS.COEFFS:
                        {
                            // COEFFS must sit on one line with exactly six numbers after the
                            // keyword. For example, COEFFS 0 1 0 0 0 1 splits into seven tokens.
                            parts = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            float fa;
                            float fb;
                            float fc;
                            float fd;
                            float fe;
                            float ff;
                            // Each coefficient is parsed as a float with the invariant culture and
                            // NumberStyles.Any. That admits signs, exponents and thousands
                            // separators, so 1,5 parses as 15, not 1.5.
                            if (parts == null || parts.Length != 7
                                || !float.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out fa)
                                || !float.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out fb)
                                || !float.TryParse(parts[3], NumberStyles.Any, CultureInfo.InvariantCulture, out fc)
                                || !float.TryParse(parts[4], NumberStyles.Any, CultureInfo.InvariantCulture, out fd)
                                || !float.TryParse(parts[5], NumberStyles.Any, CultureInfo.InvariantCulture, out fe)
                                || !float.TryParse(parts[6], NumberStyles.Any, CultureInfo.InvariantCulture, out ff))
                            {
                                throw new XCPException("Invalid COEFFS in COMPU_METHOD!", ASAP2_KEYWORDS.COEFFS, "ParseCompuMethod");
                            }
                            compuMethod.Coefficients = new Coefficients(fa, fb, fc, fd, fe, ff);
                            break;
                        }
                    case ASAP2_KEYWORDS.COMPU_TAB_REF:
                        // COMPU_TAB_REF takes exactly one token after the keyword, and only
                        // surrounding quotes are trimmed. A quoted name with a space, such as "A
                        // B", gives three tokens and is rejected.
                        parts = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (parts == null || parts.Length != 2)
                        {
                            throw new XCPException("Invalid COMPU_TAB_REF in COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_TAB_REF, "ParseCompuMethod");
                        }
                        compuMethod.CompuTabReference = parts[1].TrimStart('"').TrimEnd('"');
                        break;
                    // Same single-token rule as COMPU_TAB_REF: the unit name must contain no
                    // whitespace.
                    case ASAP2_KEYWORDS.REF_UNIT:
                        parts = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (parts == null || parts.Length != 2)
                        {
                            throw new XCPException("Invalid REF_UNIT in COMPU_METHOD!", ASAP2_KEYWORDS.REF_UNIT, "ParseCompuMethod");
                        }
                        compuMethod.UnitReference = parts[1].TrimStart('"').TrimEnd('"');
                        break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
            }
            // The method reaches the device only after its body has been read, so the stored entry
            // includes the formula, coefficients and references assigned above.
            asapdevice.AddComputeMethod(compuMethod);
        }

        /// <summary>
        /// Parses a COMPU_TAB block into a CompuTab and registers it with asapdevice. The header
        /// must be six lines: name, long identifier, a TAB_INTP or TAB_NOINTP conversion type, the
        /// pair count, one line of input values and one line of output values. DEFAULT_VALUE is the
        /// only body keyword handled.
        /// </summary>
        public static void ParseCompuTab(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid COMPU_TAB!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
            }
            string name = null;
            string longIdentifier = null;
            CONVERSION_TYPE conversionType = CONVERSION_TYPE.NONE;
            int pairCount = 0;
            List<float> inValues = new List<float>();
            List<float> outValues = new List<float>();
            XCPHelper.ClearComments(ref value);
            StringBuilder stringBuilder = new StringBuilder(value);
            CompuTab compuTab = default(CompuTab);
            string[] parts;
            ASAP2_KEYWORDS keyword;
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                // Same stop rule as COMPU_METHOD: the closing COMPU_TAB line, or any line carrying
                // a different keyword, ends the header.
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_TAB) || (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.COMPU_TAB))
                {
                    string content = string.Empty;
                    content = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
                    // RemoveKeyword takes the COMPU_TAB word off the gathered text, so the first
                    // line that remains is the name.
                    XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.COMPU_TAB, ref content);
                    parts = content.Split(XCPHelper.NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (parts == null || parts.Length != 6)
                    {
                        throw new XCPException("Invalid compute tab!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    name = parts[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid compute table name!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    longIdentifier = parts[1].Replace("\"", string.Empty).Trim();
                    // Only the two table conversion types pass. A valid name of another type, such
                    // as RAT_FUNC or TAB_VERB, is rejected here.
                    if (!Enum.TryParse<CONVERSION_TYPE>(parts[2].Trim(), out conversionType) || (conversionType != CONVERSION_TYPE.TAB_INTP && conversionType != CONVERSION_TYPE.TAB_NOINTP))
                    {
                        throw new XCPException("Invalid compute table conversion type!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    // The pair count is read by TryParseIntHexDec, must be greater than zero, and
                    // is passed to the CompuTab as read.
                    if (!XCPHelper.TryParseIntHexDec(parts[3].Trim(), out pairCount) || pairCount <= 0)
                    {
                        throw new XCPException("Invalid compute table number value pairs!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    // All input values sit on the fifth header line, separated by whitespace. For
                    // example, 0 10 20 gives three floats, parsed with the same invariant-culture
                    // rules as COEFFS.
                    string[] inTokens = parts[4].Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (inTokens == null || inTokens.Length == 0)
                    {
                        throw new XCPException("Invalid compute table invals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    for (int i = 0; i < inTokens.Length; i++)
                    {
                        float item;
                        if (!float.TryParse(inTokens[i].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out item))
                        {
                            throw new XCPException("Invalid compute table invals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                        }
                        inValues.Add(item);
                    }
                    // Output values come the same way from the sixth header line.
                    string[] outTokens = parts[5].Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (outTokens == null || outTokens.Length == 0)
                    {
                        throw new XCPException("Invalid compute table outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    for (int j = 0; j < outTokens.Length; j++)
                    {
                        float outItem;
                        if (!float.TryParse(outTokens[j].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out outItem))
                        {
                            throw new XCPException("Invalid compute table outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                        }
                        outValues.Add(outItem);
                    }
                    if (inValues.Count <= 0 || outValues.Count <= 0)
                    {
                        throw new XCPException("Invalid compute table invals/outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    }
                    compuTab = new CompuTab(name, longIdentifier, conversionType, pairCount, inValues, outValues);
                    break;
                }
                stringBuilder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid compute table!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
            }
            // Body phase. It examines the leftover line first, stops at a line whose keyword is
            // COMPU_TAB, and otherwise reads onward.
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.COMPU_TAB)
                {
                    break;
                }
                // Storing DEFAULT_VALUE ends the body phase. The reader then sits just past the
                // DEFAULT_VALUE line.
                if (keyword == ASAP2_KEYWORDS.DEFAULT_VALUE)
                {
                    // Exactly one token must follow DEFAULT_VALUE. Quoted text with spaces, such
                    // as DEFAULT_VALUE "out of range", gives four tokens and is rejected here.
                    parts = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (parts == null || parts.Length != 2)
                    {
                        throw new XCPException("Invalid DEFAULT_VALUE in COMPU_TAB!", ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeTab");
                    }
                    compuTab.DefaultValue = parts[1].TrimStart('\"').TrimEnd('\"');
                    break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid compute table!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
            }
            asapdevice.AddComputeTable(compuTab);
        }

        /// <summary>
        /// Parses a COMPU_VTAB block into a CompuVerbalTab of number-to-text pairs and registers it
        /// with asapdevice. The header is name, long identifier, TAB_VERB conversion type and pair
        /// count, followed by one or more lines that each hold one number and its quoted text.
        /// </summary>
        public static void ParseCompuVTab(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
            }
            string name = null;
            string longIdentifier = null;
            CONVERSION_TYPE conversionType = CONVERSION_TYPE.NONE;
            int pairCount = 0;
            List<KeyValuePair<float, string>> valuePairs = new List<KeyValuePair<float, string>>();
            XCPHelper.ClearComments(ref value);
            StringBuilder stringBuilder = new StringBuilder(value);
            CompuVerbalTab compuVerbTab = default(CompuVerbalTab);
            string[] parts;
            ASAP2_KEYWORDS keyword;
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_VTAB) || (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.COMPU_VTAB))
                {
                    string content = string.Empty;
                    // Removing the literal text "/begin COMPU_VTAB" also removes the keyword, so
                    // the first line left is the name. This match needs exactly one space between
                    // /begin and COMPU_VTAB.
                    content = stringBuilder.ToString().Replace("/begin " + ASAP2_KEYWORDS.COMPU_VTAB.ToString(), string.Empty).Replace("/end " + ASAP2_KEYWORDS.COMPU_VTAB.ToString(), string.Empty).Trim();
                    parts = content.Split(XCPHelper.NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // At least five lines are needed: four header fields plus one or more pair
                    // lines.
                    if (parts == null || parts.Length < 5)
                    {
                        throw new XCPException("Invalid compute vtab!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    name = parts[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid compute verbal table name!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    longIdentifier = parts[1].Replace("\"", string.Empty).Trim();
                    if (!Enum.TryParse<CONVERSION_TYPE>(parts[2].Trim(), out conversionType) || conversionType != CONVERSION_TYPE.TAB_VERB)
                    {
                        throw new XCPException("Invalid compute verbal table conversion type!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    if (!XCPHelper.TryParseIntHexDec(parts[3].Trim(), out pairCount) || pairCount <= 0)
                    {
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    StringBuilder pairBuilder = new StringBuilder(parts[4]);
                    // A new GUID string serves as the join marker, since the pair lines are very
                    // unlikely to contain it. Joining the pair lines with it and splitting again
                    // gives one entry per pair line.
                    string separator = Guid.NewGuid().ToString();
                    for (int i = 5; i < parts.Length; i++)
                    {
                        pairBuilder.Append(separator + parts[i]);
                    }
                    string[] pairs = pairBuilder.ToString().Split(new string[]
                    {
                        separator
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (pairs == null || pairs.Length == 0)
                    {
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    string[] quoteDelimiters = new string[]
                    {
                        "\""
                    };
                    for (int j = 0; j < pairs.Length; j++)
                    {
                        // Splitting on the double quote turns 0 "OFF" into "0 " and "OFF". Exactly
                        // two pieces are required. Two pairs on one line, such as 0 "OFF" 1 "ON",
                        // give four pieces, and empty text, such as 2 "", gives one piece; both
                        // are rejected.
                        string[] pair = pairs[j].Split(quoteDelimiters, StringSplitOptions.RemoveEmptyEntries);
                        float key;
                        if (pair == null || pair.Length != 2 || !float.TryParse(pair[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out key) || pair[1] == null)
                        {
                            throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                        }
                        // Pairs are kept in file order in a list, so a repeated number is added as
                        // a separate entry.
                        valuePairs.Add(new KeyValuePair<float, string>(key, pair[1].Replace("\"", string.Empty).Trim()));
                    }
                    if (valuePairs.Count <= 0)
                    {
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    }
                    compuVerbTab = new CompuVerbalTab(name, longIdentifier, conversionType, pairCount, valuePairs);
                    break;
                }
                stringBuilder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
            }
            // Body phase, handled like the COMPU_TAB body: leftover line first, stop at a
            // COMPU_VTAB keyword line.
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.COMPU_VTAB)
                {
                    break;
                }
                if (keyword == ASAP2_KEYWORDS.DEFAULT_VALUE)
                {
                    // The whole line must be DEFAULT_VALUE, whitespace, then text in double quotes
                    // that ends the line. Leading whitespace is allowed, and anything after the
                    // closing quote fails the match.
                    if (!Regex.IsMatch(value, @"^\s*DEFAULT_VALUE\s+""(.*)""$"))
                    {
                        throw new XCPException(string.Format("Invalid DEFAULT_VALUE in COMPU_VTAB!\n\n{0}", value), ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeVTab");
                    }
                    // With a capture group in the pattern, Regex.Split returns the captured text
                    // between empty leading and trailing pieces. DEFAULT_VALUE "n/a" yields "",
                    // "n/a", "", and the filter keeps only n/a. An empty or all-space quote leaves
                    // nothing and is rejected below.
                    parts = Regex.Split(value, @"^\s*DEFAULT_VALUE\s+""(.*)""$").Where(
                            delegate(string x)
                            {
                                return !string.IsNullOrWhiteSpace(x);
                            }
                            ).ToArray<string>();
                    if (parts == null || parts.Length != 1)
                    {
                        throw new XCPException(string.Format("Invalid DEFAULT_VALUE in COMPU_VTAB!\n\n{0}", value), ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeVTab");
                    }
                    // The greedy capture runs to the last quote on the line, so quotes inside the
                    // text stay. Only quotes at the very ends of the captured text are trimmed:
                    // ""x"" becomes x.
                    compuVerbTab.DefaultValue = parts[0].TrimStart('\"').TrimEnd('\"');
                    // As in ParseCompuTab, storing DEFAULT_VALUE ends the body phase with the
                    // reader just past that line.
                    break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
            }
            asapdevice.AddComputeVerbalTable(compuVerbTab);
        }

        /// <summary>
        /// Parses a FORMULA block nested in a COMPU_METHOD. The quoted expression line is its only
        /// header field, and an optional FORMULA_INV line in the body sets the inverse. The result
        /// comes back through the out parameter, and the closing FORMULA line has already been read
        /// when the method returns.
        /// </summary>
        private static void ParseFormula(string value, ref StreamReader reader, out Formula formula, ref BackgroundWorker worker)
        {
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
            }
            XCPHelper.ClearComments(ref value);
            string expression = null;
            StringBuilder stringBuilder = new StringBuilder(value);
            formula = default(Formula);
            string[] parts;
            ASAP2_KEYWORDS keyword;
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FORMULA) || (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.FORMULA))
                {
                    string content = string.Empty;
                    content = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
                    // The markers and then the FORMULA word are removed. So "/begin FORMULA"
                    // followed by "X1 * 2" leaves only the expression line.
                    XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.FORMULA, ref content);
                    parts = content.Split(XCPHelper.NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly one line must remain: the quoted expression; the closing line is not
                    // gathered into the header.
                    if (parts == null || parts.Length != 1)
                    {
                        throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
                    }
                    // Every quote is removed, including any inside the expression.
                    expression = parts[0].Replace("\"", string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(expression))
                    {
                        throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
                    }
                    formula = new Formula(expression);
                    break;
                }
                stringBuilder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
            }
            // Body phase. It exits on a line whose keyword is FORMULA, which is the closing line,
            // and otherwise passes lines over unless they are FORMULA_INV.
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.FORMULA)
                {
                    break;
                }
                // FORMULA_INV must fit on one line. Its keyword is removed, and the rest, with all
                // quotes dropped, becomes the inverse; empty text is rejected.
                if (keyword == ASAP2_KEYWORDS.FORMULA_INV)
                {
                    XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.FORMULA_INV, ref value);
                    value = value.Replace("\"", string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        throw new XCPException("Invalid FORMULA_INV!", ASAP2_KEYWORDS.FORMULA_INV, "ParseFormula");
                    }
                    formula.Inverse = value;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
            }
        }

        /// <summary>
        /// Parses a FUNCTION block into a Function and registers it with asapdevice. The header is
        /// two lines, name and long identifier. The body hands ANNOTATION, DEF_CHARACTERISTIC,
        /// REF_CHARACTERISTIC, IN_MEASUREMENT, OUT_MEASUREMENT, LOC_MEASUREMENT and SUB_FUNCTION
        /// blocks to their own parsers, which read on with the same reader.
        /// </summary>
        public static void ParseFunction(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
            }
            XCPHelper.ClearComments(ref value);
            string name = null;
            string longIdentifier = null;
            StringBuilder stringBuilder = new StringBuilder(value);
            Function function = default(Function);
            string[] parts;
            ASAP2_KEYWORDS keyword;
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FUNCTION) || (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.FUNCTION))
                {
                    string content = string.Empty;
                    content = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
                    XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.FUNCTION, ref content);
                    parts = content.Split(XCPHelper.NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Each field needs its own line. F1 and "desc" written on one line form a
                    // single part and are rejected.
                    if (parts == null || parts.Length != 2)
                    {
                        throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
                    }
                    // Unlike the COMPU parsers, the name also has its quotes removed.
                    name = parts[0].Replace("\"", string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
                    }
                    longIdentifier = parts[1].Replace("\"", string.Empty).Trim();
                    function = new Function(name, longIdentifier);
                    break;
                }
                stringBuilder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
            }
            // Body phase. The leftover header stop line is handled first, and a line whose keyword
            // is FUNCTION ends the loop.
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.FUNCTION)
                {
                    break;
                }
                switch (keyword)
                {
                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            Annotation annotation;
                            // Each sub-parser is given the line that opened its block and reads
                            // through that block's closing line. The ReadLine at the bottom of
                            // this loop then continues after the sub-block.
                            XCPHelper.ParseAnnotation(value, ref reader, out annotation, ref worker);
                            function.Annotation = annotation;
                            break;
                        }
                    case ASAP2_KEYWORDS.DEF_CHARACTERISTIC:
                        {
                            DefCharacteristic defCharacteristic;
                            XCPHelper.ParseDefCharacteristic(value, ref reader, out defCharacteristic, ref worker);
                            function.DefCharacteristic = defCharacteristic;
                            break;
                        }
                    case ASAP2_KEYWORDS.REF_CHARACTERISTIC:
                        {
                            RefCharacteristic refCharacteristic;
                            XCPHelper.ParseRefCharacteristic(value, ref reader, out refCharacteristic, ref worker);
                            function.RefCharacteristic = refCharacteristic;
                            break;
                        }
                    case ASAP2_KEYWORDS.IN_MEASUREMENT:
                        {
                            InMeasurement inMeasurement;
                            XCPHelper.ParseInMeasurement(value, ref reader, out inMeasurement, ref worker);
                            function.InMeasurement = inMeasurement;
                            break;
                        }
                    case ASAP2_KEYWORDS.OUT_MEASUREMENT:
                        {
                            OutMeasurement outMeasurement;
                            XCPHelper.ParseOutMeasurement(value, ref reader, out outMeasurement, ref worker);
                            function.OutMeasurement = outMeasurement;
                            break;
                        }
                    case ASAP2_KEYWORDS.LOC_MEASUREMENT:
                        {
                            LocMeasurement locMeasurement;
                            XCPHelper.ParseLocMeasurement(value, ref reader, out locMeasurement, ref worker);
                            function.LocMeasurement = locMeasurement;
                            break;
                        }
                    case ASAP2_KEYWORDS.SUB_FUNCTION:
                        {
                            SubFunction subFunction;
                            XCPHelper.ParseSubFunction(value, ref reader, out subFunction, ref worker);
                            function.SubFunction = subFunction;
                            break;
                        }
                    case ASAP2_KEYWORDS.FUNCTION_VERSION:
                        {
                            // FUNCTION_VERSION must be a single token after the keyword. The error
                            // message uses the name already set by the header phase.
                            parts = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (parts == null || parts.Length != 2)
                            {
                                throw new XCPException("Invalid FUNCTION_VERSION in FUNCTION: " + function.Name, ASAP2_KEYWORDS.FUNCTION_VERSION, "ParseFunction");
                            }
                            function.FunctionVersion = parts[1].Replace("\"", string.Empty).Trim();
                            break;
                        }
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
            }
            // The Function is added only after its body has been read, so it carries every
            // sub-block assigned above.
            asapdevice.AddFunction(function);
        }

        /// <summary>
        /// Collects the names listed in a DEF_CHARACTERISTIC block, which may span several lines,
        /// into a DefCharacteristic. Unlike the header parsers, it tests the current line for the
        /// closing tag before reading. If IsEndASAP2Keyword accepts the opening line, nothing more
        /// is read. Every line read, the closing one included, is appended.
        /// </summary>
        private static void ParseDefCharacteristic(string value, ref StreamReader reader, out DefCharacteristic defchar, ref BackgroundWorker worker)
        {
            XCPHelper.ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");
            }
            StringBuilder stringBuilder = new StringBuilder(value);
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.DEF_CHARACTERISTIC))
                {
                    break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                // Lines are joined with a space, so names at the end of one line and the start of
                // the next stay separate tokens.
                stringBuilder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            // This also throws when the closing line is the last line of the stream, because the
            // end check runs after the loop exits.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");
            }
            // Only the /begin and /end markers are stripped before RemoveKeyword. Whatever
            // whitespace-separated tokens remain after it are taken as names, in file order.
            value = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
            XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.DEF_CHARACTERISTIC, ref value);
            string[] names = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // A text with no tokens left is rejected.
            if (names == null || names.Length == 0)
            {
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");
            }
            defchar = new DefCharacteristic(names.ToList<string>());
        }

        /// <summary>
        /// Same procedure as ParseDefCharacteristic, applied to a REF_CHARACTERISTIC block,
        /// producing a RefCharacteristic from the remaining tokens.
        /// </summary>
        private static void ParseRefCharacteristic(string value, ref StreamReader reader, out RefCharacteristic refchar, ref BackgroundWorker worker)
        {
            XCPHelper.ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");
            }
            StringBuilder stringBuilder = new StringBuilder(value);
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.REF_CHARACTERISTIC))
                {
                    break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                // Lines are joined with a space so that names on separate lines do not run
                // together.
                stringBuilder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");
            }
            value = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
            XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.REF_CHARACTERISTIC, ref value);
            string[] names = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (names == null || names.Length == 0)
            {
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");
            }
            refchar = new RefCharacteristic(names.ToList<string>());
        }

        /// <summary>
        /// Same procedure as ParseDefCharacteristic, applied to an IN_MEASUREMENT block. The
        /// whitespace-separated tokens left after removing markers and keyword become the
        /// InMeasurement's name list.
        /// </summary>
        private static void ParseInMeasurement(string value, ref StreamReader reader, out InMeasurement meas, ref BackgroundWorker worker)
        {
            XCPHelper.ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
            {
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");
            }
            StringBuilder stringBuilder = new StringBuilder(value);
            do
            {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.IN_MEASUREMENT))
                {
                    break;
                }
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                stringBuilder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            // Reaching the end of the stream, including a closing line that is the stream's last
            // line, is treated as an unterminated block.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");
            }
            value = stringBuilder.ToString().Replace("/begin", string.Empty).Replace("/end", string.Empty).Trim();
            XCPHelper.RemoveKeyword(ASAP2_KEYWORDS.IN_MEASUREMENT, ref value);
            string[] names = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (names == null || names.Length == 0)
            {
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");
            }
            meas = new InMeasurement(names.ToList<string>());
        }
    }
}
