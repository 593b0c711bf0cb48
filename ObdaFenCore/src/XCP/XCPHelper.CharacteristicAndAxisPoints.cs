/*
 * Turns A2L CHARACTERISTIC and AXIS_PTS blocks, read line by line from a shared StreamReader, into
 * Characteristic and AxisPoints objects and registers them on the ASAPDevice. Each parser makes
 * two passes over the same reader. The first pass collects header lines in a buffer until a line
 * ends the block or starts another keyword, then splits the buffer into a fixed number of
 * positional fields and builds the object. The line that stopped the first pass is not read again;
 * the second pass starts on it and handles optional keywords until a line resolves to the block's
 * own keyword or the stream ends. Nested blocks go to sub-parsers that share the reader, the
 * worker is checked for cancellation on every pass, and any invalid input throws XCPException
 * before anything is added to the device.
 */
using ObdaFen.Common;
using ObdaFen.Core.XCP.Protocols;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Helper class for XCP related tasks, e.g. generate master device, read/write data, read default page
    /// </summary>
    public abstract partial class XCPHelper
    {
        /// <summary>
        /// Parses a CHARACTERISTIC in A2L file
        /// </summary>
        /// <param name="value">Current line in A2L file</param>
        /// <param name="reader">Text(A2L) file reader</param>
        /// <param name="asapdevice">A2L master device</param>
        /// <param name="worker">Calibration background worker</param>
        public static void ParseCharacteristic(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            // A blank line or an end tag means there is no block to start, so the method returns
            // at once without reading from the reader or changing the device.
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            // Stays null until the header tokens have been parsed; the checks after the first loop
            // depend on that.
            Characteristic parameter = null;

            // Remove comments, e.g. /begin CHARACTERISTIC Struktur "Oelstand von unten gemessen" VALUE 0xBC00 __UBYTE_S 0 conv.mm.2N 20 -3.000000 3.000000

            XCPHelper.ClearComments(ref value);

            // Holds the header text, starting with the opening line; each later header line is
            // appended until a line ends the header, and the whole buffer is split at once.
            StringBuilder rawValue = new StringBuilder(value);

            // Written by GetASAP2Keyword. In the second loop every pass calls GetASAP2Keyword
            // before the switch reads this value, so a value left over from the first loop never
            // picks a case.
            ASAP2_KEYWORDS _A2L_KEYWORD;

            // First loop: reads one line per pass and clears its comments. A line that neither
            // ends the block nor starts a keyword is buffered; the first line that does either
            // triggers header parsing and a break.
            do
            {
                // Check if worker is canceled

                CheckCancellation(ref worker);

                // End CHARACTERISTIC keyword after detection of
                // a new CHARACTERISTIC section

                value = reader.ReadLine();

                // Remove comments

                XCPHelper.ClearComments(ref value);

                // Because && binds tighter than ||, this reads as "end of CHARACTERISTIC, or (a
                // keyword was found and it is not CHARACTERISTIC)". A keyword line such as FORMAT
                // therefore ends the header without being buffered; it stays in value and becomes
                // the first line the second loop handles.
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.CHARACTERISTIC) || XCPHelper.GetASAP2Keyword(ref value, out _A2L_KEYWORD) && _A2L_KEYWORD != ASAP2_KEYWORDS.CHARACTERISTIC)
                {
                    // Process raw value

                    string[] values = SplitDelimitersIgnoreBetweenQuotes(XCPHelper.RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.CHARACTERISTIC, rawValue.ToString()), XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // e.g. /begin CHARACTERISTIC Struktur "Oelstand von unten gemessen" VALUE 0xBC00 __UBYTE_S 0 conv.mm.2N 20 -3.000000 3.000000 (15) + (1)

                    if (values == null || values.Length != 9)
                        throw new XCPException("Invalid default characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Name

                    string name = values[0].Replace(XCPHelper.A2L_BEGIN_TAG, string.Empty).Replace("CHARACTERISTIC", string.Empty).Trim();

                    // The split above keeps quoted text together, and exactly nine tokens must
                    // come out: name, comment, type, address, deposit, max diff, conversion, lower
                    // limit, upper limit. The comment may be empty, but a name that is empty or
                    // whitespace after the begin tag and keyword text are removed is rejected.
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid characteristic name!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Comment

                    string comment = values[1].Trim().Trim(new char[] { '"' }).Trim();                    

                    // Type

                    CHARACTERISTIC_TYPE characteristicType;                    

                    // Enum.TryParse without ignoreCase is case-sensitive, so the token must match
                    // a CHARACTERISTIC_TYPE member name exactly. A token made of digits is also
                    // accepted and gives that numeric enum value, even if no member has it.
                    if (!Enum.TryParse(values[2].Trim(), out characteristicType))
                        throw new XCPException("Invalid characteristic type!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Address

                    int address;
                    
                    // The address token goes to TryParseIntHexDec, and a failure aborts this
                    // characteristic with an exception.
                    if (!XCPHelper.TryParseIntHexDec(values[3].Trim(), out address))
                        throw new XCPException("Invalid characteristic address!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Deposit

                    string deposit = values[4].Replace("\"", string.Empty).Trim();

                    // Quotes are removed before the empty check, so a deposit written as "" counts
                    // as missing and throws.
                    if (string.IsNullOrWhiteSpace(deposit))
                        throw new XCPException("Invalid characteristic deposit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Max diff

                    float maxDiff;
                    
                    // NumberStyles.Any with the invariant culture accepts signs, exponents, a '.'
                    // decimal point and ',' group separators, but no hex prefix. So "1.5e2" gives
                    // 150 here, while "0x10" fails and goes on to the integer parser below.
                    if (!Single.TryParse(values[5].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out maxDiff))
                    {
                        long lvalue;

                        // Fallback for tokens the float parse rejects; TryParseLongHexDec decides
                        // which integer spellings are allowed, and a second failure throws.
                        if (!XCPHelper.TryParseLongHexDec(values[5].Trim(), out lvalue))
                            throw new XCPException("Invalid characteristic max difference!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                        // Converting the long to float is exact only up to 2^24 (16777216). Larger
                        // integers are rounded to the nearest float, so 16777217 becomes 16777216.
                        maxDiff = Convert.ToSingle(lvalue);
                    }

                    // Conversion

                    string conversion = values[6].Replace("\"", string.Empty).Trim();

                    // As with the deposit, a conversion written as "" is rejected because the
                    // quotes are removed first.
                    if (string.IsNullOrWhiteSpace(conversion))
                        throw new XCPException("Invalid characteristic conversion!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                    // Lower limit

                    float Lowerlimit;
                    
                    // Same two steps as max diff: a float parse first, then the integer helper for
                    // spellings such as hex.
                    if (!Single.TryParse(values[7].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out Lowerlimit))
                    {
                        long lvalue;

                        if (!XCPHelper.TryParseLongHexDec(values[7].Trim(), out lvalue))
                            throw new XCPException("Invalid characteristic lower limit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                        Lowerlimit = Convert.ToSingle(lvalue);
                    }

                    // Upper limit

                    float Upperlimit;
                    
                    // The upper limit follows the same float-then-integer rule; nothing here
                    // checks that it is greater than the lower limit.
                    if (!Single.TryParse(values[8].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out Upperlimit))
                    {
                        long lvalue;

                        if (!XCPHelper.TryParseLongHexDec(values[8].Trim(), out lvalue))
                            throw new XCPException("Invalid characteristic upper limit!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");

                        Upperlimit = Convert.ToSingle(lvalue);
                    }

                    // ByteOrder will also check on sub-level

                     parameter = new Characteristic(name, comment, characteristicType, address, deposit, maxDiff, conversion, Lowerlimit, Upperlimit);

                     // When the device has a ModCommon, its byte order becomes this
                     // characteristic's default. A BYTE_ORDER line in the second loop is applied
                     // later and overrides it.
                     if (asapdevice.ModCommon != null)
                     {
                         parameter.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;
                     }

                    /*
                    * Annotations, comments, Information for the receiver or individual machine-specific ID Strings could
                    * be specified by means of the /begin ANNOTATION ... /end ANNOTATION construct.
                    */

                    // Keywords inside CHARACTERISTIC                    

                    break;
                }
                else
                {
                    // Header lines are buffered with a line break after each, behind the opening
                    // line, until a line ends the header.
                    rawValue.AppendLine(value);
                }

            }
            while (!reader.EndOfStream);

            // The first loop only ends without a break when the stream runs out. The stream also
            // counts as ended when the line that closed the header was the file's last line, so
            // that line must be followed by at least one more line or this throws even though the
            // header was parsed.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid Characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
            }

            // Makes sure the header produced an object, since every case in the keyword loop below
            // uses parameter.
            if (parameter == null)
            {
                throw new XCPException("Invalid Characteristic!", ASAP2_KEYWORDS.CHARACTERISTIC, "ParseCharacteristic");
            }

            // Second loop: value already holds the line that ended the header, so the first pass
            // handles that line before anything new is read. Each pass handles one line and reads
            // the next at the bottom.
            do
            {
                // Check if worker is canceled

                CheckCancellation(ref worker);

                // End CHARACTERISTIC keyword after detection of
                // a new CHARACTERISTIC section

                if (XCPHelper.GetASAP2Keyword(ref value, out _A2L_KEYWORD) && _A2L_KEYWORD == ASAP2_KEYWORDS.CHARACTERISTIC)
                {
                    // End of CHARACTERISTIC

                    break;
                }

                // Content for CHARACTERISTIC

                switch (_A2L_KEYWORD)
                {
                    // Keywords with no case here leave the line unused. DISPLAY_IDENTIFIER parsing
                    // is passed to ParseDisplayIdentifier, and a false return throws with the
                    // characteristic's name in the message.
                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        {
                            string displayIdentifier;
                            if (!XCPHelper.ParseDisplayIdentifier(value, out displayIdentifier))
                                throw new XCPException("Invalid DISPLAY_IDENTIFIER in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseCharacteristic");
                            parameter.DisplayIdentifier = displayIdentifier;
                            break;
                        }
                    case ASAP2_KEYWORDS.FORMAT:
                        {
                            // Single-line keywords are split on whitespace with no quote handling
                            // and must give exactly the keyword plus one token, so a value
                            // containing a space fails. Quotes are trimmed from both ends only:
                            // FORMAT "%8.3" stores %8.3.
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2)
                                throw new XCPException("Invalid FORMAT in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.FORMAT, "ParseCharacteristic");

                            parameter.Format = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                            break;
                        }
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        {
                            BYTE_ORDER byteOrder;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The token must match a BYTE_ORDER member name exactly
                            // (case-sensitive). Because it runs after construction, it replaces
                            // the default taken from ModCommon.
                            if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out byteOrder))
                                throw new XCPException("Invalid BYTE_ORDER in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseCharacteristic");

                            parameter.ByteOrder = byteOrder;
                            break;
                        }
                    case ASAP2_KEYWORDS.BIT_MASK:
                        {
                            int bitMask;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The mask uses the same integer helper as the header address and
                            // needs exactly one value token.
                            if (values == null || values.Length != 2 || !XCPHelper.TryParseIntHexDec(values[1], out bitMask))
                                throw new XCPException("Invalid BIT_MASK in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.BIT_MASK, "ParseCharacteristic");

                            parameter.BitMask = bitMask;
                            break;
                        }
                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        {
                            FunctionList functionList;

                            // FUNCTION_LIST is a nested block. Its parser gets the shared reader,
                            // so any lines it reads are already used up when the read at the
                            // bottom of this loop runs.
                            XCPHelper.ParseFunctionList(value, ref reader, out functionList, ref worker);

                            parameter.FunctionList = functionList;

                            break;
                        }
                    case ASAP2_KEYWORDS.NUMBER:
                        {
                            int number;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // NUMBER follows the same two-token integer rule as BIT_MASK.
                            if (values == null || values.Length != 2 || !XCPHelper.TryParseIntHexDec(values[1], out number))
                                throw new XCPException("Invalid NUMBER in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.NUMBER, "ParseCharacteristic");

                            parameter.Number = number;
                            break;
                        }
                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        {
                            float lowerLimit, upperLimit;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // EXTENDED_LIMITS needs exactly three tokens and, unlike the header
                            // limits, has no integer fallback: "EXTENDED_LIMITS -10 2.5e1" gives
                            // -10 and 25, while a hex bound such as 0x10 is rejected.
                            if (values == null || values.Length != 3 || !Single.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerLimit) || !Single.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out upperLimit))
                                throw new XCPException("Invalid EXTENDED_LIMITS in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseCharacteristic");

                            parameter.ExtendedLimits = new ExtendedLimits(lowerLimit, upperLimit);
                            break;
                        }
                    case ASAP2_KEYWORDS.READ_ONLY:
                        {
                            // Flag keywords take no argument. The line is not split, so the
                            // keyword alone sets the flag and any extra tokens are ignored.
                            parameter.IsReadOnly = true;
                            break;
                        }
                    case ASAP2_KEYWORDS.GUARD_RAILS:
                        {
                            parameter.UsesGuardRails = true;
                            break;
                        }
                    case ASAP2_KEYWORDS.MAP_LIST:
                        {
                            // MAP_LIST throws, so a characteristic that contains it is never added
                            // to the device.
                            throw new XCPException("MAP_LIST in CHARACTERISTIC is currently not supported!", ASAP2_KEYWORDS.MAP_LIST, "ParseCharacteristic");
                        }
                    case ASAP2_KEYWORDS.MAX_REFRESH:
                        {
                            MaxRefresh maxRefresh;

                            // MAX_REFRESH is parsed from this single line; the parser is not given
                            // the reader, and its result is stored without a success check.
                            XCPHelper.ParseMaxRefresh(value, out maxRefresh);

                            parameter.MaxRefresh = maxRefresh;

                            break;
                        }
                    case ASAP2_KEYWORDS.DEPENDENT_CHARACTERISTIC:
                        {
                            DependentCharacteristic dependency;

                            // Nested block like FUNCTION_LIST; any lines it reads from the shared
                            // reader are used up before this loop reads again.
                            XCPHelper.ParseDependentCharacteristic(value, ref reader, out dependency, ref worker);

                            parameter.DependentCharacteristic = dependency;

                            break;
                        }
                    case ASAP2_KEYWORDS.VIRTUAL_CHARACTERISTIC:
                        {
                            VirtualCharacteristic virtualChar;

                            // Same pattern as DEPENDENT_CHARACTERISTIC, with the result stored as
                            // the virtual characteristic.
                            XCPHelper.ParseVirtualCharacteristic(value, ref reader, out virtualChar, ref worker);

                            parameter.VirtualCharacteristic = virtualChar;

                            break;
                        }
                    case ASAP2_KEYWORDS.COMPARISON_QUANTITY:
                        {
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2)
                                throw new XCPException("Invalid COMPARISON_QUANTITY in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.COMPARISON_QUANTITY, "ParseCharacteristic");

                            // Same two-token rule as FORMAT; only the surrounding quotes are
                            // removed, so a name with spaces cannot be given.
                            parameter.ComparisonQuantity = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                            break;
                        }
                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        {
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2)
                                throw new XCPException("Invalid REF_MEMORY_SEGMENT in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseCharacteristic");

                            // Stored as a plain string with its surrounding quotes trimmed; the
                            // segment name is not checked against anything here.
                            parameter.ReferenceMemorySegment = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                            break;
                        }
                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        {
                            int addressExtension;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // Same integer helper as the address; a later ECU_ADDRESS_EXTENSION
                            // line replaces an earlier one.
                            if (values == null || values.Length != 2 || !XCPHelper.TryParseIntHexDec(values[1], out addressExtension))
                                throw new XCPException("Invalid ECU_ADDRESS_EXTENSION in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseCharacteristic");

                            parameter.ECUAddressExtension = addressExtension; 
                            break;
                        }
                    case ASAP2_KEYWORDS.CALIBRATION_ACCESS:
                        {
                            CALIBRATION_ACCESS calibrationAccess = CALIBRATION_ACCESS.CALIBRATION;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The CALIBRATION initializer does not survive a failure:
                            // Enum.TryParse overwrites it, and the throw runs. The match is
                            // case-sensitive.
                            if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out calibrationAccess))
                                throw new XCPException("Invalid CALIBRATION_ACCESS in CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.CALIBRATION_ACCESS, "ParseCharacteristic");

                            parameter.CalibrationAccess = calibrationAccess;
                            break;
                        }
                    case ASAP2_KEYWORDS.MATRIX_DIM:
                        {
                            MatrixDim matrixDim;

                            // Single-line parser like MAX_REFRESH, stored without a success check.
                            XCPHelper.ParseMatrixDim(value, out matrixDim);

                            parameter.MatrixDim = matrixDim;

                            break;
                        }
                    case ASAP2_KEYWORDS.AXIS_DESCR:
                        {
                            AxisDescription axisDescr;

                            XCPHelper.ParseAxisDescription(value, ref reader, out axisDescr, ref worker);

                            // The first AXIS_DESCR fills the X axis and the second the Y axis; a
                            // third or later one replaces the Y axis again.
                            if (parameter.XAxisDescription == null)
                            {
                                parameter.XAxisDescription = axisDescr;
                            }
                            else
                            {
                                parameter.YAxisDescription = axisDescr;
                            }
                            break;
                        }
                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            Annotation annoation;

                            // Only one annotation is kept; a later ANNOTATION block replaces an
                            // earlier one.
                            XCPHelper.ParseAnnotation(value, ref reader, out annoation, ref worker);

                            parameter.Annotation = annoation;

                            break;
                        }
                    case ASAP2_KEYWORDS.IF_DATA:
                        {
                            // IF_DATA throws, so a characteristic that contains it is never added.
                            throw new XCPException("IF_DATA is currently not supported for CHARACTERISTIC: " + parameter.Name, ASAP2_KEYWORDS.IF_DATA, "ParseCharacteristic");
                        }
                }

                // Reads the next line for the next pass. When this read reaches the end of the
                // stream the loop condition fails, so the line just read is never handled by the
                // switch.
                value = reader.ReadLine();

                XCPHelper.ClearComments(ref value);

            } while (!reader.EndOfStream);
            
            // Runs only after the keyword loop stops at a line that resolves to CHARACTERISTIC or
            // at the end of the stream. That stopping line is not passed back to the caller,
            // because value is not a ref parameter.
            asapdevice.AddCharacteristic(parameter);

        }        

        /// <summary>
        /// Parses an AXIS_PTS in A2L file
        /// </summary>
        /// <param name="value">Current line in A2L file</param>
        /// <param name="reader">Text(A2L) file reader</param>
        /// <param name="asapdevice">A2L master device</param>
        /// <param name="worker">Calibration background worker</param>
        public static void ParseAxisPoints(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
        {
            // Same early exit as ParseCharacteristic: a blank line or end tag returns without
            // reading.
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            // Stays null until the ten header tokens have been parsed.
            AxisPoints parameter = null;

            // Remove comments, e.g. /begin AXIS_PTS Drall_Maske "Drallmaske" 0xfffb137c Drall_ST "" 0 conv.char. 0.05 0.9 0 7

            XCPHelper.ClearComments(ref value);

            // Header buffer starting with the opening line; later header lines are appended by the
            // first loop.
            StringBuilder rawValue = new StringBuilder(value);

            ASAP2_KEYWORDS _A2L_KEYWORD;

            // First loop, as in ParseCharacteristic: buffer header lines until a line ends
            // AXIS_PTS or starts another keyword.
            do
            {
                // Check if worker is canceled

                CheckCancellation(ref worker);

                // End AXIS_PTS keyword after detection of
                // a new AXIS_PTS section

                value = reader.ReadLine();

                // Remove comments

                XCPHelper.ClearComments(ref value);

                // Same precedence as in ParseCharacteristic: "end of AXIS_PTS, or (some keyword
                // other than AXIS_PTS)". The keyword line is not buffered and is handled first by
                // the second loop.
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.AXIS_PTS) || XCPHelper.GetASAP2Keyword(ref value, out _A2L_KEYWORD) && _A2L_KEYWORD != ASAP2_KEYWORDS.AXIS_PTS)
                {
                    // Process raw value                    

                    string[] values = SplitDelimitersIgnoreBetweenQuotes(XCPHelper.RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.AXIS_PTS, rawValue.ToString()), WHITESPACE_AND_NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                   
                    // Due to annotations I'd also possible to pass multi lines. Which is why we may also split by new line
                    // e.g. /begin AXIS_PTS Drall_Maske "Drallmaske" 0xfffb137c Drall_ST "" 0 conv.char. 0.05 0.9 0

                    if (values == null || values.Length != 10)
                        throw new XCPException("Invalid default axis points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                    // Name

                    string name = values[0].Replace(XCPHelper.A2L_BEGIN_TAG, string.Empty).Replace("AXIS_PTS", string.Empty).Trim();

                    // Exactly ten tokens must come out: name, comment, address, depository, record
                    // layout, max diff, conversion, maximum axis points, lower limit, upper limit.
                    // This split uses WHITESPACE_AND_NEWLINE_DELIMITERS, not the set used for
                    // CHARACTERISTIC.
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid axis points name!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                    // Comment

                    string comment = values[1].Trim().Trim(new char[] { '"' }).Trim();

                    // Address

                    int address;

                    // Same address parsing as CHARACTERISTIC; a failure throws with the AXIS_PTS
                    // keyword.
                    if (!XCPHelper.TryParseIntHexDec(values[2].Trim(), out address))
                        throw new XCPException("Invalid axis points address!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");                    

                    // Additional Var Info (used as depository)

                    string depository = values[3].Replace("\"", string.Empty).Trim();                        

                    // Record Layout

                    string recordLayout = values[4].Replace("\"", string.Empty).Trim();

                    // The depository before this may be empty, but the record layout must not be
                    // empty after quotes are removed.
                    if (string.IsNullOrWhiteSpace(recordLayout))
                        throw new XCPException("Invalid axis points deposit (record layout reference)!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                    // Max diff
                    
                    float maxDiff;

                    // Float parse first; tokens it rejects, such as a hex value, go to the integer
                    // helper.
                    if (!Single.TryParse(values[5].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out maxDiff))
                    {
                        long lvalue;
                        if (!XCPHelper.TryParseLongHexDec(values[5].Trim(), out lvalue))
                            throw new XCPException("Invalid axis points max difference!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
                        // The implicit long-to-float conversion here gives the same value as the
                        // Convert.ToSingle used for the limits.
                        maxDiff = lvalue;
                    }

                    // Conversion

                    string conversion = values[6].Replace("\"", string.Empty).Trim();

                    if (string.IsNullOrWhiteSpace(conversion))
                        throw new XCPException("Invalid axis points conversion!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                    // Maximum Axis Points

                    int maxAxisPoints;
                    
                    // Maximum axis points goes only through the integer helper; this field has no
                    // float step.
                    if (!XCPHelper.TryParseIntHexDec(values[7].Trim(), out maxAxisPoints))
                        throw new XCPException("Invalid axis points maximum axis points value!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                    // Lower limit

                    float lowerlimit;
                    
                    // Same float-then-integer parsing as the CHARACTERISTIC limits.
                    if (!Single.TryParse(values[8].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out lowerlimit))
                    {
                        long lvalue;

                        if (!XCPHelper.TryParseLongHexDec(values[8].Trim(), out lvalue))
                            throw new XCPException("Invalid characteristic lower limit!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                        lowerlimit = Convert.ToSingle(lvalue);
                    }

                    // Upper limit

                    float upperLimit;

                    // Upper limit, parsed like the lower limit; the two are not compared with each
                    // other.
                    if (!Single.TryParse(values[9].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out upperLimit))
                    {
                        long lvalue;

                        if (!XCPHelper.TryParseLongHexDec(values[9].Trim(), out lvalue))
                            throw new XCPException("Invalid characteristic upper limit!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");

                        upperLimit = Convert.ToSingle(lvalue);
                    }

                    // All ten fields have been checked by now; any failure above threw before this
                    // object was created.
                    parameter = new AxisPoints(name, comment, address, depository, recordLayout, maxDiff, conversion, maxAxisPoints, lowerlimit, upperLimit);

                    // When present, ModCommon supplies the default byte order; a BYTE_ORDER line
                    // in the second loop overrides it.
                    if (asapdevice.ModCommon!= null)
                    {
                        parameter.ByteOrder = asapdevice.ModCommon.Value.ByteOrder;                        
                    }

                    /*
                    * Annotations, comments, Information for the receiver or individual machine-specific ID Strings could
                    * be specified by means of the /begin ANNOTATION ... /end ANNOTATION construct.
                    */

                    // Keywords inside AXIS_PTS

                    break;
                }
                else
                {
                    // Header lines are buffered with a line break after each.
                    rawValue.AppendLine(value);
                }

            }
            while (!reader.EndOfStream);

            // As in ParseCharacteristic, the stream counts as ended here when the line that closed
            // the header was the last line, which throws even though the header was parsed.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid Axis Points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
            }

            // Makes sure an object exists before the keyword loop uses parameter.
            if (parameter == null)
            {
                throw new XCPException("Invalid Axis Points!", ASAP2_KEYWORDS.AXIS_PTS, "ParseAxisPoints");
            }

            // Second loop: starts with the line that ended the header and stops at a line
            // resolving to AXIS_PTS or at the end of the stream.
            do
            {
                // Check if worker is canceled

                CheckCancellation(ref worker);

                // End AXIS_PTS keyword after detection of
                // a new AXIS_PTS section                

                if (XCPHelper.GetASAP2Keyword(ref value, out _A2L_KEYWORD) && _A2L_KEYWORD == ASAP2_KEYWORDS.AXIS_PTS)
                {
                    // End of AXIS_PTS

                    break;
                }

                // Content for AXIS_PTS

                switch (_A2L_KEYWORD)
                {
                    // Only the keywords with cases here are used; others, such as AXIS_DESCR or
                    // MATRIX_DIM, are ignored for AXIS_PTS. This case has no braces, so
                    // displayIdentifier is in scope for the whole switch block.
                    case ASAP2_KEYWORDS.DISPLAY_IDENTIFIER:
                        string displayIdentifier;
                        if (!XCPHelper.ParseDisplayIdentifier(value, out displayIdentifier))
                            throw new XCPException("Invalid DISPLAY_IDENTIFIER in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.DISPLAY_IDENTIFIER, "ParseAxisPoints");
                        parameter.DisplayIdentifier = displayIdentifier;
                        break;
                    case ASAP2_KEYWORDS.FORMAT:
                        {
                            // Exactly the keyword plus one token; quotes are trimmed from both
                            // ends.
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2)
                                throw new XCPException("Invalid FORMAT in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.FORMAT, "ParseAxisPoints");

                            parameter.Format = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                            break;
                        }
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        {
                            BYTE_ORDER byteOrder;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // Case-sensitive match on a BYTE_ORDER member; replaces the ModCommon
                            // default.
                            if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out byteOrder))
                                throw new XCPException("Invalid BYTE_ORDER in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.BYTE_ORDER, "ParseAxisPoints");

                            parameter.ByteOrder = byteOrder;
                            break;
                        }
                    case ASAP2_KEYWORDS.DEPOSIT:
                        {
                            // Overwrites previous setting
                            // e.g. DEPOSIT ABSOLUTE

                            DEPOSIT deposit = DEPOSIT.ABSOLUTE;
                            // Sets the Deposit enum property, while the constructor received the
                            // depository text; the token must match a DEPOSIT member name exactly.
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out deposit))
                                throw new XCPException("Invalid DEPOSIT in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.DEPOSIT, "ParseAxisPoints");

                            parameter.Deposit = deposit;
                            break;
                        }
                    case ASAP2_KEYWORDS.FUNCTION_LIST:
                        {
                            FunctionList functionList;

                            // Nested block; the sub-parser shares the reader, so any lines it
                            // reads are used up before the next read below.
                            XCPHelper.ParseFunctionList(value, ref reader, out functionList, ref worker);

                            parameter.FunctionList = functionList;

                            break;
                        }
                    case ASAP2_KEYWORDS.EXTENDED_LIMITS:
                        {
                            float lowerLimit, upperLimit;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // Three tokens, both bounds float-only, with no integer fallback.
                            if (values == null || values.Length != 3 || !Single.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerLimit) || !Single.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out upperLimit))
                                throw new XCPException("Invalid EXTENDED_LIMITS in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.EXTENDED_LIMITS, "ParseAxisPoints");

                            parameter.ExtendedLimits = new ExtendedLimits(lowerLimit, upperLimit);
                            break;
                        }
                    case ASAP2_KEYWORDS.READ_ONLY:
                        {
                            // Presence of the keyword alone sets the flag; the line is not split.
                            parameter.IsReadOnly = true;
                            break;
                        }
                    case ASAP2_KEYWORDS.GUARD_RAILS:
                        {
                            parameter.UseGuardRails = true;
                            break;
                        }
                    case ASAP2_KEYWORDS.REF_MEMORY_SEGMENT:
                        {
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (values == null || values.Length != 2)
                                throw new XCPException("Invalid REF_MEMORY_SEGMENT in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.REF_MEMORY_SEGMENT, "ParseAxisPoints");

                            // Two-token rule with surrounding quotes trimmed.
                            parameter.ReferenceMemorySegment = values[1].TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                            break;
                        }
                    case ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION:
                        {
                            // Overwrites current extension

                            int addressExtension;
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // Stored as AddressExtension; Characteristic uses ECUAddressExtension
                            // for the same keyword.
                            if (values == null || values.Length != 2 || !XCPHelper.TryParseIntHexDec(values[1], out addressExtension))
                                throw new XCPException("Invalid ECU_ADDRESS_EXTENSION in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.ECU_ADDRESS_EXTENSION, "ParseAxisPoints");

                            parameter.AddressExtension = addressExtension;
                            break;
                        }
                    case ASAP2_KEYWORDS.CALIBRATION_ACCESS:
                        {                                    
                            CALIBRATION_ACCESS calibrationAccess = CALIBRATION_ACCESS.CALIBRATION;                                    
                            string[] values = value.Split(XCPHelper.WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);                                        

                            // The initializer is overwritten by Enum.TryParse; a failed match
                            // throws.
                            if (values == null || values.Length != 2 || !Enum.TryParse(values[1], out calibrationAccess))
                                throw new XCPException("Invalid CALIBRATION_ACCESS in AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.CALIBRATION_ACCESS, "ParseAxisPoints");

                            parameter.CalibrationAccess = calibrationAccess;
                            break;
                        }
                    case ASAP2_KEYWORDS.ANNOTATION:
                        {
                            Annotation annoation;

                            // A later ANNOTATION replaces an earlier one.
                            XCPHelper.ParseAnnotation(value, ref reader, out annoation, ref worker);

                            parameter.Annotation = annoation;

                            break;
                        }
                    case ASAP2_KEYWORDS.IF_DATA:
                        {
                            // IF_DATA throws, so this AXIS_PTS is never added to the device.
                            throw new XCPException("IF_DATA is currently not supported for AXIS_PTS: " + parameter.Name, ASAP2_KEYWORDS.IF_DATA, "ParseAxisPoints");
                        }
                }

                // When this read reaches the end of the stream, the loop ends without handling the
                // line just read.
                value = reader.ReadLine();                

                XCPHelper.ClearComments(ref value);

            } while (!reader.EndOfStream);

            // Reached only when the keyword loop ends without an exception; the line that stopped
            // it is not passed back to the caller.
            asapdevice.AddAxisPoint(parameter);
        }        
    }
}
