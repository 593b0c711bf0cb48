using System;
using System.Text;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        #region Functions
        #region Parse COMPU_METHOD        

        /// <summary>
        /// Parses the compute method.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="asapdevice">ASAP device to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        internal static void ParseCompuMethod(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");

            // Remove all A2L comments from value
            ClearComments(ref value);

            // Get the COMPU_METHOD keyword value
            String[] vals;

            // Parse COMPU_METHOD header
            String name, longName;
            CONVERSION_TYPE conversionType;
            String format, unit;
            var header = new StringBuilder(value);
            CompuMethod compu = default(CompuMethod);

            // Read all lines for the compute method
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);

                // Check for the /end tab or a new /begin table keyword
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_METHOD) ||
                    (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                     keyword != ASAP2_KEYWORDS.COMPU_METHOD))
                {
                    // Parse final COMPU_METHOD keyword value
                    String str = header.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    // The literal 12 equals the length of "COMPU_METHOD", so this skips the
                    // keyword that leads the header; the other parsers call RemoveKeyword for the
                    // same step, and renaming or padding the keyword would shift this cut.
                    str = str.Substring(12, str.Length - 12).Trim();
                    vals = str.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Parse and Check the name
                    if (vals == null || vals.Length != 5)
                        throw new XCPException("Invalid compute method!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");
                    name = vals[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid compute method name!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");

                    // Parse and Check the long name
                    longName = vals[1].Replace("\"", String.Empty).Trim();

                    // Parse and Check the conversion type
                    if (!Enum.TryParse<CONVERSION_TYPE>(vals[2].Trim(), out conversionType))
                        throw new XCPException("Invalid compute method conversion type!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");

                    // Parse and Check the format
                    format = vals[3].Replace("\"", String.Empty).Trim();

                    // Parse and Check the unit
                    unit = vals[4].Replace("\"", String.Empty).Trim();

                    // Create the compu method
                    compu = new CompuMethod(name, longName, conversionType, format, unit);
                    break;
                }
                else
                    header.AppendLine(value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");

            // Read all lines for the compute method
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tag or a new keyword
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                    keyword == ASAP2_KEYWORDS.COMPU_METHOD)
                    break;

                // Check for FORMULA
                switch (keyword)
                {
                    // The formula block is read to its own end tag by ParseFormula, which advances
                    // the reader past it before the next line is read here.
                    case ASAP2_KEYWORDS.FORMULA:
                        ParseFormula(value, ref reader, out Formula formula, cancellationToken);
                        compu.Formula = formula;
                        break;
                    case ASAP2_KEYWORDS.COEFFS:
                        // A COEFFS line must hold the keyword plus six numbers, for example
                        // "COEFFS 0 1 0 0 0 1"; any other count throws.
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null ||
                            vals.Length != 7 ||
                            !float.TryParse(vals[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float a) ||
                            !float.TryParse(vals[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float b) ||
                            !float.TryParse(vals[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float c) ||
                            !float.TryParse(vals[4], NumberStyles.Float, CultureInfo.InvariantCulture, out float d) ||
                            !float.TryParse(vals[5], NumberStyles.Float, CultureInfo.InvariantCulture, out float e) ||
                            !float.TryParse(vals[6], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                            throw new XCPException("Invalid COEFFS in COMPU_METHOD!", ASAP2_KEYWORDS.COEFFS, "ParseCompuMethod");
                        // The six coefficients are kept in file order, a through f.
                        compu.Coefficients = new Coefficients(a, b, c, d, e, f);
                        break;
                    case ASAP2_KEYWORDS.COMPU_TAB_REF:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2)
                            throw new XCPException("Invalid COMPU_TAB_REF in COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_TAB_REF, "ParseCompuMethod");
                        // Only surrounding quotes are removed, so a name with inner quotes keeps
                        // them.
                        compu.CompuTabReference = vals[1].TrimStart('"').TrimEnd('"');
                        break;
                    case ASAP2_KEYWORDS.REF_UNIT:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2)
                            throw new XCPException("Invalid REF_UNIT in COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_TAB_REF, "ParseCompuMethod");
                        compu.UnitReference = vals[1].TrimStart('"').TrimEnd('"');
                        break;
                    default:
                        break;
                }

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid COMPU_METHOD!", ASAP2_KEYWORDS.COMPU_METHOD, "ParseCompuMethod");

            // Add the compu method to the database
            asapdevice.AddComputeMethod(compu);
        }
        #endregion

        #region Parse COMPU_TAB
        /// <summary>
        /// Parses the table of the specified value.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="asapdevice">ASAP device to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        internal static void ParseCompuTab(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid COMPU_TAB!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

            // Parse COMPU_TAB header
            string name, longName;
            CONVERSION_TYPE conversionType;
            // The declared pair count is stored as read; it is not compared with how many input or
            // output values are actually parsed.
            int invalsoutvals;
            List<float> invals = new List<float>();
            List<float> outvals = new List<float>();

            // Remove all A2L comments from value
            ClearComments(ref value);

            // Get the COMPU_TAB keyword value
            String[] vals;

            float num;
            var header = new StringBuilder(value);
            CompuTab tab = default(CompuTab);

            // Read all lines for the compute table
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);

                // Check for the /end tab or a new /begin table keyword
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_TAB) ||
                    (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                     keyword != ASAP2_KEYWORDS.COMPU_TAB))
                {
                    // Parse final COMPU_TAB keyword value
                    String str = header.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.COMPU_TAB, ref str);
                    vals = str.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Parse and Check the name
                    if (vals == null || vals.Length != 6)
                        throw new XCPException("Invalid compute tab!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    name = vals[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid compute table name!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

                    // Parse and Check the long name
                    longName = vals[1].Replace("\"", String.Empty).Trim();

                    // Parse and Check the conversion type
                    if (!Enum.TryParse<CONVERSION_TYPE>(vals[2].Trim(), out conversionType) ||
                        (conversionType != CONVERSION_TYPE.TAB_INTP && conversionType != CONVERSION_TYPE.TAB_NOINTP))
                        throw new XCPException("Invalid compute table conversion type!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

                    // Parse and Check the number of value pairs
                    if (!TryParseIntHexDec(vals[3].Trim(), out invalsoutvals) || invalsoutvals <= 0)
                        throw new XCPException("Invalid compute table number value pairs!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

                    // Parse all inval values
                    var inV = vals[4].Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (inV == null || inV.Length == 0)
                        throw new XCPException("Invalid compute table invals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    for (int i = 0; i < inV.Length; i++)
                    {
                        if (!float.TryParse(inV[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                            throw new XCPException("Invalid compute table invals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                        invals.Add(num);
                    }

                    // Parse all outval values
                    var outV = vals[5].Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (outV == null || outV.Length == 0)
                        throw new XCPException("Invalid compute table outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                    for (int i = 0; i < outV.Length; i++)
                    {
                        if (!float.TryParse(outV[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                            throw new XCPException("Invalid compute table outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");
                        outvals.Add(num);
                    }
                    
                    // Check
                    if (invals.Count <= 0 || outvals.Count <= 0)
                        throw new XCPException("Invalid compute table invals/outvals!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

                    // Create the table with the header values
                    tab = new CompuTab(name, longName, conversionType, invalsoutvals, invals, outvals);
                    break;
                }
                else
                    header.AppendLine(value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid compute table!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

            // Read all lines for the compute table
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tag or a new keyword
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                    keyword == ASAP2_KEYWORDS.COMPU_TAB)
                    break;

                // Check for DEFAULT_VALUE
                if (keyword == ASAP2_KEYWORDS.DEFAULT_VALUE)
                {
                    // Parse DEFAULT_VALUE
                    vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (vals == null || vals.Length != 2)
                        throw new XCPException("Invalid DEFAULT_VALUE in COMPU_TAB!", ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeTab");
                    tab.DefaultValue = vals[1].TrimStart('"').TrimEnd('"');
                    // Only the first DEFAULT_VALUE line is used; the loop stops there and any
                    // later keywords inside the table are not read.
                    break;
                }
                else
                {
                    // Read the next line
                    value = reader.ReadLine();

                    // Remove all A2L comments from value
                    ClearComments(ref value);
                }
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid compute table!", ASAP2_KEYWORDS.COMPU_TAB, "ParseCompuTab");

            // Add the table to the database
            asapdevice.AddComputeTable(tab);
        }

        /// <summary>
        /// Parses the table of the specified value.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="asapdevice">ASAP device to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        internal static void ParseCompuVTab(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

            // Parse COMPU_VTAB header
            string name, longName;
            CONVERSION_TYPE conversionType;
            int invalsoutvals;
            List<KeyValuePair<float, string>> values = new List<KeyValuePair<float, string>>();

            // Remove all A2L comments from value
            ClearComments(ref value);

            // Get the COMPU_VTAB keyword value
            String[] vals;

            float num;
            var header = new StringBuilder(value);
            CompuVerbalTab tab = null;

            // Read all lines for the compute vtable
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);

                // Check for the /end tab or a new /begin table keyword
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.COMPU_VTAB) ||
                    (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                     keyword != ASAP2_KEYWORDS.COMPU_VTAB))
                {
                    // Parse final tab header keyword value
                    String str = header.ToString().Replace("/begin " + ASAP2_KEYWORDS.COMPU_VTAB.ToString(), String.Empty)
                                                   .Replace("/end " + ASAP2_KEYWORDS.COMPU_VTAB.ToString(), String.Empty).Trim();
                    vals = str.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Parse and Check the name
                    if (vals == null || vals.Length < 5)
                        throw new XCPException("Invalid compute vtab!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    name = vals[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid compute verbal table name!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

                    // Parse and Check the long name
                    longName = vals[1].Replace("\"", String.Empty).Trim();

                    // Parse and Check the conversion type
                    if (!Enum.TryParse<CONVERSION_TYPE>(vals[2].Trim(), out conversionType) ||
                         conversionType != CONVERSION_TYPE.TAB_VERB)
                        throw new XCPException("Invalid compute verbal table conversion type!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

                    // Parse and Check the number of value pairs
                    if (!TryParseIntHexDec(vals[3].Trim(), out invalsoutvals) || invalsoutvals <= 0)
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

                    // Parse and Check all the number/value pairs
                    StringBuilder pairs = new StringBuilder(vals[4]);
                    // A fresh GUID is used as the joining separator because it cannot occur in the
                    // file text, so the header lines can be rejoined and split back into exactly
                    // the original pair lines.
                    string guid = Guid.NewGuid().ToString();
                    for (int i = 5; i < vals.Length; i++)
                        pairs.Append(guid + vals[i]);
                    // RemoveEmptyEntries drops blank lines, so each element of pv is one "number
                    // "text"" line from the header.
                    var pv = pairs.ToString().Split(new string[] { guid } , StringSplitOptions.RemoveEmptyEntries);
                    if (pv == null || pv.Length == 0)
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                    string[] delim = new string[] { "\"" };
                    for (int i = 0; i < pv.Length; i++)
                    {
                        // Splitting on the quote leaves the number before the first quote and the
                        // text inside the quotes; a pair such as 1 "ON" gives "1 " and "ON". Text
                        // that is empty or holds a quote fails the length-2 check and throws.
                        string[] nv = pv[i].Split(delim, StringSplitOptions.RemoveEmptyEntries);
                        if (nv == null || nv.Length != 2 || !float.TryParse(nv[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out num) || nv[1] == null)
                            throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");
                        values.Add(new KeyValuePair<float, string>(num, nv[1].Replace("\"", string.Empty).Trim()));
                    }
                    if (values.Count <= 0)
                        throw new XCPException("Invalid compute verbal table number value pairs!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

                    // Create the table with the values
                    tab = new CompuVerbalTab(name, longName, conversionType, invalsoutvals, values);
                    break;
                }
                else
                    header.AppendLine(value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

            // Read all lines for the compute table
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tag or a new keyword
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                    keyword == ASAP2_KEYWORDS.COMPU_VTAB)
                    break;

                // Check for DEFAULT_VALUE
                if (keyword == ASAP2_KEYWORDS.DEFAULT_VALUE)
                {
                    // The line must match the pattern before it is split, so a DEFAULT_VALUE line
                    // without a matching text part throws with the line text included in the
                    // message.
                    if (!Regex.IsMatch(value, DEFAULT_VALUE_REGEX))
                        throw new XCPException(string.Format("Invalid DEFAULT_VALUE in COMPU_VTAB!\n\n{0}", value), ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeVTab");

                    // Parse DEFAULT_VALUE
                    vals = Regex.Split(value, DEFAULT_VALUE_REGEX).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                    if (vals == null || vals.Length != 1)
                        throw new XCPException(string.Format("Invalid DEFAULT_VALUE in COMPU_VTAB!\n\n{0}", value), ASAP2_KEYWORDS.DEFAULT_VALUE, "ParseComputeVTab");
                    // The header loop creates tab before reaching this loop, so it is not null
                    // here.
                    tab.DefaultValue = vals[0].TrimStart('"').TrimEnd('"');
                    // The loop stops on the first DEFAULT_VALUE, so content after it in the block
                    // is left to the caller.
                    break;
                }
                else
                {
                    // Read the next line
                    value = reader.ReadLine();

                    // Remove all A2L comments from value
                    ClearComments(ref value);
                }
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid COMPU_VTAB!", ASAP2_KEYWORDS.COMPU_VTAB, "ParseCompuVTab");

            // Add the table to the database
            asapdevice.AddComputeVerbalTable(tab);
        }
        #endregion

        #region Parse FORMULA

        /// <summary>
        /// Parses the formula data.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private static void ParseFormula(string value, ref A2LStreamReader reader, out Formula formula, CancellationToken cancellationToken)
        {
            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");

            // Remove all A2L comments from value
            ClearComments(ref value);

            // Parse FORMULA header
            String func;
            String[] vals;
            var header = new StringBuilder(value);
            // Formula stays default until the header is parsed; a stream that ends earlier throws
            // instead of returning it.
            formula = default(Formula);

            // Read all lines for the formula
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);

                // Check for the /end keyword or a new keyword
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FORMULA) ||
                    (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                     keyword != ASAP2_KEYWORDS.FORMULA))
                {
                    // Parse final formula
                    String str = header.ToString().Replace(A2L_BEGIN_TAG, String.Empty)
                                                  .Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.FORMULA, ref str);
                    vals = str.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Parse and Check func
                    if (vals == null || vals.Length == 0)
                        throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
                    func = vals[0].Replace("\"", String.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(func))
                        throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");

                    formula = new Formula(func);
                    break;
                }
                else
                    header.AppendLine(value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");

            // Read all lines for the formula
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tab or a new keyword
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                    keyword == ASAP2_KEYWORDS.FORMULA)
                    break;

                // Check for FORMULA INVERSE
                if (keyword == ASAP2_KEYWORDS.FORMULA_INV)
                {
                    // The keyword is removed first so only the quoted inverse expression remains,
                    // and quotes are then stripped.
                    RemoveKeyword(ASAP2_KEYWORDS.FORMULA_INV, ref value);
                    value = value.Replace("\"", String.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(value))
                        throw new XCPException("Invalid FORMULA_INV!", ASAP2_KEYWORDS.FORMULA_INV, "ParseFormula");
                    // A later FORMULA_INV line in the same block replaces an earlier one.
                    formula.Inverse = value;
                }

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid FORMULA!", ASAP2_KEYWORDS.FORMULA, "ParseFormula");
        }
        #endregion

        #region Parse FUNCTION

        /// <summary>
        /// Parses the function.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="asapdevice">ASAP device to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        internal static void ParseFunction(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");

            // Remove all A2L comments from value
            ClearComments(ref value);

            // Parse FUNCTION header
            String name, longName;
            String[] vals;
            var header = new StringBuilder(value);
            Function func;
            func = default(Function);

            // Read all lines for the function
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);

                // Check for the /end keyword or a new keyword
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FUNCTION) ||
                    (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                     keyword != ASAP2_KEYWORDS.FUNCTION))
                {
                    // Parse final function
                    String str = header.ToString().Replace(A2L_BEGIN_TAG, String.Empty)
                                                  .Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.FUNCTION, ref str);
                    vals = str.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Parse and Check the name
                    if (vals == null || vals.Length != 2)
                        throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");
                    name = vals[0].Replace("\"", String.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");

                    // Parse and Check the long name
                    longName = vals[1].Replace("\"", String.Empty).Trim();

                    func = new Function(name, longName);
                    break;
                }
                else
                    header.AppendLine(value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");

            // Read all lines for the function
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tab or a new keyword
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) &&
                    keyword == ASAP2_KEYWORDS.FUNCTION)
                    break;

                // Check for FUNCTION keywords
                switch (keyword)
                {
                    // Each nested block is parsed by its own reader and replaces any earlier block
                    // of the same kind on this function.
                    case ASAP2_KEYWORDS.ANNOTATION:
                        ParseAnnotation(value, ref reader, out Annotation annotation, cancellationToken);
                        func.Annotation = annotation;
                        break;
                    case ASAP2_KEYWORDS.DEF_CHARACTERISTIC:
                        ParseDefCharacteristic(value, ref reader, out DefCharacteristic defChar, cancellationToken);
                        func.DefCharacteristic = defChar;
                        break;
                    case ASAP2_KEYWORDS.REF_CHARACTERISTIC:
                        ParseRefCharacteristic(value, ref reader, out RefCharacteristic refChar, cancellationToken);
                        func.RefCharacteristic = refChar;
                        break;
                    case ASAP2_KEYWORDS.IN_MEASUREMENT:
                        ParseInMeasurement(value, ref reader, out InMeasurement in_, cancellationToken);
                        func.InMeasurement = in_;
                        break;
                    case ASAP2_KEYWORDS.OUT_MEASUREMENT:
                        ParseOutMeasurement(value, ref reader, out OutMeasurement out_, cancellationToken);
                        func.OutMeasurement = out_;
                        break;
                    case ASAP2_KEYWORDS.LOC_MEASUREMENT:
                        ParseLocMeasurement(value, ref reader, out LocMeasurement loc, cancellationToken);
                        func.LocMeasurement = loc;
                        break;
                    case ASAP2_KEYWORDS.SUB_FUNCTION:
                        ParseSubFunction(value, ref reader, out SubFunction sub, cancellationToken);
                        func.SubFunction = sub;
                        break;
                    case ASAP2_KEYWORDS.FUNCTION_VERSION:
                        // A FUNCTION_VERSION line must be the keyword plus one token, so a version
                        // text holding spaces is rejected.
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2)
                            throw new XCPException("Invalid FUNCTION_VERSION in FUNCTION: " + func.Name, ASAP2_KEYWORDS.FUNCTION_VERSION, "ParseFunction");
                        func.FunctionVersion = vals[1].Replace("\"", String.Empty).Trim();
                        break;
                    default:
                        break;
                }

                // Read the next line
                value = reader.ReadLine();

                // Remove all A2L comments from value
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Check end of stream
            if (reader.EndOfStream)
                throw new XCPException("Invalid FUNCTION!", ASAP2_KEYWORDS.FUNCTION, "ParseFunction");

            // Add the function to the database
            asapdevice.AddFunction(func);
        }
        #endregion

        #region Parse DEF_CHARACTERISTIC

        /// <summary>
        /// Parses the def characteristics.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="defchar">The DEF_CHARACTERISTIC function.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private static void ParseDefCharacteristic(string value, ref A2LStreamReader reader, out DefCharacteristic defchar, CancellationToken cancellationToken)
        {
            // Remove all A2L comments from value
            ClearComments(ref value);

            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");

            // Collect all characteristics
            var sb = new StringBuilder(value);
            // The first pass tests the opening line itself, so a block written on a single line
            // with its end tag stops without reading further.
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end DEF_CHARACTERISTIC tag
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.DEF_CHARACTERISTIC))
                    break;

                // Get next line
                value = reader.ReadLine();

                // Remove comments
                ClearComments(ref value);

                // Append to description
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Check
            if (reader.EndOfStream)
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");

            // Set the chars
            value = sb.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
            RemoveKeyword(ASAP2_KEYWORDS.DEF_CHARACTERISTIC, ref value);

            // Split to names
            var names = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // An empty list of names is rejected, so every characteristic block holds at least one
            // name.
            if (names == null || names.Length == 0)
                throw new XCPException("Invalid DEF_CHARACTERISTIC", ASAP2_KEYWORDS.DEF_CHARACTERISTIC, "ParseDefCharacteristic");

            // Create the def char function
            defchar = new DefCharacteristic(names.ToList<string>());
        }
        #endregion

        #region Parse REF_CHARACTERISTIC

        /// <summary>
        /// Parses the ref characteristics.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="refchar">The REF_CHARACTERISTIC function.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private static void ParseRefCharacteristic(string value, ref A2LStreamReader reader, out RefCharacteristic refchar, CancellationToken cancellationToken)
        {
            // Remove all A2L comments from value
            ClearComments(ref value);

            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");

            // Collect all characteristics
            var sb = new StringBuilder(value);
            // The first pass tests the opening line itself, so a one-line block with its end tag
            // needs no further reading.
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end REF_CHARACTERISTIC tag
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.REF_CHARACTERISTIC))
                    break;

                // Get next line
                value = reader.ReadLine();

                // Remove comments
                ClearComments(ref value);

                // Append to description
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Check
            if (reader.EndOfStream)
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");

            // Set the chars
            value = sb.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
            RemoveKeyword(ASAP2_KEYWORDS.REF_CHARACTERISTIC, ref value);

            // Split to names
            var names = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (names == null || names.Length == 0)
                throw new XCPException("Invalid REF_CHARACTERISTIC", ASAP2_KEYWORDS.REF_CHARACTERISTIC, "ParseRefCharacteristic");

            // Create the ref char function
            refchar = new RefCharacteristic(names.ToList<string>());
        }
        #endregion

        #region Parse IN_MEASUREMENT

        /// <summary>
        /// Parses the in measurements.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="meas">The IN_MEASUREMENT function.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private static void ParseInMeasurement(string value, ref A2LStreamReader reader, out InMeasurement meas, CancellationToken cancellationToken)
        {
            // Remove all A2L comments from value
            ClearComments(ref value);

            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");

            // Collect all measurements
            var sb = new StringBuilder(value);
            // The first pass tests the opening line itself, so a one-line block with its end tag
            // needs no further reading.
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end tag
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.IN_MEASUREMENT))
                    break;

                // Get next line
                value = reader.ReadLine();

                // Remove comments
                ClearComments(ref value);

                // Append to description
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Check
            if (reader.EndOfStream)
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");

            // Set the chars
            value = sb.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
            RemoveKeyword(ASAP2_KEYWORDS.IN_MEASUREMENT, ref value);

            // Split to names
            var names = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // An empty list of names is rejected, so every measurement block holds at least one
            // name.
            if (names == null || names.Length == 0)
                throw new XCPException("Invalid IN_MEASUREMENT", ASAP2_KEYWORDS.IN_MEASUREMENT, "ParseInMeasurement");

            // Create the function
            meas = new InMeasurement(names.ToList<string>());
        }
        #endregion

        #region Parse OUT_MEASUREMENT

        /// <summary>
        /// Parses the out measurements.
        /// </summary>
        /// <param name="value">The keyword value.</param>
        /// <param name="reader">A2L stream reader.</param>
        /// <param name="meas">The OUT_MEASUREMENT function.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private static void ParseOutMeasurement(string value, ref A2LStreamReader reader, out OutMeasurement meas, CancellationToken cancellationToken)
        {
            // Remove all A2L comments from value
            ClearComments(ref value);

            // Check value
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            // Collect all measurements
            var sb = new StringBuilder(value);
            // The first pass tests the opening line itself, so a one-line block with its end tag
            // needs no further reading.
            do
            {
                // Check for cancellation
                CheckCancellation(cancellationToken);

                // Check for the /end OUT_MEASUREMENT tag
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.OUT_MEASUREMENT))
                    break;

                // Get next line
                value = reader.ReadLine();

                // Remove comments
                ClearComments(ref value);

                // Append to description
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Check
            if (reader.EndOfStream)
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            // Set the chars
            value = sb.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
            RemoveKeyword(ASAP2_KEYWORDS.OUT_MEASUREMENT, ref value);

            // Split to names
            var names = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // An empty list of names is rejected, so every measurement block holds at least one
            // name.
            if (names == null || names.Length == 0)
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            // Create the function
            meas = new OutMeasurement(names.ToList<string>());
        }
        #endregion        
        #endregion
    }
}
