/*
 * Parses the optional sub-blocks of an ASAM ASAP2 (A2L) description, reading line by line from a
 * shared A2LStreamReader and throwing XCPException with the offending keyword when input is
 * malformed. Most multi-line blocks follow one pattern: starting from the line the caller passes
 * in, lines are cleared of comments and buffered until IsEndASAP2Keyword sees the matching block
 * end. The buffer then has its begin/end tags and keyword removed and is split into positional
 * fields or tokens. ParseAxisDescription hands the reader to ParseAnnotation and
 * ParseFixAxisParList, which consume lines through their own closing line, so the caller's next
 * ReadLine continues after that block. Single-line helpers such as ParseMaxRefresh, ParseMatrixDim
 * and the annotation label/origin parsers take only the line and never touch the reader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Globalization;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Utility class to deal with ASAM ASAP2 database connectivity
    /// </summary>
    internal abstract partial class ASAPDatabaseHelper
    {
        #region - public methods -

        /// <summary>
        /// Parses the contents of a A2L AXIS_DESCRIPTION
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="axisdesc">AXIS_DESCRIPTION output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        internal static void ParseAxisDescription(string value, ref A2LStreamReader reader, out AxisDescription axisdesc, CancellationToken cancellationToken)
        {
            // The caller passes the line that opens the block; an empty line, or one that IsEndTag
            // accepts as an end tag, cannot open an AXIS_DESCRIPTION.
            if (string.IsNullOrWhiteSpace(value) || ASAPDatabaseHelper.IsEndTag(ref value))
                throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

            // Gives the out parameter a value on every path the compiler can see; the real
            // instance replaces it once the six positional fields parse.
            axisdesc = new AxisDescription();

            ASAPDatabaseHelper.ClearComments(ref value);

            // The buffer starts with the opening line. Each line read afterwards is added with
            // AppendLine, so the positional fields land on separate buffered lines. The opening
            // line and the first line read share one buffered line, because the break comes only
            // after each appended line.
            StringBuilder sbtemp = new StringBuilder(value);

            AXIS_ATTRIBUTE attribute;
            string inputqty, conversion;
            int axispoints;
            float llimit, ulimit;
            string[] args;
            ASAP2_KEYWORDS keyword;

            // First phase, gathering the positional lines. The loop reads before it tests, so the
            // opening line itself is never tested as the block end.
            do
            {
                CheckCancellation(cancellationToken);

                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);

                // The positional part ends either at the block's closing line or at the first line
                // that GetASAP2Keyword maps to some other keyword, that is, the first optional
                // entry. In the second case that line stays in value, so the second phase handles
                // it before reading anything new.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.AXIS_DESCR) || (ASAPDatabaseHelper.GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.AXIS_DESCR))
                {
                    string axisdesc_string = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();

                    ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.AXIS_DESCR, ref axisdesc_string);

                    // Exactly six non-empty lines must remain, in this order: attribute, input
                    // quantity, conversion, maximum axis points, lower limit and upper limit.
                    // Example: after the attribute line, the lines "N", "CONV_RPM", 8, 0.5 and
                    // 6000 give input quantity N, conversion CONV_RPM, 8 points and limits 0.5 to
                    // 6000.
                    args = axisdesc_string.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (args == null || args.Length != 6)
                        throw new XCPException("Invalid axis description!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // Enum.TryParse is case-sensitive here. It also accepts a numeric string, even
                    // one that matches no defined AXIS_ATTRIBUTE member.
                    if (!Enum.TryParse<AXIS_ATTRIBUTE>(args[0].Trim(), out attribute))
                        throw new XCPException("Invalid axis description attribute!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // Only the quotes at the two ends of the input quantity are stripped, whereas
                    // the conversion below has every quote removed.
                    inputqty = args[1].Trim().Trim(new char[] { '"' }).Trim();
                    if (string.IsNullOrWhiteSpace(inputqty))
                        throw new XCPException("Invalid axis description input quantity!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    conversion = args[2].Replace("\"", string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(conversion))
                        throw new XCPException("Invalid axis description conversion!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    if (!ASAPDatabaseHelper.TryParseIntHexDec(args[3].Trim(), out axispoints))
                        throw new XCPException("Invalid axis description max axis points!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    // The limits parse with the invariant culture, so a decimal point is needed
                    // whatever the thread's culture is: 0.5 parses, while 0,5 fails because
                    // NumberStyles.Float does not allow thousands separators.
                    if (!float.TryParse(args[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out llimit))
                        throw new XCPException("Invalid axis description lower limit!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    if (!float.TryParse(args[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ulimit))
                        throw new XCPException("Invalid axis description upper limit!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

                    axisdesc = new AxisDescription(attribute, inputqty, conversion, axispoints, llimit, ulimit);

                    break;
                }

                // A line that is neither the closing line nor another keyword is a positional
                // field, so it goes into the buffer.
                sbtemp.AppendLine(value);
            }
            while (!reader.EndOfStream);

            // Reaching the end of the stream here rejects the block. This happens whether the loop
            // ran out of lines or the line just read was the last one.
            if (reader.EndOfStream)
                throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");

            // Second phase, optional keywords, one per line. It begins with the line that ended
            // the first phase, which is carried over in value.
            do
            {
                CheckCancellation(cancellationToken);

                // The loop stops when GetASAP2Keyword reports AXIS_DESCR for the current line,
                // which is how the block's closing line ends it. Keywords that the switch does not
                // list are passed over.
                if (ASAPDatabaseHelper.GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.AXIS_DESCR)
                    break;

                switch (keyword)
                {
                    case ASAP2_KEYWORDS.READ_ONLY:
                        // READ_ONLY takes no argument; the keyword being present is enough to set
                        // the flag.
                        axisdesc.IsReadOnly = true;
                        break;
                    case ASAP2_KEYWORDS.FORMAT:
                        // A single-argument entry must split into exactly two whitespace-separated
                        // tokens, the keyword and its value. A quoted value that contains spaces
                        // therefore fails this count.
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (args == null || args.Length != 2)
                            throw new XCPException("Invalid FORMAT in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FORMAT, "ParseAxisDescription");

                        // Only the quotes at the two ends are removed: "%6.2" becomes %6.2.
                        axisdesc.Format = args[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;
                    case ASAP2_KEYWORDS.ANNOTATION:
                        Annotation ann;
                        // ParseAnnotation reads ahead through the annotation's own closing line.
                        // The ReadLine at the bottom of this loop therefore resumes after the
                        // annotation block.
                        ASAPDatabaseHelper.ParseAnnotation(value, ref reader, out ann, cancellationToken);
                        axisdesc.Annotation = ann;
                        break;
                    case ASAP2_KEYWORDS.AXIS_PTS_REF:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (args == null || args.Length != 2)
                            throw new XCPException("Invalid AXIS_PTS_REF in AXIS_DESCRIPTION", ASAP2_KEYWORDS.AXIS_PTS_REF, "ParseAxisDescription");

                        axisdesc.AxisPointsReference = args[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;
                    case ASAP2_KEYWORDS.MAX_GRAD:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        float max_grad;
                        // MAX_GRAD needs exactly one invariant-culture float: MAX_GRAD 0.25 stores
                        // 0.25.
                        if (args == null || args.Length != 2 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max_grad))
                            throw new XCPException("Invalid MAX_GRAD in AXIS_DESCRIPTION", ASAP2_KEYWORDS.MAX_GRAD, "ParseAxisDescription");

                        axisdesc.MaxGradient = max_grad;
                        break;
                    case ASAP2_KEYWORDS.MONOTONY:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        MOTOTONY monotony;
                        // As with the attribute, the MONOTONY token is matched case-sensitively by
                        // Enum.TryParse, and numeric strings are accepted as well.
                        if (args == null || args.Length != 2 || !Enum.TryParse<MOTOTONY>(args[1].Trim(), out monotony))
                            throw new XCPException("Invalid MONOTONY in AXIS_DESCRIPTION", ASAP2_KEYWORDS.MONOTONY, "ParseAxisDescription");

                        axisdesc.Monotony = monotony;
                        break;
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        BYTE_ORDER order;
                        if (args == null || args.Length != 2 || !Enum.TryParse<BYTE_ORDER>(args[1], out order))
                            throw new XCPException("Invalid BYTE_ORDER in AXIS_DESCRIPTION", ASAP2_KEYWORDS.BYTE_ORDER, "ParseAxisDescription");

                        axisdesc.ByteOrder = order;
                        break;
                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        float ll, ul;
                        // EXTENDED_LIMITS needs exactly two floats after the keyword:
                        // EXTENDED_LIMITS -100 7000 gives a lower limit of -100 and an upper limit
                        // of 7000.
                        if (args == null || args.Length != 3 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ll) || !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out ul))
                            throw new XCPException("Invalid EXTENDED_LIMITS in AXIS_DESCRIPTION", ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseAxisDescription");

                        axisdesc.ExtendedLimits = new ExtendedLimits(ll, ul);
                        break;
                    case ASAP2_KEYWORDS.FIX_AXIS_PAR:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        int offset, shift, apoints;
                        // FIX_AXIS_PAR carries offset, shift and point count, in that order, and
                        // all three go through TryParseIntHexDec. Example: FIX_AXIS_PAR 0 4 6
                        // gives offset 0, shift 4 and 6 points.
                        if (args == null || args.Length != 4 || !ASAPDatabaseHelper.TryParseIntHexDec(args[1].Trim(), out offset) || !ASAPDatabaseHelper.TryParseIntHexDec(args[2].Trim(), out shift) || !ASAPDatabaseHelper.TryParseIntHexDec(args[3].Trim(), out apoints))
                            throw new XCPException("Invalid FIX_AXIS_PAR in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FIX_AXIS_PAR, "ParseAxisDescription");

                        axisdesc.FixAxisPar = new FixAxisPar(offset, shift, apoints);
                        break;
                    case ASAP2_KEYWORDS.FIX_AXIS_PAR_DIST:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        int distance;
                        // Reuses the offset and apoints locals declared for FIX_AXIS_PAR; here the
                        // middle value is the distance. Example: FIX_AXIS_PAR_DIST 0 100 8 gives
                        // offset 0, distance 100 and 8 points.
                        if (args == null || args.Length != 4 || !ASAPDatabaseHelper.TryParseIntHexDec(args[1].Trim(), out offset) || !ASAPDatabaseHelper.TryParseIntHexDec(args[2].Trim(), out distance) || !ASAPDatabaseHelper.TryParseIntHexDec(args[3].Trim(), out apoints))
                            throw new XCPException("Invalid FIX_AXIS_PAR_DIST in AXIS_DESCRIPTION", ASAP2_KEYWORDS.FIX_AXIS_PAR, "ParseAxisDescription");

                        axisdesc.FixAxisParDist = new FixAxisParDist(offset, distance, apoints);
                        break;
                    case ASAP2_KEYWORDS.DEPOSIT:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                        DEPOSIT deposit;
                        if (args == null || args.Length != 2 || !Enum.TryParse<DEPOSIT>(args[1].Trim(), out deposit))
                            throw new XCPException("Invalid DEPOSIT in AXIS_DESCRIPTION", ASAP2_KEYWORDS.DEPOSIT, "ParseAxisDescription");

                        axisdesc.Deposit = deposit;
                        break;
                    case ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST:
                        FixAxisParList faplist;
                        // Like ParseAnnotation, this call consumes the reader through the list's
                        // closing line before control returns here.
                        ParseFixAxisParList(value, ref reader, out faplist, cancellationToken);
                        axisdesc.FixAxisParList = faplist;
                        break;
                    case ASAP2_KEYWORDS.CURVE_AXIS_REF:
                        args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (args == null || args.Length != 2)
                            throw new XCPException("Invalid CURVE_AXIS_REF in AXIS_DESCRIPTION", ASAP2_KEYWORDS.CURVE_AXIS_REF, "ParseAxisDescription");

                        axisdesc.CurveAxisReference = args[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                        break;
                }

                // The next line is fetched at the bottom of the loop, so the first pass works on
                // the line left over from the first phase.
                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);
            }
            while (!reader.EndOfStream);

            // The same end-of-stream rule as in the first phase applies: the block has to be
            // closed while input still remains.
            if (reader.EndOfStream)
                throw new XCPException("Invalid AXIS_DESCRIPTION!", ASAP2_KEYWORDS.AXIS_DESCR, "ParseAxisDescription");
        }

        /// <summary>
        /// Parses the contents of a A2L BIT_OPERATION
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="bitoperation">BIT_OPERATION output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseBitOperation(string value, ref A2LStreamReader reader, out BitOperation bitoperation, CancellationToken cancellationToken)
        {
            // Starts empty; the shift and sign-extend properties are set only as their keywords
            // are found.
            bitoperation = new BitOperation();

            ASAPDatabaseHelper.ClearComments(ref value);

            StringBuilder sbtemp = new StringBuilder(value);

            do
            {
                CheckCancellation(cancellationToken);

                // The end test runs before each read, so a block that opens and closes on the same
                // line is handled without reading further.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.BIT_OPERATION))
                    break;

                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);

                // Every buffered line ends with a newline, so the later split gives one entry per
                // source line.
                sbtemp.AppendLine(value);
            }
            while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");

            value = sbtemp.ToString();
            RemoveKeyword(ASAP2_KEYWORDS.BIT_OPERATION, ref value);

            string[] args;
            ASAP2_KEYWORDS keyword;
            // The entries are matched by keyword, so their order inside the block does not matter,
            // and lines carrying other keywords or none are skipped. Example: LEFT_SHIFT 4
            // followed by SIGN_EXTEND gives LeftShift 4 and SignExtend true.
            args = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (args == null || args.Length == 0)
                throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");

            for (int i = 0; i < args.Length; i++)
            {
                value = args[i];
                if (ASAPDatabaseHelper.GetASAP2Keyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        case ASAP2_KEYWORDS.LEFT_SHIFT:
                            // The keyword is removed first, so only the shift count is left for
                            // TryParseIntHexDec.
                            ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.LEFT_SHIFT, ref value);
                            int ls;
                            if (!ASAPDatabaseHelper.TryParseIntHexDec(value.Trim(), out ls))
                                throw new XCPException("Invalid LEFT_SHIFT in BIT_OPERATION", ASAP2_KEYWORDS.LEFT_SHIFT, "ParseBitOperation");

                            bitoperation.LeftShift = ls;
                            break;
                        case ASAP2_KEYWORDS.RIGHT_SHIFT:
                            ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.RIGHT_SHIFT, ref value);
                            int rs;
                            if (!ASAPDatabaseHelper.TryParseIntHexDec(value.Trim(), out rs))
                                throw new XCPException("Invalid RIGHT_SHIFT in BIT_OPERATION", ASAP2_KEYWORDS.RIGHT_SHIFT, "ParseBitOperation");

                            bitoperation.RightShift = rs;
                            break;
                        case ASAP2_KEYWORDS.SIGN_EXTEND:
                            bitoperation.SignExtend = true;
                            break;
                    }
                }
            }

            // A block that leaves HasProperties false, meaning none of the recognised entries set
            // anything, is rejected.
            if (!bitoperation.HasProperties)
                throw new XCPException("Invalid BIT_OPERATION", ASAP2_KEYWORDS.BIT_OPERATION, "ParseBitOperation");
        }

        /// <summary>
        /// Parses the contents of a A2L MAX_REFRESH
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="maxrefresh">MAX_REFRESH output structure</param>
        private static void ParseMaxRefresh(string value, out MaxRefresh maxrefresh)
        {
            ClearComments(ref value);

            short unit;
            int rate;

            // Two tokens mean the caller has already stripped the keyword; three mean the first
            // token is the keyword and is skipped. Example: MAX_REFRESH 3 100 and 3 100 both give
            // scaling unit 3 and rate 100.
            string[] args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (args == null || args.Length < 2 || args.Length > 3)
                throw new XCPException("Invalid MAX_REFRESH", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");

            if (args.Length == 2)
            {
                // short.TryParse and int.TryParse use the current culture and integer style, so
                // only whole numbers pass. The unit must also fit a short, from -32768 to 32767.
                if (!short.TryParse(args[0], out unit))
                    throw new XCPException("Invalid MAX_REFRESH scaling unit", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");

                if (!int.TryParse(args[1], out rate))
                    throw new XCPException("Invalid MAX_REFRESH rate", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
            }
            else
            {
                if (!short.TryParse(args[1], out unit))
                    throw new XCPException("Invalid MAX_REFRESH scaling unit", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");

                if (!int.TryParse(args[2], out rate))
                    throw new XCPException("Invalid MAX_REFRESH rate", ASAP2_KEYWORDS.MAX_REFRESH, "ParseMaxRefresh");
            }

            maxrefresh = new MaxRefresh(unit, rate);
        }

        /// <summary>
        /// Parses the contents of a A2L VIRTUAL
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="virt">VIRTUAL output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseVirtual(string value, ref A2LStreamReader reader, out Virtual virt, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            // Unlike the newline-separated blocks, lines here are joined with single spaces, so
            // the list of links can span any number of lines.
            StringBuilder sbtemp = new StringBuilder(value);
            do
            {
                CheckCancellation(cancellationToken);

                // The end is tested before each read, so a VIRTUAL block written on one line needs
                // no further input.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.VIRTUAL))
                    break;

                value = reader.ReadLine();
                ClearComments(ref value);

                sbtemp.Append(" " + value);
            }
            while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid VIRTUAL", ASAP2_KEYWORDS.VIRTUAL, "ParseVirtual");

            // Once the tags and the VIRTUAL keyword are removed, each remaining
            // whitespace-separated token is added to Links in source order.
            value = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty);

            RemoveKeyword(ASAP2_KEYWORDS.VIRTUAL, ref value);

            string[] args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // At least one token has to remain after the tags and keyword are removed.
            if (args == null || args.Length == 0)
                throw new XCPException("Invalid VIRTUAL", ASAP2_KEYWORDS.VIRTUAL, "ParseVirtual");

            virt = new Virtual();
            foreach (string link in args)
            {
                virt.Links.Add(link.Trim());
            }
        }

        /// <summary>
        /// Parses the contents of a A2L FUNCTION_LIST
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="flist">FUNCTION_LIST output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseFunctionList(string value, ref A2LStreamReader reader, out FunctionList flist, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            // Same space-joined gathering as ParseVirtual, stopping at the FUNCTION_LIST block
            // end.
            StringBuilder sbtemp = new StringBuilder(value);
            do
            {
                CheckCancellation(cancellationToken);

                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FUNCTION_LIST))
                    break;

                value = reader.ReadLine();
                ClearComments(ref value);

                sbtemp.Append(" " + value);
            }
            while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid FUNCTION_LIST", ASAP2_KEYWORDS.FUNCTION_LIST, "ParseFunctionList");

            // Each token left after tag and keyword removal becomes one entry of Links, in source
            // order; quotes are not stripped from the tokens.
            value = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty);

            RemoveKeyword(ASAP2_KEYWORDS.FUNCTION_LIST, ref value);

            string[] args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            // An empty list is rejected.
            if (args == null || args.Length == 0)
                throw new XCPException("Invalid FUNCTION_LIST", ASAP2_KEYWORDS.FUNCTION_LIST, "ParseFunctionList");

            flist = new FunctionList();
            foreach (string link in args)
            {
                flist.Links.Add(link.Trim());
            }
        }

        /// <summary>
        /// Parses the contents of a A2L MATRIX_DIM
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="matdim">MATRIX_DIM output structure</param>
        private static void ParseMatrixDim(string value, out MatrixDim matdim)
        {
            ClearComments(ref value);

            int x, y, z;

            // Three tokens are x, y and z; four mean the first token is the keyword and is
            // skipped. Example: MATRIX_DIM 2 4 1 gives x 2, y 4 and z 1.
            string[] args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
            if (args == null || args.Length < 3 || args.Length > 4)
                throw new XCPException("Invalid MATRIX_DIM", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");

            // Each dimension goes through int.TryParse with the current culture, so only whole
            // numbers within the range of an int are accepted.
            if (args.Length == 3)
            {
                if (!int.TryParse(args[0], out x))
                    throw new XCPException("Invalid MATRIX_DIM X unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");

                if (!int.TryParse(args[1], out y))
                    throw new XCPException("Invalid MATRIX_DIM Y unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");

                if (!int.TryParse(args[2], out z))
                    throw new XCPException("Invalid MATRIX_DIM Z unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
            }
            else
            {
                if (!int.TryParse(args[1], out x))
                    throw new XCPException("Invalid MATRIX_DIM X unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");

                if (!int.TryParse(args[2], out y))
                    throw new XCPException("Invalid MATRIX_DIM Y unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");

                if (!int.TryParse(args[3], out z))
                    throw new XCPException("Invalid MATRIX_DIM Z unit", ASAP2_KEYWORDS.MATRIX_DIM, "ParseMatrixDim");
            }

            matdim = new MatrixDim(x, y, z);
        }

        /// <summary>
        /// Parses display identifier contents
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="identifier">DISPLAY_IDENTIFIER</param>
        private static bool ParseDisplayIdentifier(string value, out string identifier)
        {
            ClearComments(ref value);

            // String.TrimStart with an empty character array trims leading white space, so
            // indented lines still match the keyword.
            value = value.TrimStart(new char[] { });

            string keyword = "DISPLAY_IDENTIFIER";
            if (value.StartsWith(keyword))
            {
                // Every quote is turned into a space before trimming: DISPLAY_IDENTIFIER
                // "ENG_SPEED" yields ENG_SPEED.
                identifier = value.Substring(keyword.Length, value.Length - keyword.Length).Replace('"', ' ').Trim();
                return true;
            }

            // On no match, the line comes back cleared of comments and left-trimmed, together with
            // false.
            identifier = value;
            return false;
        }

        /// <summary>
        /// Parses annotation label contents
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="label">ANNOTATION_LABEL</param>
        private static bool ParseAnnotationLabel(string value, out string label)
        {
            ClearComments(ref value);

            value = value.TrimStart(new char[] { });

            string keyword = "ANNOTATION_LABEL";
            if (value.StartsWith(keyword))
            {
                // Same extraction as the display identifier: ANNOTATION_LABEL "Note" yields Note.
                // ParseAnnotation throws when this method returns false.
                label = value.Substring(keyword.Length, value.Length - keyword.Length).Replace('"', ' ').Trim();
                return true;
            }

            label = value;
            return false;
        }

        /// <summary>
        /// Parses annotation origin contents
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="origin">ANNOTATION_ORIGIN</param>
        private static bool ParseAnnotationOrigin(string value, out string origin)
        {
            ClearComments(ref value);

            value = value.TrimStart(new char[] { });

            string keyword = "ANNOTATION_ORIGIN";
            if (value.StartsWith(keyword))
            {
                // ANNOTATION_ORIGIN "Calibration" yields Calibration. A false result makes
                // ParseAnnotation throw.
                origin = value.Substring(keyword.Length, value.Length - keyword.Length).Replace('"', ' ').Trim();
                return true;
            }

            origin = value;
            return false;
        }

        /// <summary>
        /// Parses the contents of a A2L ANNOTATION
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="annotation">ANNOTATION output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseAnnotation(string value, ref A2LStreamReader reader, out Annotation annotation, CancellationToken cancellationToken)
        {
            ClearComments(ref value);
            // Each part stays null unless its keyword appears, so an annotation can carry any
            // subset of label, origin and text.
            string text = null, origin = null, label = null;

            do
            {
                CheckCancellation(cancellationToken);

                // The end test runs before any read, so the caller's opening line is examined too.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.ANNOTATION))
                    break;

                ASAP2_KEYWORDS keyword;
                if (ASAPDatabaseHelper.GetASAP2Keyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        case ASAP2_KEYWORDS.ANNOTATION_LABEL:
                            if (!ASAPDatabaseHelper.ParseAnnotationLabel(value, out label))
                                throw new XCPException("Invalid ANNOTATION_LABEL", ASAP2_KEYWORDS.ANNOTATION_LABEL, "ParseAnnotation");
                            break;
                        case ASAP2_KEYWORDS.ANNOTATION_ORIGIN:
                            if (!ASAPDatabaseHelper.ParseAnnotationOrigin(value, out origin))
                                throw new XCPException("Invalid ANNOTATION_ORIGIN", ASAP2_KEYWORDS.ANNOTATION_ORIGIN, "ParseAnnotation");
                            break;
                        case ASAP2_KEYWORDS.ANNOTATION_TEXT:
                            // Text is reset for each ANNOTATION_TEXT entry. Lines read inside it
                            // are neither cleared of comments nor checked for cancellation, and
                            // they are joined with no separator until the ANNOTATION_TEXT closing
                            // line.
                            text = string.Empty;

                            do
                            {
                                // Each text line is taken as read, so a quoted line such as "Limit
                                // value" keeps its quotes until the trim below.
                                value = reader.ReadLine();

                                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.ANNOTATION_TEXT))
                                    break;

                                text += value;
                            } while (!reader.EndOfStream);

                            // remove quotes from the text input
                            text = text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' }).Trim();

                            break;
                    }
                }

                // Unlike the other block loops, this one raises no end-of-stream error, so a
                // missing closing line yields whatever parts were found.
                value = reader.ReadLine();
            } while (!reader.EndOfStream);

            // The result is built only after the loop, so Label, Origin and Text hold the last
            // occurrence of their keywords.
            annotation = new Annotation();
            annotation.Label = label;
            annotation.Origin = origin;
            annotation.Text = text;
        }

        /// <summary>
        /// Parses the contents of a A2L DEPENDENT_CHARACTERISTIC
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="depchar">DEPENDENT_CHARACTERISTIC output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseDependentCharacteristic(string value, ref A2LStreamReader reader, out DependentCharacteristic depchar, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            // Lines are buffered with AppendLine, so the block's two fields must sit on separate
            // lines.
            StringBuilder sbtemp = new StringBuilder(value);

            depchar = new DependentCharacteristic();

            do
            {
                CheckCancellation(cancellationToken);

                // The end is tested before each read; when the closing line is reached, it is
                // already in the buffer.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC))
                {
                    value = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();

                    ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, ref value);

                    // After the tags and keyword are removed, exactly two non-empty lines must
                    // remain. Example: "ENG_SPEED" on one line and X1*2 on the next give ident
                    // ENG_SPEED and formula X1*2.
                    string[] args = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (args == null || args.Length != 2 || string.IsNullOrWhiteSpace(args[0]) || string.IsNullOrWhiteSpace(args[1]))
                        throw new XCPException("Invalid DEPENDENT_CHARACTERISTIC!", ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, "ParseDependentCharacteristic");

                    // Every quote is removed from the first line, while the second line is only
                    // trimmed.
                    string ident = args[0].Replace("\"", string.Empty).Trim();
                    string formula = args[1].Trim();

                    depchar = new DependentCharacteristic(ident, formula);

                    break;
                }

                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);

                sbtemp.AppendLine(value);
            }
            while (!reader.EndOfStream);

            // Reaching the end of the stream rejects the block, whether no closing line was found
            // or the closing line was the last one read.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DEPENDENT_CHARACTERISTIC!", ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC, "ParseDependentCharacteristic");
        }

        /// <summary>
        /// Parses the contents of a A2L VIRTUAL_CHARACTERISTIC
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="virtchar">VIRTUAL_CHARACTERISTIC output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseVirtualCharacteristic(string value, ref A2LStreamReader reader, out VirtualCharacteristic virtchar, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            StringBuilder sbtemp = new StringBuilder(value);

            // Mirrors ParseDependentCharacteristic, but stops at the VIRTUAL_CHARACTERISTIC block
            // end.
            virtchar = new VirtualCharacteristic();

            do
            {
                CheckCancellation(cancellationToken);

                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC))
                {
                    value = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();

                    ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, ref value);

                    // Exactly two non-empty lines must remain: the first has its quotes removed
                    // and becomes the identifier, the second is trimmed and becomes the formula.
                    string[] args = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (args == null || args.Length != 2 || string.IsNullOrWhiteSpace(args[0]) || string.IsNullOrWhiteSpace(args[1]))
                        throw new XCPException("Invalid VIRTUAL_CHARACTERISTIC!", ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, "ParseVirtualCharacteristic");

                    string ident = args[0].Replace("\"", string.Empty).Trim();
                    string formula = args[1].Trim();

                    virtchar = new VirtualCharacteristic(ident, formula);

                    break;
                }

                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);

                sbtemp.AppendLine(value);
            }
            while (!reader.EndOfStream);

            // The same end-of-stream rejection as the dependent form applies.
            if (reader.EndOfStream)
                throw new XCPException("Invalid VIRTUAL_CHARACTERISTIC!", ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC, "ParseVirtualCharacteristic");
        }

        /// <summary>
        /// Parses the contents of a A2L FIX_AXIS_PAR_LIST
        /// </summary>
        /// <param name="value">Current input line to parse</param>
        /// <param name="reader">A2L stream reader</param>
        /// <param name="faplist">FIX_AXIS_PAR_LIST output structure</param>
        /// <param name="cancellationToken">Cancellation token</param>
        private static void ParseFixAxisParList(string value, ref A2LStreamReader reader, out FixAxisParList faplist, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            // Lines are joined with spaces, so the axis points can be spread over several lines.
            StringBuilder sbtemp = new StringBuilder(value);

            faplist = new FixAxisParList();

            string[] args;

            // The points are collected first and passed to the constructor only after every token
            // has parsed.
            List<float> pts = new List<float>();

            do
            {
                CheckCancellation(cancellationToken);

                // The end is tested before each read, so a list that opens and closes on one line
                // is parsed at once.
                if (ASAPDatabaseHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST))
                {
                    value = sbtemp.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();

                    ASAPDatabaseHelper.RemoveKeyword(ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, ref value);

                    // Every token left after tag and keyword removal must parse as an
                    // invariant-culture float. Example: a body of 0 10 20.5 gives points 0, 10 and
                    // 20.5.
                    args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    float pt;
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (!float.TryParse(args[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out pt))
                            throw new XCPException("Invalid axis point value in FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");

                        pts.Add(pt);
                    }

                    break;
                }

                value = reader.ReadLine();
                ASAPDatabaseHelper.ClearComments(ref value);

                sbtemp.Append(" " + value);
            }
            while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");

            // A list that parses but holds no points is rejected separately from the end-of-stream
            // case.
            if (pts.Count == 0)
                throw new XCPException("Axis points not found in FIX_AXIS_PAR_LIST", ASAP2_KEYWORDS.FIX_AXIS_PAR_LIST, "ParseFixAxisParList");

            faplist = new FixAxisParList(pts);
        }
        #endregion
    }
}
