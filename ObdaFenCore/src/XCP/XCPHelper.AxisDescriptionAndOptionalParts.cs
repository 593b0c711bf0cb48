/*
 * Turns ASAP2 description text, read line by line, into model objects. It handles an axis
 * description with its optional keywords, plus smaller blocks such as bit operations, refresh
 * rates, virtual links, function lists, matrix dimensions, annotations, dependent and virtual
 * characteristics, and fixed axis point lists. Multi-line parsers take the block's first line and
 * the shared StreamReader by ref, and leave the reader past the lines they consumed, so the caller
 * carries on from there. ParseAxisDescription hands nested ANNOTATION and FIX_AXIS_PAR_LIST blocks
 * to their parsers on the same reader. The outer loops call CheckCancellation once per line, and
 * malformed input raises XCPException tagged with the keyword and method name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using MotoSim.Visualization;
using MotoSim.SharedComponents;
using System.Linq;
using System.Globalization;

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        #region Methods

        /// <summary>
        /// Parse axis description
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="axisdesc">returned axis description</param>
        /// <param name="worker">background worker</param>
        public static void ParseAxisDescription(string value, ref StreamReader reader, out AxisDescription axisdesc, ref BackgroundWorker worker)
        {
            // The opening line must hold text and must not itself be a closing tag; otherwise
            // nothing can be parsed.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value)) throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");
            // A default instance is assigned so the out parameter is set; it is replaced only when
            // all six header fields parse.
            axisdesc = new AxisDescription();
            ClearComments(ref value);
            // The buffer starts with the opening line, so header fields on it are kept; later
            // lines are added with AppendLine so the split below sees one piece per collected
            // line.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(ref worker);
                value = reader.ReadLine();
                ClearComments(ref value);
                ASAP2_KEYWORDS keyword;
                // The header ends at the closing AXIS_DESCR line or at the first line carrying a
                // different ASAP2 keyword; that line is not buffered and stays in value for the
                // keyword loop below.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.AXIS_DESCR) || (GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.AXIS_DESCR))
                {
                    string headerText = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.AXIS_DESCR, ref headerText);
                    // NEWLINE_DELIMITERS with RemoveEmptyEntries turns the header into pieces, one
                    // per collected line.
                    string[] splitted = headerText.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly six pieces must remain, in fixed order: attribute, input quantity,
                    // conversion, max axis points, lower limit, upper limit.
                    if (splitted == null || splitted.Length != 6) throw new XCPException("Invalid axis description!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // attribute of the associated axis: COM_AXIS, RES_AXIS, CURVE_AXIS, STD_AXIS, FIX_AXIS
                    AXIS_ATTRIBUTE attribute;
                    // Enum.TryParse without ignoreCase matches AXIS_ATTRIBUTE member names
                    // case-sensitively, e.g. STD_AXIS; a numeric string is also accepted as an
                    // underlying value.
                    if (!Enum.TryParse<AXIS_ATTRIBUTE>(splitted[0].Trim(), out attribute)) throw new XCPException("Invalid axis description attribute!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    //  name of associated measurement variable
                    string inputQuantity = splitted[1].Trim().Trim(new char[] { '"' }).Trim();
                    // Whitespace, then surrounding quotes, then whitespace again are trimmed, so a
                    // piece like " "speed" " yields speed; quotes inside the name are kept.
                    if (string.IsNullOrWhiteSpace(inputQuantity)) throw new XCPException("Invalid axis description input quantity!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // name of associated conversion method defined by CONVERSION_METHOD
                    string conversion = splitted[2].Replace("\"", string.Empty).Trim();
                    // Unlike the input quantity, every quote in the conversion piece is removed,
                    // not just the outer ones.
                    if (string.IsNullOrWhiteSpace(conversion)) throw new XCPException("Invalid axis description conversion!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // maximum number of axis points
                    int maxaxispoints;
                    // Parsed with TryParseIntHexDec, the same integer helper used for the
                    // FIX_AXIS_PAR values below.
                    if (!TryParseIntHexDec(splitted[3].Trim(), out maxaxispoints)) throw new XCPException("Invalid axis description max axis points!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // lower limit of the axis
                    float lowerlimit;
                    // InvariantCulture makes the dot the decimal separator whatever the machine
                    // locale; NumberStyles.Any also admits exponents, so -1.5e3 gives -1500.
                    if (!float.TryParse(splitted[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out lowerlimit)) throw new XCPException("Invalid axis description lower limit!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // upper limit of the axis
                    float upperlimit;
                    if (!float.TryParse(splitted[5].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out upperlimit)) throw new XCPException("Invalid axis description upper limit!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // Only here is the default instance replaced; after the break, value still
                    // holds the line that ended the header.
                    axisdesc = new AxisDescription(attribute, inputQuantity, conversion, maxaxispoints, lowerlimit, upperlimit);
                    break;
                }
                // The line just read did not end the header, so it joins the buffer.
                sb.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // Leaving the loop without a break means the stream ran out mid-header. The test also
            // fires after a break if the terminating line was the stream's last, so at least one
            // more line must follow.
            if (reader.EndOfStream) throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

            // read the remaining tags
            do
            {
                CheckCancellation(ref worker);

                // check if it is end of base object
                ASAP2_KEYWORDS keyword;
                // On the first pass value is the line that ended the header, so a keyword on it is
                // handled here; the AXIS_DESCR keyword, expected on the closing line, ends the
                // block.
                if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.AXIS_DESCR) break;

                // Keywords without a case below fall to default and are skipped, so an unsupported
                // optional part does not abort the axis description.
                switch (keyword)
                {
                    // read-only access, no write access permitted
                    case ASAP2_KEYWORDS.READ_ONLY:
                        axisdesc.IsReadOnly = true;
                        break;

                    case ASAP2_KEYWORDS.FORMAT:
                        string[] values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        // Exactly two whitespace-separated tokens are required, keyword then
                        // value, so a format string containing a space is rejected.
                        if (values == null || values.Length != 2) throw new XCPException("Invalid FORMAT in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FORMAT, "ParseAxisDescription");
                        // All leading and trailing quotes are stripped, e.g. FORMAT "%6.2" stores
                        // %6.2.
                        axisdesc.Format = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;

                    case ASAP2_KEYWORDS.ANNOTATION:
                        Annotation annotation;
                        // ParseAnnotation reads from the shared reader up to its closing
                        // ANNOTATION line; the ReadLine at the bottom of this loop then moves past
                        // it.
                        ParseAnnotation(value, ref reader, out annotation, ref worker);
                        axisdesc.Annotation = annotation;
                        break;

                    case ASAP2_KEYWORDS.AXIS_PTS_REF:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        // The reference name must be the only token after the keyword; its quotes
                        // are stripped as for FORMAT.
                        if (values == null || values.Length != 2) throw new XCPException("Invalid AXIS_PTS_REF in AXIS_DESCRIPTION", ASAP2_KEYWORDS.AXIS_PTS_REF, "ParseAxisDescription");
                        axisdesc.AxisPointsReference = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;

                    case ASAP2_KEYWORDS.MAX_GRAD:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        float maxgradient;
                        // One invariant-culture float must follow MAX_GRAD; a missing or
                        // unparsable value throws instead of leaving the default.
                        if (values == null || values.Length != 2 || !float.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out maxgradient)) throw new XCPException("Invalid MAX_GRAD in AXIS_DESCRIPTION", ASAP2_KEYWORDS.MAX_GRAD, "ParseAxisDescription");
                        axisdesc.MaxGradient = maxgradient;
                        break;

                    case ASAP2_KEYWORDS.MONOTONY:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        MOTOTONY monotony;
                        // The value is trimmed and matched case-sensitively against MOTOTONY
                        // member names.
                        if (values == null || values.Length != 2 || !Enum.TryParse<MOTOTONY>(values[1].Trim(), out monotony)) throw new XCPException("Invalid MONOTONY in AXIS_DESCRIPTION", ASAP2_KEYWORDS.MONOTONY, "ParseAxisDescription");
                        axisdesc.Monotony = monotony;
                        break;

                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        BYTE_ORDER byteorder;
                        // The token is matched case-sensitively against BYTE_ORDER member names.
                        if (values == null || values.Length != 2 || !Enum.TryParse<BYTE_ORDER>(values[1], out byteorder)) throw new XCPException("Invalid BYTE_ORDER in AXIS_DESCRIPTION", ASAP2_KEYWORDS.BYTE_ORDER, "ParseAxisDescription");
                        axisdesc.ByteOrder = byteorder;
                        break;

                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        float min, max;
                        // Keyword plus two floats, e.g. EXTENDED_LIMITS -100 200 gives min -100
                        // and max 200; this code enforces no order between the two.
                        if (values == null || values.Length != 3 || !float.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out min) || !float.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out max)) throw new XCPException("Invalid EXTENDED_LIMITS in AXIS_DESCRIPTION", ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseAxisDescription");
                        axisdesc.ExtendedLimits = new ExtendedLimits(min, max);                        
                        break;

                    case ASAP2_KEYWORDS.FIX_AXIS_PAR:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        int offset, shift, numap;
                        // Three integers follow the keyword in the order offset, shift, numap,
                        // e.g. FIX_AXIS_PAR 0 4 6 gives offset 0, shift 4, numap 6.
                        if (values == null || values.Length != 4 || !TryParseIntHexDec(values[1].Trim(), out offset) || !TryParseIntHexDec(values[2].Trim(), out shift) || !TryParseIntHexDec(values[3].Trim(), out numap)) throw new XCPException("Invalid FIX_AXIS_PAR in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FIX_AXIS_PAR, "ParseAxisDescription");
                        axisdesc.FixAxisPar = new FixAxisPar(offset, shift, numap);
                        break;

                    case ASAP2_KEYWORDS.FIX_AXIS_PAR_DIST:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        int distance;
                        // Same layout as FIX_AXIS_PAR, reusing its offset and numap variables,
                        // with distance in the middle position.
                        if (values == null || values.Length != 4 || !TryParseIntHexDec(values[1].Trim(), out offset) || !TryParseIntHexDec(values[2].Trim(), out distance) || !TryParseIntHexDec(values[3].Trim(), out numap)) throw new XCPException("Invalid FIX_AXIS_PAR_DIST in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FIX_AXIS_PAR_DIST, "ParseAxisDescription");
                        axisdesc.FixAxisParDist = new FixAxisParDist(offset, distance, numap);
                        break;

                    case ASAP2_KEYWORDS.DEPOSIT:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        DEPOSIT deposit;
                        // The trimmed token must name a DEPOSIT member, case-sensitively.
                        if (values == null || values.Length != 2 || !Enum.TryParse<DEPOSIT>(values[1].Trim(), out deposit)) throw new XCPException("Invalid DEPOSIT in AXIS_DESCRIPTION", ASAP2_KEYWORDS.DEPOSIT, "ParseAxisDescription");
                        axisdesc.Deposit = deposit;
                        break;

                    case ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST:
                        FixAxisParList faplist;
                        // The nested list is read up to its closing line by ParseFixAxisParList on
                        // the shared reader, like ANNOTATION above.
                        ParseFixAxisParList(value, ref reader, out faplist, ref worker);
                        axisdesc.FixAxisParList = faplist;
                        break;

                    case ASAP2_KEYWORDS.CURVE_AXIS_REF:
                        values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null || values.Length != 2) throw new XCPException("Invalid CURVE_AXIS_REF in AXIS_DESCRIPTION", ASAP2_KEYWORDS.CURVE_AXIS_REF, "ParseAxisDescription");
                        // Stored with the outer quotes stripped; the single token after the
                        // keyword is required.
                        axisdesc.CurveAxisReference = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;

                    default:
                        break;
                }

                // read next line
                value = reader.ReadLine();
                // ClearComments runs on each newly read line before the next pass examines its
                // keyword.
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // As for the header, the stream must still hold data after the closing AXIS_DESCR
            // line, or the block is reported invalid.
            if (reader.EndOfStream) throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");
        }

        /// <summary>
        /// Parse bit operation
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="bitoperation">returned bit operation</param>
        /// <param name="worker">background worker</param>
        private static void ParseBitOperation(string value, ref StreamReader reader, out BitOperation bitoperation, ref BackgroundWorker worker)
        {
            // A default BitOperation is returned and filled in property by property below.
            bitoperation = new BitOperation();
            ClearComments(ref value);
            // The opening line starts the buffer; each following line is appended, including the
            // closing one.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(ref worker);

                // check if it is not end of BIT_OPERATION
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.BIT_OPERATION)) break;

                // The end check runs on the previously read line before the next read, so the
                // block is read exactly up to its closing line.
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // No closing line before end of stream fails, and so does a closing line that is the
            // stream's last.
            if (reader.EndOfStream) throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");

            // remove property tag
            value = sb.ToString();
            RemoveKeyword(ASAP2_KEYWORDS.BIT_OPERATION, ref value);

            // convert each property
            ASAP2_KEYWORDS keyword;
            // Each buffered line is scanned on its own with begin tags removed, so each property
            // is expected on a line of its own.
            string[] splitted = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (splitted == null || splitted.Length == 0) throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");
            int shift;
            for (int i = 0; i < splitted.Length; i++)
            {
                value = splitted[i];
                // Lines with no keyword, or one without a case below, leave the result unchanged.
                if (GetASAP2Keyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        // valid ASAP2 keywords
                        case ASAP2_KEYWORDS.LEFT_SHIFT:
                            RemoveKeyword(ASAP2_KEYWORDS.LEFT_SHIFT, ref value);
                            // After the keyword is removed the rest must be one integer, e.g.
                            // LEFT_SHIFT 3 sets LeftShift to 3.
                            if (!TryParseIntHexDec(value.Trim(), out shift)) throw new XCPException("Invalid LEFT_SHIFT in BIT_OPERATION", ASAP2_KEYWORDS.LEFT_SHIFT, "ParseBitOperation");
                            bitoperation.LeftShift = shift;
                            break;

                        case ASAP2_KEYWORDS.RIGHT_SHIFT:
                            RemoveKeyword(ASAP2_KEYWORDS.RIGHT_SHIFT, ref value);
                            if (!TryParseIntHexDec(value.Trim(), out shift)) throw new XCPException("Invalid RIGHT_SHIFT in BIT_OPERATION", ASAP2_KEYWORDS.RIGHT_SHIFT, "ParseBitOperation");
                            bitoperation.RightShift = shift;
                            break;

                        case ASAP2_KEYWORDS.SIGN_EXTEND:
                            // SIGN_EXTEND takes no value; its presence alone sets the flag.
                            bitoperation.SignExtend = true;
                            break;

                        // invalid or not supported ASAP2 keywords
                        default:
                            break;
                    }
                }
            }
            // HasProperties decides whether anything was set; if it reports nothing, the block is
            // rejected.
            if (!bitoperation.HasProperties) throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");
        }

        /// <summary>
        /// Parse max refresh
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="maxrefresh">returned max refresh</param>
        private static void ParseMaxRefresh(string value, out MaxRefresh maxrefresh)
        {
            // Works on the given line only; nothing is read from a stream.
            ClearComments(ref value);
            string[] splitted = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // Two tokens mean the keyword was already stripped; three mean the first token is the
            // keyword and is skipped.
            if (splitted == null || splitted.Length < 2 || splitted.Length > 3) throw new XCPException("Invalid MAX_REFRESH", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
            short scaling_unit;
            int rate;
            if (splitted.Length == 2)
            {
                // Both values are decimal integers parsed with the current culture, not
                // TryParseIntHexDec; the scaling unit must fit a short.
                if (!short.TryParse(splitted[0], out scaling_unit)) throw new XCPException("Invalid MAX_REFRESH scaling unit", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
                if (!int.TryParse(splitted[1], out rate)) throw new XCPException("Invalid MAX_REFRESH rate", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
            }
            else
            {
                if (!short.TryParse(splitted[1], out scaling_unit)) throw new XCPException("Invalid MAX_REFRESH scaling unit", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
                // With the keyword present, MAX_REFRESH 3 15 gives scaling unit 3 and rate 15.
                if (!int.TryParse(splitted[2], out rate)) throw new XCPException("Invalid MAX_REFRESH rate", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
            }
            maxrefresh = new MaxRefresh(scaling_unit, rate);
        }

        /// <summary>
        /// Parse virtual
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="virt">returned virtual</param>
        /// <param name="worker">background worker</param>
        private static void ParseVirtual(string value, ref StreamReader reader, out Virtual virt, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            // Lines are joined with single spaces, so the names may span any number of lines.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(ref worker);

                // check if it is not end of VIRTUAL
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.VIRTUAL)) break;

                value = reader.ReadLine();
                ClearComments(ref value);
                sb.Append(" " + value);
            }
            while (!reader.EndOfStream);
            // Running out of lines before the closing VIRTUAL line fails, as does a closing line
            // that ends the stream.
            if (reader.EndOfStream) throw new XCPException("Invalid VIRTUAL", ASAP2_KEYWORDS.VIRTUAL, "ParseVirtual");

            // remove property tag
            value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty);
            RemoveKeyword(ASAP2_KEYWORDS.VIRTUAL, ref value);
            // Every whitespace-separated token left after removing tags and keyword becomes one
            // link, in file order.
            string[] splitted = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // A VIRTUAL block with no names is rejected.
            if (splitted == null || splitted.Length == 0) throw new XCPException("Invalid VIRTUAL", ASAP2_KEYWORDS.VIRTUAL, "ParseVirtual");
            virt = new Virtual();
            foreach (string s in splitted)
            {
                virt.Links.Add(s.Trim());
            }
        }

        /// <summary>
        /// Parse function list
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="flist">returned function list</param>
        /// <param name="worker">background worker</param>
        private static void ParseFunctionList(string value, ref StreamReader reader, out FunctionList flist, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            // Same space-joined collection as VIRTUAL, ending at the closing FUNCTION_LIST line.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(ref worker);

                // check if it is not end of FUNCTION_LIST
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FUNCTION_LIST)) break;

                value = reader.ReadLine();
                ClearComments(ref value);
                sb.Append(" " + value);
            }
            while (!reader.EndOfStream);
            // Reaching end of stream here fails the list, including when the closing line was the
            // last.
            if (reader.EndOfStream) throw new XCPException("Invalid FUNCTION_LIST", ASAP2_KEYWORDS.FUNCTION_LIST, "ParseFunctionList");

            // remove property tag
            value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty);
            RemoveKeyword(ASAP2_KEYWORDS.FUNCTION_LIST, ref value);
            // Each remaining token is taken as one function name; duplicates are added as they
            // appear.
            string[] splitted = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (splitted == null || splitted.Length == 0) throw new XCPException("Invalid FUNCTION_LIST", ASAP2_KEYWORDS.FUNCTION_LIST, "ParseFunctionList");
            flist = new FunctionList();
            foreach (string s in splitted)
            {
                flist.Links.Add(s.Trim());
            }
        }

        /// <summary>
        /// Parse matrix dimension
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="matdim">returned matrix dimension</param>
        private static void ParseMatrixDim(string value, out MatrixDim matdim)
        {
            ClearComments(ref value);
            string[] splitted = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // Three tokens are x, y, z with the keyword already stripped; four mean the leading
            // keyword is skipped.
            if (splitted == null || splitted.Length < 3 || splitted.Length > 4) throw new XCPException("Invalid MATRIX_DIM", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
            int x, y, z;
            if (splitted.Length == 3)
            {
                if (!int.TryParse(splitted[0], out x)) throw new XCPException("Invalid MATRIX_DIM X unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
                if (!int.TryParse(splitted[1], out y)) throw new XCPException("Invalid MATRIX_DIM Y unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
                if (!int.TryParse(splitted[2], out z)) throw new XCPException("Invalid MATRIX_DIM Z unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
            }
            else
            {
                // With the keyword present, MATRIX_DIM 2 4 1 gives x 2, y 4, z 1; each value is a
                // plain decimal int.
                if (!int.TryParse(splitted[1], out x)) throw new XCPException("Invalid MATRIX_DIM X unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
                if (!int.TryParse(splitted[2], out y)) throw new XCPException("Invalid MATRIX_DIM Y unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
                if (!int.TryParse(splitted[3], out z)) throw new XCPException("Invalid MATRIX_DIM Z unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
            }
            matdim = new MatrixDim(x, y, z);
        }

        /// <summary>
        /// Parse display identifier
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="identifier">returned display identifier</param>
        /// <returns>true if argument value is valid</returns>
        private static bool ParseDisplayIdentifier(string value, out string identifier)
        {
            ClearComments(ref value);
            // TrimStart with an empty array removes leading whitespace.
            value = value.TrimStart(new char[] { });
            string prefix = "DISPLAY_IDENTIFIER";
            if (value.StartsWith(prefix))
            {
                // Every quote is replaced by a space and the result trimmed, e.g.
                // DISPLAY_IDENTIFIER "rpm_axis" yields rpm_axis.
                identifier = value.Substring(prefix.Length, value.Length - prefix.Length).Replace('"', ' ').Trim();
                return true;
            }
            // Without the prefix the comment-free, left-trimmed input is handed back and false is
            // returned.
            identifier = value;
            return false;
        }

        /// <summary>
        /// Parse annotation label
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="label">annotation label</param>
        /// <returns>true if argument value is valid</returns>
        private static bool ParseAnnotationLabel(string value, out string label)
        {
            ClearComments(ref value);
            value = value.TrimStart(new char[] { });
            string prefix = "ANNOTATION_LABEL";
            if (value.StartsWith(prefix))
            {
                // As for the display identifier, quotes become spaces and the remainder after
                // ANNOTATION_LABEL is trimmed.
                label = value.Substring(prefix.Length, value.Length - prefix.Length).Replace('"', ' ').Trim();
                return true;
            }
            // False makes ParseAnnotation throw for this line.
            label = value;
            return false;
        }

        /// <summary>
        /// Parse annotation origin
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="origin">annotation origin</param>
        /// <returns>true if argument value is valid</returns>
        private static bool ParseAnnotationOrigin(string value, out string origin)
        {
            ClearComments(ref value);
            value = value.TrimStart(new char[] { });
            string prefix = "ANNOTATION_ORIGIN";
            if (value.StartsWith(prefix))
            {
                // The text after ANNOTATION_ORIGIN is taken with quotes blanked and trimmed.
                origin = value.Substring(prefix.Length, value.Length - prefix.Length).Replace('"', ' ').Trim();
                return true;
            }
            origin = value;
            return false;
        }

        /// <summary>
        /// Parse annotation
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="annotation">returned annotation</param>
        /// <param name="worker">background worker</param>
        private static void ParseAnnotation(string value, ref StreamReader reader, out Annotation annotation, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            // Each part stays null if its keyword never appears in the block.
            string text = null;
            string origin = null;
            string label = null;
            do
            {
                CheckCancellation(ref worker);
                // The first line checked is the one passed in; the loop ends on the closing
                // ANNOTATION line without reading past it.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.ANNOTATION)) break;
                ASAP2_KEYWORDS keyword;
                if (GetASAP2Keyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        case ASAP2_KEYWORDS.ANNOTATION_LABEL:
                            // A label line that does not begin with ANNOTATION_LABEL once leading
                            // whitespace is trimmed is rejected.
                            if (!ParseAnnotationLabel(value, out label)) throw new XCPException("Invalid ANNOTATION_LABEL", ASAP2_KEYWORDS.ANNOTATION_LABEL, "ParseAnnotation");
                            break;
                        case ASAP2_KEYWORDS.ANNOTATION_ORIGIN:
                            if (!ParseAnnotationOrigin(value, out origin)) throw new XCPException("Invalid ANNOTATION_ORIGIN", ASAP2_KEYWORDS.ANNOTATION_ORIGIN, "ParseAnnotation");
                            break;
                        case ASAP2_KEYWORDS.ANNOTATION_TEXT:
                            // Text lines are read raw, without ClearComments, and joined with no
                            // separator, so "a" and "b" on two lines become "a""b" and then a""b
                            // after trimming.
                            text = string.Empty;
                            while (true)
                            {
                                value = reader.ReadLine();
                                // The closing ANNOTATION_TEXT line ends the text and is not
                                // included.
                                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.ANNOTATION_TEXT)) break;
                                text += value;
                                // End of stream also stops the text, even with no closing line.
                                if (reader.EndOfStream) break;
                            }
                            // All leading and trailing quote characters are removed, then
                            // surrounding whitespace.
                            text = text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' }).Trim();
                            break;
                    }
                }
                // The next line is read without ClearComments before the end check.
                value = reader.ReadLine();
            }
            while (!reader.EndOfStream);
            // No end-of-stream error is raised here; if the closing line never appears, the
            // annotation is built from whatever was found.
            annotation = new Annotation();
            annotation.Label = label;
            annotation.Origin = origin;
            annotation.Text = text;
        }

        /// <summary>
        /// Parse dependent characteristic
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="depchar">returned dependent characteristic</param>
        /// <param name="worker">background worker</param>
        private static void ParseDependentCharacteristic(string value, ref StreamReader reader, out DependentCharacteristic depchar, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            // The opening line starts the buffer; each following line is appended after the end
            // check, so the closing line is in the buffer when the check succeeds.
            StringBuilder sb = new StringBuilder(value);
            depchar = new DependentCharacteristic();
            do
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC))
                {
                    // Tags and keyword are removed from the whole buffer before it is split into
                    // lines.
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, ref value);
                    string[] splitted = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly two pieces must remain; RemoveEmptyEntries drops only empty strings,
                    // so the IsNullOrWhiteSpace tests catch blank pieces.
                    if (splitted == null || splitted.Length != 2 || string.IsNullOrWhiteSpace(splitted[0]) || string.IsNullOrWhiteSpace(splitted[1])) throw new XCPException("Invalid DEPENDENT_CHARACTERISTIC!", ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, "ParseDependentCharacteristic");
                    // Every quote is removed from the first piece, while the formula keeps its
                    // quotes and is only trimmed.
                    string name = splitted[0].Replace("\"", string.Empty).Trim();
                    string formula = splitted[1].Trim();
                    depchar = new DependentCharacteristic(name, formula);
                    break;
                }
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // End of stream without the closing line fails, and so does a closing line that is the
            // stream's last.
            if (reader.EndOfStream) throw new XCPException("Invalid DEPENDENT_CHARACTERISTIC!", ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, "ParseDependentCharacteristic");
        }

        /// <summary>
        ///  Parse virtual characteristic
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="virtchar">returned virtual characteristic</param>
        /// <param name="worker">background worker</param>
        private static void ParseVirtualCharacteristic(string value, ref StreamReader reader, out VirtualCharacteristic virtchar, ref BackgroundWorker worker)
        {
            // Reads the same two-piece layout as DEPENDENT_CHARACTERISTIC, ending at the closing
            // VIRTUAL_CHARACTERISTIC line.
            ClearComments(ref value);
            StringBuilder sb = new StringBuilder(value);
            virtchar = new VirtualCharacteristic();
            do
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC))
                {
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, ref value);
                    string[] splitted = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Both pieces must be present and non-blank, or the block is rejected.
                    if (splitted == null || splitted.Length != 2 || string.IsNullOrWhiteSpace(splitted[0]) || string.IsNullOrWhiteSpace(splitted[1])) throw new XCPException("Invalid VIRTUAL_CHARACTERISTIC!", ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, "ParseVirtualCharacteristic");
                    string name = splitted[0].Replace("\"", string.Empty).Trim();
                    string formula = splitted[1].Trim();
                    virtchar = new VirtualCharacteristic(name, formula);
                    break;
                }
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // The same end-of-stream rule as DEPENDENT_CHARACTERISTIC applies.
            if (reader.EndOfStream) throw new XCPException("Invalid VIRTUAL_CHARACTERISTIC!", ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, "ParseVirtualCharacteristic");
        }

        /// <summary>
        /// Parse fix axis par list
        /// </summary>
        /// <param name="value">a value to init the parsing</param>
        /// <param name="reader">a StreamReader instance</param>
        /// <param name="faplist">returned fix axis par list</param>
        /// <param name="worker">background worker</param>
        private static void ParseFixAxisParList(string value, ref StreamReader reader, out FixAxisParList faplist, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            // Lines are joined with spaces, so the points may span any number of lines.
            StringBuilder sb = new StringBuilder(value);
            faplist = new FixAxisParList();
            string[] splitted;
            List<float> points = new List<float>();
            do
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST))
                {
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, ref value);
                    // Points are taken from the whole buffer once the closing line is reached,
                    // with tags and keyword removed.
                    splitted = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    float point;
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        // Every token must parse as an invariant-culture float; one bad token
                        // throws, e.g. 0 4 6 8 gives points 0, 4, 6 and 8.
                        if (!float.TryParse(splitted[i].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out point)) throw new XCPException("Invalid axis point value in FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");
                        points.Add(point);
                    }
                    break;
                }
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.Append(" " + value);
            }
            while (!reader.EndOfStream);
            // End of stream before or just after the closing line fails the list.
            if (reader.EndOfStream) throw new XCPException("Invalid FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");
            // An empty list is rejected, so a returned list always holds at least one point.
            if (points.Count <= 0) throw new XCPException("Axis points not found in FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");
            // The placeholder assigned at the start is replaced only on this successful path.
            faplist = new FixAxisParList(points);
        }
        #endregion
    }
}
