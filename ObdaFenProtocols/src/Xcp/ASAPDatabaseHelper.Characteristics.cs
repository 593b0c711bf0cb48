/*
 * Parses the CHARACTERISTIC and AXIS_PTS blocks of an A2L description, read line by line from an
 * A2LStreamReader, into Characteristic and AxisPoints objects, and registers each one on the
 * ASAPDevice. Both methods work in two phases. First they collect the header lines in a
 * StringBuilder until a line either closes the block or starts another keyword, then split that
 * text into a fixed number of positional fields to build the object. Second, they read the
 * optional keyword lines one by one and set properties until the block's own keyword appears
 * again. The line that ended the first phase is carried into the second, cancellation is checked
 * on every line, and any malformed input throws XCPException.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        #region _ Methods _
        /// <summary>
        /// The value argument is the line that opened the block, and the reader is advanced past
        /// the block. On success exactly one Characteristic is added to asapdevice. Multi-line
        /// sub-blocks are handed to other parse helpers together with the same reader.
        /// </summary>
        internal static void ParseCharacteristic(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // A blank opening line means there is nothing to parse; the method returns without
            // reading from the stream or touching the device.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // If the opening line is already an end tag, no block follows it, so nothing is read
            // and nothing is added.
            if (ASAPDatabaseHelper.IsEndTag(ref value))
            {
                return;
            }

            // Init
            Characteristic c = null;

            // Remove multiline comments
            ClearComments(ref value);

            // Header text starts with the opening line itself, so the name and any fields written
            // on that line take part in the split below.
            StringBuilder sb = new StringBuilder(value);
            // Header phase: each pass reads one more line and either ends the header or appends
            // the line to it.
            do
            {
                // Cancellation is checked once per line, so a very long block can still be
                // abandoned between reads.
                CheckCancellation(cancellationToken);

                // The next line is read before any test, so the opening line is never taken as a
                // terminator; the first line tested is the one after it.
                value = reader.ReadLine();
                // Comments are cleared before the keyword tests, so a keyword that appears only
                // inside a comment does not end the header.
                ClearComments(ref value);

                // The header ends at the closing CHARACTERISTIC marker (a block with no optional
                // keywords) or at any other recognised keyword, which starts the optional part. A
                // line whose keyword is CHARACTERISTIC but is not the end marker counts as header
                // text.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.CHARACTERISTIC) || (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) && keyword != ASAP2_KEYWORDS.CHARACTERISTIC))
                {
                    // Don't use String.Split because splitting the string corrupts the record layout

                    // Check if value contains 9 tokens
                    string[] tokens = SplitDelimitersIgnoreBetweenQuotes(RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.CHARACTERISTIC, sb.ToString()), ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // The nine positional fields, in index order, are name, long identifier, type,
                    // address, deposit, max difference, conversion, lower limit and upper limit.
                    // For example, Speed "Vehicle speed" VALUE 0x1000 RL_U16 0 CM_Speed 0 250
                    // gives nine tokens, and the quoted text stays one token because the split
                    // honours quotes.
                    if (tokens == null || tokens.Length != 9)
                    {
                        // A missing or extra field anywhere in the header rejects the whole block,
                        // and the device is left without this characteristic.
                        throw new XCPException("Invalid default characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // Get the name
                    string name = tokens[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace("CHARACTERISTIC", string.Empty).Trim();
                    // A name that is empty once the begin tag and keyword text are stripped cannot
                    // identify the characteristic, so the block is rejected.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid characteristic name!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // Get the long identifier / description
                    string longIdentifier = tokens[1].Trim().Trim('"').Trim();

                    // -----
                    // Type
                    // -----
                    if (!Enum.TryParse<CHARACTERISTIC_TYPE>(tokens[2].Trim(), out CHARACTERISTIC_TYPE characteristicType))
                    {
                        // Enum.TryParse is case-sensitive here, so the type must match a member
                        // name exactly; a purely numeric token is also accepted by Enum.TryParse.
                        throw new XCPException("Invalid characteristic type!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // --------
                    // Address
                    // --------
                    if (!TryParseIntHexDec(tokens[3].Trim(), out int address))
                    {
                        // The address token goes to TryParseIntHexDec, the same helper used later
                        // for BIT_MASK, NUMBER and ECU_ADDRESS_EXTENSION; any token it rejects
                        // stops the parse.
                        throw new XCPException("Invalid characteristic address!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // ---------
                    // Deposit
                    // ---------
                    string deposit = tokens[4].Replace("\"", string.Empty).Trim();
                    // The deposit has every quote character removed, not only the outer ones, so
                    // "RL_U16" is stored as RL_U16; it is kept as a name string, not resolved
                    // here.
                    if (string.IsNullOrWhiteSpace(deposit))
                    {
                        throw new XCPException("Invalid characteristic deposit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // ------------------
                    // Max. Difference
                    // ------------------
                    if (!float.TryParse(tokens[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float maxDifference)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[5].Trim(), out long maxDifferenceLong))
                        {
                            // Both float parsing and the long-to-float widening keep only about 24
                            // bits of precision; for example 16777217 is stored as 16777216.
                            throw new XCPException("Invalid characteristic max difference!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                        }

                        // Convert to float
                        maxDifference = maxDifferenceLong;
                    }

                    // ----------
                    // Conversion
                    // ----------
                    string conversion = tokens[6].Replace("\"", string.Empty).Trim();
                    // The conversion is handled like the deposit: all quotes are stripped and an
                    // empty result is rejected.
                    if (string.IsNullOrWhiteSpace(conversion))
                    {
                        throw new XCPException("Invalid characteristic conversion!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                    }

                    // -----------
                    // Lower Limit
                    // -----------
                    if (!float.TryParse(tokens[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float lowerLimit)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[7].Trim(), out long lowerLimitLong))
                        {
                            // The lower limit uses the same float-then-long fallback as the max
                            // difference.
                            throw new XCPException("Invalid characteristic lower limit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                        }

                        // Convert to float
                        lowerLimit = lowerLimitLong;
                    }

                    // -----------
                    // Upper Limit
                    // -----------
                    if (!float.TryParse(tokens[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float upperLimit)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[8].Trim(), out long upperLimitLong))
                        {
                            // The upper limit is parsed the same way; no check is made here that
                            // it exceeds the lower limit.
                            throw new XCPException("Invalid characteristic upper limit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
                        }

                        // Convert to float
                        upperLimit = upperLimitLong;
                    }

                    // Create new Characteristic
                    c = new Characteristic(name, longIdentifier, characteristicType, address, deposit, maxDifference, conversion, lowerLimit, upperLimit);

                    // Set byte order if available
                    if (asapdevice.ModCommon != null)
                    {
                        // ModCommon is read through .Value, so the device-wide byte order becomes
                        // this characteristic's default. That only works if the device's common
                        // module data was parsed before this block, and a BYTE_ORDER line inside
                        // the block overrides it later.
                        c.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;
                    }

                    // Break the loop and move on to extended characteristic parsing
                    break;
                }
                else
                {
                    // Lines that do not end the header are joined with line breaks, so a header
                    // may spread its fields over several lines.
                    sb.AppendLine(value);
                }
            } while (!reader.EndOfStream);

            // The loop can also stop because the stream ran out. That is true as well when the
            // terminating line was the very last line of the stream, so a block must be followed
            // by at least one more line to be accepted.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid Characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
            }

            // Should NEVER happen
            if (c == null)
            {
                throw new XCPException("Invalid Characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
            }

            // Parse sub characteristics
            do
            {
                // Optional-keyword phase: value still holds the line that ended the header, so
                // that keyword is dispatched first instead of being lost.
                CheckCancellation(cancellationToken);

                // Break if end tag for characteristic is found
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) && keyword == ASAP2_KEYWORDS.CHARACTERISTIC)
                {
                    // Any line whose keyword is CHARACTERISTIC ends the block. The method then
                    // returns without another read, so the closing line is consumed here.
                    break;
                }

                // A keyword that matches no case is passed over and the next line is read. Because
                // each case assigns a property, a keyword that appears twice keeps only its last
                // value.
                switch (keyword)
                {
                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        {
                            // ParseDisplayIdentifier receives only the current line; a false
                            // result rejects the block, naming the characteristic in the message.
                            if (!ParseDisplayIdentifier(value, out string displayIdentifier))
                            {
                                throw new XCPException("Invalid DISPLAY_IDENTIFIER in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseCharacteristic");
                            }

                            c.DisplayIdentifier = displayIdentifier;
                        }
                        break;

                    case ASAP2_KEYWORDS.FORMAT:
                        {
                            // Single-line keywords are split on whitespace without quote handling.
                            // They need exactly the keyword plus one value, so FORMAT "%6.2" is
                            // accepted, while a quoted format containing a space splits into more
                            // tokens and is rejected.
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (tokens == null || tokens.Length != 2)
                            {
                                throw new XCPException("Invalid FORMAT in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.FORMAT, "ParseCharacteristic");
                            }

                            // TrimStart and TrimEnd remove every leading and trailing quote, so
                            // "%6.2" is stored as %6.2.
                            c.Format = tokens[1].TrimStart('"').TrimEnd('"');
                        }
                        break;

                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        {
                            BYTE_ORDER byteOrder = BYTE_ORDER.MSB_LAST;
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The second token must name a BYTE_ORDER member exactly as written,
                            // for example BYTE_ORDER MSB_FIRST. A wrong member name or a missing
                            // value throws.
                            if (tokens == null || tokens.Length != 2 || !Enum.TryParse<BYTE_ORDER>(tokens[1], out byteOrder))
                            {
                                throw new XCPException("Invalid BYTE_ORDER in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseCharacteristic");
                            }

                            // This replaces the default taken from ModCommon when the
                            // characteristic was created.
                            c.ByteOrder = byteOrder;
                        }
                        break;

                    case ASAP2_KEYWORDS.BIT_MASK:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The mask goes through the same integer helper as the address; any
                            // token it rejects, or a missing token, throws.
                            if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1], out int bitMask))
                            {
                                throw new XCPException("Invalid BIT_MASK in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.BIT_MASK, "ParseCharacteristic");
                            }

                            c.BitMask = bitMask;
                        }
                        break;

                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        {
                            // FUNCTION_LIST spans several lines, so the reader is passed by ref.
                            // Lines the helper consumes are not seen again by this loop, which
                            // resumes with the line after them.
                            ParseFunctionList(value, ref reader, out FunctionList functionList, cancellationToken);
                            c.FunctionList = functionList;
                        }
                        break;

                    case ASAP2_KEYWORDS.NUMBER:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // NUMBER takes one integer value through the same helper and the same
                            // two-token check.
                            if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1], out int number))
                            {
                                throw new XCPException("Invalid NUMBER in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.NUMBER, "ParseCharacteristic");
                            }

                            c.Number = number;
                        }
                        break;

                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // EXTENDED_LIMITS needs exactly two invariant-culture floats, for
                            // example EXTENDED_LIMITS -10 300. Unlike the header limits, there is
                            // no fallback to the long parser here.
                            if (tokens == null || tokens.Length != 3 ||
                                !float.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float lowerLimit) || !float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float upperLimit))
                            {
                                throw new XCPException("Invalid EXTENDED_LIMITS in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseCharacteristic");
                            }

                            c.ExtendedLimits = new ExtendedLimits(lowerLimit, upperLimit);
                        }
                        break;

                    case ASAP2_KEYWORDS.READ_ONLY:
                        {
                            // READ_ONLY is a flag: its presence alone sets it, and the rest of the
                            // line is not checked.
                            c.IsReadOnly = true;
                        }
                        break;

                    case ASAP2_KEYWORDS.GUARD_RAILS:
                        {
                            // GUARD_RAILS is also a flag keyword with no argument.
                            c.UsesGuardRails = true;
                        }
                        break;

                    case ASAP2_KEYWORDS.MAP_LIST:
                        {
                            // A MAP_LIST line aborts the whole block. The exception propagates, so
                            // the characteristic built so far is never added to the device.
                            throw new XCPException("MAP_LIST in CHARACTERISTIC is currently not supported!", ASAP2_KEYWORDS.MAP_LIST, "ParseCharacteristic");
                        }

                    case ASAP2_KEYWORDS.MAX_REFRESH:
                        {
                            // MAX_REFRESH is single-line, so only the current line is passed and
                            // the reader is not advanced.
                            ParseMaxRefresh(value, out MaxRefresh maxRefresh);
                            c.MaxRefresh = maxRefresh;
                        }
                        break;

                    case ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC:
                        {
                            // DEPENDENT_CHARACTERISTIC is a multi-line sub-block parsed with the
                            // shared reader, like FUNCTION_LIST.
                            ParseDependentCharacteristic(value, ref reader, out DependentCharacteristic dependentCharacteristic, cancellationToken);
                            c.DependentCharacteristic = dependentCharacteristic;
                        }
                        break;

                    case ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC:
                        {
                            // VIRTUAL_CHARACTERISTIC is parsed the same way, and the reader
                            // resumes after whatever the helper consumed.
                            ParseVirtualCharacteristic(value, ref reader, out VirtualCharacteristic virtualCharacteristic, cancellationToken);
                            c.VirtualCharacteristic = virtualCharacteristic;
                        }
                        break;

                    case ASAP2_KEYWORDS.COMPARISON_QUANTITY:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // COMPARISON_QUANTITY stores a single name, with outer quotes removed
                            // as for FORMAT.
                            if (tokens == null || tokens.Length != 2)
                            {
                                throw new XCPException("Invalid COMPARISON_QUANTITY in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.COMPARISON_QUANTITY, "ParseCharacteristic");
                            }

                            c.ComparisonQuantity = tokens[1].TrimStart('"').TrimEnd('"');
                        }
                        break;

                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // REF_MEMORY_SEGMENT stores the segment name as a string; it is not
                            // checked against any memory segment here.
                            if (tokens == null || tokens.Length != 2)
                            {
                                throw new XCPException("Invalid REF_MEMORY_SEGMENT in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseCharacteristic");
                            }

                            c.ReferenceMemorySegment = tokens[1].TrimStart('"').TrimEnd('"');
                        }
                        break;

                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The address extension is parsed as an integer through the same
                            // helper as the header address.
                            if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1], out int ecuAddressExtension))
                            {
                                throw new XCPException("Invalid ECU_ADDRESS_EXTENSION in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseCharacteristic");
                            }

                            c.ECUAddressExtension = ecuAddressExtension;
                        }
                        break;

                    case ASAP2_KEYWORDS.CALIBRATION_ACCESS:
                        {
                            CALIBRATION_ACCESS calibrationAccess = CALIBRATION_ACCESS.CALIBRATION;
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The token must name a CALIBRATION_ACCESS member exactly; failure
                            // throws with the characteristic name.
                            if (tokens == null || tokens.Length != 2 || !Enum.TryParse<CALIBRATION_ACCESS>(tokens[1], out calibrationAccess))
                            {
                                throw new XCPException("Invalid CALIBRATION_ACCESS in CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.CALIBRATION_ACCESS, "ParseCharacteristic");
                            }

                            c.CalibrationAccess = calibrationAccess;
                        }
                        break;

                    case ASAP2_KEYWORDS.MATRIX_DIM:
                        {
                            // MATRIX_DIM is single-line, so only the current line is handed to
                            // ParseMatrixDim.
                            ParseMatrixDim(value, out MatrixDim matrixDim);
                            c.MatrixDim = matrixDim;
                        }
                        break;

                    case ASAP2_KEYWORDS.AXIS_DESCR:
                        {
                            // AXIS_DESCR is a multi-line sub-block. The order in the file decides
                            // the axis: the first description becomes X and the second becomes Y.
                            // A third finds X already set and overwrites Y.
                            ParseAxisDescription(value, ref reader, out AxisDescription axisDescription, cancellationToken);

                            // Set X Axis first then Y Axis
                            if (c.XAxisDescription == null)
                            {
                                c.XAxisDescription = axisDescription;
                            }
                            else
                            {
                                c.YAxisDescription = axisDescription;
                            }
                        }
                        break;

                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            // ANNOTATION is multi-line; a later ANNOTATION replaces an earlier
                            // one, because only one is stored.
                            ParseAnnotation(value, ref reader, out Annotation annotation, cancellationToken);
                            c.Annotation = annotation;
                        }
                        break;

                    case ASAP2_KEYWORDS.IF_DATA:
                        {
                            // IF_DATA aborts the block in the same way as MAP_LIST, so no
                            // characteristic is added.
                            throw new XCPException("IF_DATA is currently not supported for CHARACTERISTIC: " + c.Name, ASAP2_KEYWORDS.IF_DATA, "ParseCharacteristic");
                        }
                }

                // Read next line
                value = reader.ReadLine();
                // If the stream runs out before any line with the CHARACTERISTIC keyword, the loop
                // ends anyway and the characteristic is still added with what was gathered so far.
                ClearComments(ref value);

            } while (!reader.EndOfStream);

            // The add happens only after both phases have finished, so any exception thrown above
            // leaves the device without this characteristic.
            asapdevice.AddCharacteristic(c);
        }

        /// <summary>
        /// Follows the same two-phase scheme as ParseCharacteristic for AXIS_PTS blocks. It differs
        /// in having ten header fields with no type field, an integer max-axis-points field, a
        /// DEPOSIT keyword, and a smaller set of optional keywords. Keywords handled only for
        /// CHARACTERISTIC, such as BIT_MASK or AXIS_DESCR, fall through the switch here and are
        /// passed over.
        /// </summary>
        internal static void ParseAxisPoints(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            if (ASAPDatabaseHelper.IsEndTag(ref value))
            {
                return;
            }

            // Init
            AxisPoints c = null;

            // Remove multiline comments
            ClearComments(ref value);

            // As for CHARACTERISTIC, the header text starts with the opening line, and later lines
            // are appended below it.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(cancellationToken);

                // The first line tested as a terminator is the one after the opening line.
                value = reader.ReadLine();
                ClearComments(ref value);

                // The header ends at the closing AXIS_PTS marker or at any other recognised
                // keyword. A line with the AXIS_PTS keyword that is not the end marker stays
                // header text.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.AXIS_PTS) || (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) && keyword != ASAP2_KEYWORDS.AXIS_PTS))
                {
                    // Check if value contains 10 tokens
                    string[] tokens = SplitDelimitersIgnoreBetweenQuotes(RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.AXIS_PTS, sb.ToString()), WHITESPACE_AND_NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // The header is split with the same quote-aware whitespace split used for
                    // CHARACTERISTIC, and on line breaks as well, so quoted text stays one token and a
                    // field may stand on its own line. Ten fields are required, in this order:
                    // name, long identifier, address, input quantity, record layout, max
                    // difference, conversion, max axis points, lower limit, upper limit.
                    if (tokens == null || tokens.Length != 10)
                    {
                        // For example, X_Speed "Speed axis" 0x2000 EngSpeed RL_AX 0 CM_Speed 8 0
                        // 6000 yields ten tokens. Nine or eleven tokens reject the block.
                        throw new XCPException("Invalid default axis points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // Get the name
                    string name = tokens[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace("AXIS_PTS", string.Empty).Trim();
                    // An empty name left after stripping the begin tag and keyword text rejects
                    // the block.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new XCPException("Invalid axis points name!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // Get the long identifier / description
                    string longIdentifier = tokens[1].Trim().Trim('"').Trim();

                    // --------
                    // Address
                    // --------
                    if (!TryParseIntHexDec(tokens[2].Trim(), out int address))
                    {
                        // The address uses the same integer helper as the CHARACTERISTIC address.
                        throw new XCPException("Invalid axis points address!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // ---------------------
                    // Input Quantity (ASAP)
                    // ---------------------
                    string inputQuantity = tokens[3].Replace("\"", string.Empty).Trim();

                    // ------------------------------
                    // Record Layout (Deposit / ASAP)
                    // ------------------------------
                    string recordLayout = tokens[4].Replace("\"", string.Empty).Trim();
                    // Only the record layout is required to be non-empty. The input quantity above
                    // has its quotes stripped but is not checked, so a token of "" gives an empty
                    // input quantity that is still accepted.
                    if (string.IsNullOrWhiteSpace(recordLayout))
                    {
                        throw new XCPException("Invalid axis points deposit (record layout reference)!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // ------------------
                    // Max. Difference
                    // ------------------
                    if (!float.TryParse(tokens[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float maxDifference)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[5].Trim(), out long maxDifferenceLong))
                        {
                            // The max difference uses the same float-then-long fallback as in
                            // CHARACTERISTIC, with the same loss of precision for large integers.
                            throw new XCPException("Invalid axis points max difference!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                        }

                        // Convert to float
                        maxDifference = maxDifferenceLong;
                    }

                    // ---------------------
                    // Conversion (ASAP2)
                    // ---------------------
                    string conversion = tokens[6].Replace("\"", string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(conversion))
                    {
                        // The conversion has all quotes stripped, and an empty result is rejected.
                        throw new XCPException("Invalid axis points conversion!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // ----------
                    // Max. Axis Points
                    // ----------
                    if (!TryParseIntHexDec(tokens[7].Trim(), out int maxAxisPoints))
                    {
                        // The maximum number of axis points goes only through the integer helper,
                        // with no float attempt, unlike the numeric fields around it.
                        throw new XCPException("Invalid axis points maximum axis points value!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                    }

                    // -----------
                    // Lower Limit
                    // -----------
                    if (!float.TryParse(tokens[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float lowerLimit)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[8].Trim(), out long lowerLimitLong))
                        {
                            // The lower limit uses the float-then-long fallback.
                            throw new XCPException("Invalid characteristic lower limit!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                        }

                        // Convert to float
                        lowerLimit = lowerLimitLong;
                    }

                    // -----------
                    // Upper Limit
                    // -----------
                    if (!float.TryParse(tokens[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float upperLimit)) // Try parse float
                    {
                        // Try parse long
                        if (!TryParseLongHexDec(tokens[9].Trim(), out long upperLimitLong))
                        {
                            // The upper limit is parsed the same way, with no ordering check
                            // against the lower limit.
                            throw new XCPException("Invalid characteristic upper limit!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                        }

                        // Convert to float
                        upperLimit = upperLimitLong;
                    }

                    // Create new Axis Point
                    c = new AxisPoints(name, longIdentifier, address, inputQuantity, recordLayout, maxDifference, conversion, maxAxisPoints, lowerLimit, upperLimit);

                    // Set byte order if available
                    if (asapdevice.ModCommon != null)
                    {
                        // The device-wide byte order is the default here too, and a BYTE_ORDER
                        // line inside the block can replace it.
                        c.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;
                    }

                    // Break the loop and move on to extended axis points parsing
                    break;
                }
                else
                {
                    // Header lines are joined with line breaks; the ten-field split treats those
                    // breaks as separators.
                    sb.AppendLine(value);
                }
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
            {
                // This also throws when the terminating line was the last line of the stream.
                throw new XCPException("Invalid Axis Points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
            }

            // Should NEVER happen
            if (c == null)
            {
                throw new XCPException("Invalid Axis Points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
            }

            // Parse sub axis points
            do
            {
                // value still holds the line that ended the header, so its keyword is dispatched
                // first.
                CheckCancellation(cancellationToken);

                // Break if end tag for axis points is found
                if (GetASAP2Keyword(ref value, out ASAP2_KEYWORDS keyword) && keyword == ASAP2_KEYWORDS.AXIS_PTS)
                {
                    // Any line carrying the AXIS_PTS keyword ends the block, and that line is
                    // consumed.
                    break;
                }

                // Keywords with no case are passed over, and a repeated keyword keeps only its
                // last value.
                switch (keyword)
                {
                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        {
                            // A false result from ParseDisplayIdentifier rejects the block, naming
                            // the axis in the message.
                            if (!ParseDisplayIdentifier(value, out string displayIdentifier))
                            {
                                throw new XCPException("Invalid DISPLAY_IDENTIFIER in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseAxisPoints");
                            }

                            c.DisplayIdentifier = displayIdentifier;
                        }
                        break;

                    case ASAP2_KEYWORDS.FORMAT:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // FORMAT needs exactly two whitespace-separated tokens, and quotes are
                            // not honoured in this split.
                            if (tokens == null || tokens.Length != 2)
                            {
                                throw new XCPException("Invalid FORMAT in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.FORMAT, "ParseAxisPoints");
                            }

                            c.Format = tokens[1].TrimStart('"').TrimEnd('"');
                        }
                        break;

                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        {
                            BYTE_ORDER byteOrder = BYTE_ORDER.MSB_LAST;
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The byte-order member name must match exactly; a successful parse
                            // replaces the ModCommon default.
                            if (tokens == null || tokens.Length != 2 || !Enum.TryParse<BYTE_ORDER>(tokens[1], out byteOrder))
                            {
                                throw new XCPException("Invalid BYTE_ORDER in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseAxisPoints");
                            }

                            c.ByteOrder = byteOrder;
                        }
                        break;

                    case ASAP2_KEYWORDS.DEPOSIT:
                        {
                            DEPOSIT deposit = DEPOSIT.ABSOLUTE;
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // DEPOSIT is separate from the record-layout string in the header. Its
                            // token must name a DEPOSIT member, for example DEPOSIT ABSOLUTE.
                            if (tokens == null || tokens.Length != 2 || !Enum.TryParse<DEPOSIT>(tokens[1], out deposit))
                            {
                                throw new XCPException("Invalid DEPOSIT in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.DEPOSIT, "ParseAxisPoints");
                            }

                            c.Deposit = deposit;
                        }
                        break;

                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        {
                            // FUNCTION_LIST spans several lines and advances the shared reader;
                            // the loop resumes after the lines it consumed.
                            ParseFunctionList(value, ref reader, out FunctionList functionList, cancellationToken);
                            c.FunctionList = functionList;
                        }
                        break;

                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // EXTENDED_LIMITS takes exactly two invariant-culture floats, with no
                            // fallback to the long parser.
                            if (tokens == null || tokens.Length != 3 ||
                                !float.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float lowerLimit) || !float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float upperLimit))
                            {
                                throw new XCPException("Invalid EXTENDED_LIMITS in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseAxisPoints");
                            }

                            c.ExtendedLimits = new ExtendedLimits(lowerLimit, upperLimit);
                        }
                        break;

                    case ASAP2_KEYWORDS.READ_ONLY:
                        {
                            // READ_ONLY is a flag set by its presence alone.
                            c.IsReadOnly = true;
                        }
                        break;

                    case ASAP2_KEYWORDS.GUARD_RAILS:
                        {
                            // GUARD_RAILS is a flag with no argument.
                            c.UseGuardRails = true;
                        }
                        break;

                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // REF_MEMORY_SEGMENT stores the segment name with its outer quotes
                            // trimmed.
                            if (tokens == null || tokens.Length != 2)
                            {
                                throw new XCPException("Invalid REF_MEMORY_SEGMENT in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseAxisPoints");
                            }

                            c.ReferenceMemorySegment = tokens[1].TrimStart('"').TrimEnd('"');
                        }
                        break;

                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        {
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The value is parsed as an integer and stored in AddressExtension.
                            if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1], out int ecuAddressExtension))
                            {
                                throw new XCPException("Invalid ECU_ADDRESS_EXTENSION in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseAxisPoints");
                            }

                            c.AddressExtension = ecuAddressExtension;
                        }
                        break;

                    case ASAP2_KEYWORDS.CALIBRATION_ACCESS:
                        {
                            CALIBRATION_ACCESS calibrationAccess = CALIBRATION_ACCESS.CALIBRATION;
                            string[] tokens = value.Split(ASAPDatabaseHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The token must name a CALIBRATION_ACCESS member exactly, or the
                            // block is rejected.
                            if (tokens == null || tokens.Length != 2 || !Enum.TryParse<CALIBRATION_ACCESS>(tokens[1], out calibrationAccess))
                            {
                                throw new XCPException("Invalid CALIBRATION_ACCESS in AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.CALIBRATION_ACCESS, "ParseAxisPoints");
                            }

                            c.CalibrationAccess = calibrationAccess;
                        }
                        break;

                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            // ANNOTATION is multi-line; a later one replaces an earlier one.
                            ParseAnnotation(value, ref reader, out Annotation annotation, cancellationToken);
                            c.Annotation = annotation;
                        }
                        break;

                    case ASAP2_KEYWORDS.IF_DATA:
                        {
                            // IF_DATA aborts the block, so the axis points are never added to the
                            // device.
                            throw new XCPException("IF_DATA is currently not supported for AXIS_PTS: " + c.Name, ASAP2_KEYWORDS.IF_DATA, "ParseAxisPoints");
                        }
                }


                // Read next line
                value = reader.ReadLine();
                // If the stream ends before a line with the AXIS_PTS keyword, the loop stops and
                // the axis points are still added with what was gathered.
                ClearComments(ref value);

            } while (!reader.EndOfStream);

            // Add the axis point to the database
            asapdevice.AddAxisPoint(c);
        }
        #endregion
    }
}
