/*
 * Parses parts of an A2L description line by line from a shared A2LStreamReader: the XCP_ON_CAN
 * transport block with its nested DAQ_LIST_CAN_ID entries, the MOD_PAR module block, and the
 * header of a MEMORY_LAYOUT block. Each parser works in two phases. It first gathers header lines
 * into a StringBuilder until it meets the end of its own section or the first other keyword, then
 * validates that header and creates the result object. It then walks the remaining lines keyword
 * by keyword, filling properties until its own keyword appears again. Nested blocks go to other
 * parsers that take the same reader by ref and consume their own lines, so the calling loop
 * resumes after them; malformed input raises XCPException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ObdaFen.Common.Analysis.A2ML;
using ObdaFen.Xcp.Analysis.A2LParseHelper;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        /// <summary>
        /// Reads an XCP_ON_CAN block whose begin line is passed in value, and advances reader past
        /// the block. The out object is created only after the header yields a valid version, and
        /// every later keyword writes into that instance. A malformed header or keyword line, or
        /// running out of input before the block closes, throws XCPException.
        /// </summary>
        private static void ParseXCPOnCAN(string value, ref A2LStreamReader reader, out XCPOnCAN xcponcan, CancellationToken cancellationToken)
        {
            // Comments are removed before the emptiness test, so the test and the later header
            // text see only the cleaned line.
            ClearComments(ref value);
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
                throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXcpOnTcpIp");

            xcponcan = null;
            string[] items;
            A2ML_KEYWORDS keyword;
            ushort version;

            // Header text is collected across lines so a version number placed on a line after the
            // begin line is still found.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                // The next line is read before the check, so the begin line itself is never tested
                // as a terminator. The line that stops the gathering is not appended and stays in
                // value for the keyword loop below.
                value = reader.ReadLine();
                ClearComments(ref value);

                CheckCancellation(cancellationToken);

                // Gathering stops at this section's end or at the first line that starts any other
                // A2ML keyword, which is the first nested entry.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_CAN) ||
                    (GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.XCP_ON_CAN))
                {
                    // Begin and end tags are stripped, then the keyword, so for a header made of
                    // begin tag, XCP_ON_CAN and one number, only that number remains as a token.
                    string xcponcanvalues = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.XCP_ON_CAN, ref xcponcanvalues);

                    items = xcponcanvalues.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref items);
                    // Exactly one token is allowed. Zero means no version was given, and two or
                    // more mean extra text sat in the header.
                    if (items == null || items.Length != 1)
                        throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXCPOnCAN");

                    if (!TryParseUShortHexDec(items[0], out version))
                        throw new XCPException("Invalid XCP_ON_CAN version!", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXCPOnCAN");

                    xcponcan = new XCPOnCAN(version);
                    break;
                }
                else
                {
                    // A space separates joined lines so tokens from adjacent lines do not run
                    // together.
                    sb.Append(" " + value);
                }
            } while (!reader.EndOfStream);

            // A block that never reached its terminator is rejected. The break above also leaves
            // the stream at its end when the terminating line was the last one, so that case is
            // rejected too.
            if (reader.EndOfStream)
                throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXCPOnCAN");

            uint can_id;
            byte tuint8;
            do
            {
                // On the first pass value is the line that ended the header loop, so the first
                // nested keyword is handled here without another read. Lines without a recognised
                // keyword, and keywords not listed below, are skipped.
                if (GetA2MLKeyword(ref value, out keyword))
                {
                    // Meeting XCP_ON_CAN again marks the close of the block.
                    if (keyword == A2ML_KEYWORDS.XCP_ON_CAN)
                        break;
                    else if (keyword == A2ML_KEYWORDS.CAN_ID_BROADCAST)
                    {
                        // Single-value keywords expect exactly the keyword and one number on the
                        // same line, so a value placed on the next line is rejected.
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseUIntHexDec(items[1].Trim(), out can_id))
                            throw new XCPException("Invalid XCP_ON_CAN CAN_ID_BROADCAST!", A2ML_KEYWORDS.CAN_ID_BROADCAST, "ParseXCPOnCAN");

                        // Only the bits in EXTENDED_CAN_IDENTIFIER_MASK are kept, so flag bits
                        // outside the identifier do not end up in the stored ID.
                        xcponcan.CANIDBroadcast = (uint?)(can_id & EXTENDED_CAN_IDENTIFIER_MASK);
                    }
                    else if (keyword == A2ML_KEYWORDS.CAN_ID_MASTER)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseUIntHexDec(items[1].Trim(), out can_id))
                            throw new XCPException("Invalid XCP_ON_CAN CAN_ID_MASTER!", A2ML_KEYWORDS.CAN_ID_MASTER, "ParseXCPOnCAN");

                        xcponcan.MasterID = (uint?)(can_id & EXTENDED_CAN_IDENTIFIER_MASK);
                        // The extended-identifier flag is taken only from the master ID, and only
                        // when every bit of USES_EXTENDED_IDENTIFIERS_MASK is set in the raw
                        // value. Broadcast and slave IDs are masked but do not affect it.
                        xcponcan.IsExtendedIdentifiers = (can_id & USES_EXTENDED_IDENTIFIERS_MASK) == USES_EXTENDED_IDENTIFIERS_MASK;
                    }
                    else if (keyword == A2ML_KEYWORDS.CAN_ID_SLAVE)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseUIntHexDec(items[1].Trim(), out can_id))
                            throw new XCPException("Invalid XCP_ON_CAN CAN_ID_SLAVE!", A2ML_KEYWORDS.CAN_ID_SLAVE, "ParseXCPOnCAN");

                        xcponcan.SlaveID = (uint?)(can_id & EXTENDED_CAN_IDENTIFIER_MASK);
                    }
                    else if (keyword == A2ML_KEYWORDS.BAUDRATE)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseUIntHexDec(items[1].Trim(), out can_id))
                            throw new XCPException("Invalid XCP_ON_CAN BAUDRATE!", A2ML_KEYWORDS.BAUDRATE, "ParseXCPOnCAN");

                        // The baud rate is stored as parsed, with no masking.
                        xcponcan.BaudRate = (uint?)can_id;
                    }
                    else if (keyword == A2ML_KEYWORDS.SAMPLE_RATE)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        CAN_SAMPLE_RATE sample_rate;
                        // Enum.TryParse is case-sensitive in this overload and also accepts a
                        // numeric string, even one that matches no defined member.
                        if (items == null || items.Length != 2 || !Enum.TryParse<CAN_SAMPLE_RATE>(items[1].Trim(), out sample_rate))
                            throw new XCPException("Invalid XCP_ON_CAN SAMPLE_RATE!", A2ML_KEYWORDS.SAMPLE_RATE, "ParseXCPOnCAN");

                        xcponcan.SampleRate = (CAN_SAMPLE_RATE?)sample_rate;
                    }
                    else if (keyword == A2ML_KEYWORDS.SAMPLE_POINT)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        // SAMPLE_POINT, BTL_CYCLES and SJW must each be accepted by
                        // TryParseByteHexDec as a single byte value.
                        if (items == null || items.Length != 2 || !TryParseByteHexDec(items[1].Trim(), out tuint8))
                            throw new XCPException("Invalid XCP_ON_CAN SAMPLE_POINT!", A2ML_KEYWORDS.SAMPLE_POINT, "ParseXCPOnCAN");

                        xcponcan.SamplePoint = tuint8;
                    }
                    else if (keyword == A2ML_KEYWORDS.BTL_CYCLES)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseByteHexDec(items[1].Trim(), out tuint8))
                            throw new XCPException("Invalid XCP_ON_CAN BTL_CYCLES!", A2ML_KEYWORDS.BTL_CYCLES, "ParseXCPOnCAN");

                        xcponcan.BTLCycles = tuint8;
                    }
                    else if (keyword == A2ML_KEYWORDS.SJW)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseByteHexDec(items[1].Trim(), out tuint8))
                            throw new XCPException("Invalid XCP_ON_CAN SJW!", A2ML_KEYWORDS.SJW, "ParseXCPOnCAN");

                        xcponcan.SJW = tuint8;
                    }
                    else if (keyword == A2ML_KEYWORDS.SYNC_EDGE)
                    {
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        CAN_SYNC_EDGE sync_edge;
                        if (items == null || items.Length != 2 || !Enum.TryParse<CAN_SYNC_EDGE>(items[1].Trim(), out sync_edge))
                            throw new XCPException("Invalid XCP_ON_CAN SYNC_EDGE!", A2ML_KEYWORDS.SYNC_EDGE, "ParseXCPOnCAN");

                        xcponcan.SyncEdge = (CAN_SYNC_EDGE?)sync_edge;
                    }
                    else if (keyword == A2ML_KEYWORDS.MAX_DLC_REQUIRED)
                    {
                        // This keyword carries no argument; its presence alone sets the flag, and
                        // nothing in this loop clears it again.
                        xcponcan.IsMaxDLCRequired = true;
                    }
                    else if (keyword == A2ML_KEYWORDS.DAQ_LIST_CAN_ID)
                    {
                        DAQListCANID? tval;
                        // The nested parser reads its own lines from the shared reader up to its
                        // end keyword, so this loop continues after that block. It either sets a
                        // value or throws, which is why Value is read without a check. Each
                        // occurrence adds one entry, and entries with the same list number are all
                        // kept.
                        ParseDAQListCANID(value, ref reader, out tval, cancellationToken);
                        xcponcan.DAQListCANID.Add(tval.Value);
                    }
                    else if (keyword == A2ML_KEYWORDS.DAQ)
                    {
                        DAQ tval;
                        // Like the other nested blocks, DAQ and PROTOCOL_LAYER consume their own
                        // lines; a second occurrence replaces the earlier result.
                        ParseDAQ(value, ref reader, out tval, cancellationToken);
                        xcponcan.Daq = tval;
                    }
                    else if (keyword == A2ML_KEYWORDS.PROTOCOL_LAYER)
                    {
                        ProtocolLayer tval;
                        ParseProtocolLayer(value, ref reader, out tval, cancellationToken);
                        xcponcan.ProtocolLayer = tval;
                    }
                    else if (keyword == A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE)
                    {
                        // Everything after the keyword is kept, including inner spaces, and only
                        // surrounding quotes are removed, so an instance name may contain
                        // whitespace.
                        RemoveKeyword(A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE, ref value);
                        xcponcan.TransportLayerInstance = value.Trim().Trim('\"');
                    }
                }

                // Reading happens at the bottom so that the first pass works on the line carried
                // over from the header loop.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Running out of lines before XCP_ON_CAN reappears throws; as with the header, a
            // closing line that is the last in the stream also ends up here.
            if (reader.EndOfStream)
                throw new XCPException("Invalid XCPOnCAN", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXCPOnCAN");
        }

        /// <summary>
        /// Parses one DAQ_LIST_CAN_ID block starting at value and either sets daqlistcanid or
        /// throws, so it never returns with null. It tests the current line before reading another,
        /// so a block opened and closed on one line is handled without consuming a further line.
        /// </summary>
        private static void ParseDAQListCANID(string value, ref A2LStreamReader reader, out DAQListCANID? daqlistcanid, CancellationToken cancellationToken)
        {
            ClearComments(ref value);
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
                throw new XCPException("Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, "ParseDAQListCANID");

            daqlistcanid = null;
            string[] items;
            ushort list_number;
            uint can_id;
            StringBuilder sb = new StringBuilder(value);
            do
            {
                CheckCancellation(cancellationToken);

                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST_CAN_ID))
                {
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.DAQ_LIST_CAN_ID, ref value);

                    items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref items);
                    // Once tags and keyword are removed, tokens 1, FIXED and 784 give list 1 with
                    // fixed ID 784, while 1 and VARIABLE give list 1, not fixed, with ID 0. Two
                    // tokens cover the VARIABLE form and three the FIXED form; any other count is
                    // rejected.
                    if (items == null || items.Length < 2 || items.Length > 3)
                        throw new XCPException("Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, "ParseDAQListCANID");

                    if (!TryParseUShortHexDec(items[0].Trim(), out list_number))
                        throw new XCPException("Invalid DAQ_LIST_CAN_ID list number", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, "ParseDAQListCANID");

                    // The mode word is compared in upper case, so any casing of VARIABLE or FIXED
                    // is accepted. With VARIABLE a third token is not examined.
                    if (items[1].Trim().ToUpper().Equals("VARIABLE"))
                    {
                        daqlistcanid = new DAQListCANID(list_number, false, 0);
                    }
                    else if (items.Length == 3 && items[1].Trim().ToUpper().Equals("FIXED") && TryParseUIntHexDec(items[2].Trim(), out can_id))
                    {
                        daqlistcanid = new DAQListCANID(list_number, true, can_id);
                    }
                    else
                        throw new XCPException("Invalid DAQ_LIST_CAN_ID CAN message ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, "ParseDAQListCANID");

                    break;
                }

                // Each further line is appended after it is read, so the end keyword line itself
                // becomes part of the gathered text that is cleaned above.
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Reaching the end of the stream without a break, or breaking on the last line,
            // throws, so a normal return always leaves a value.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, "ParseDAQListCANID");
        }

        /// <summary>
        /// Parses a MOD_PAR block and stores the result in asapdevice.ModParameters. An empty or
        /// end-tag start line counts as an absent block and leaves the device untouched. Otherwise
        /// the header must carry a comment, and later lines set string, numeric, memory segment and
        /// system constant fields until MOD_PAR appears again.
        /// </summary>
        internal static void ParseModPar(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                return; //mod par is not mandatory!
            ModPar modpar = null;
            ClearComments(ref value);
            string[] items;

            string comment;
            ASAP2_KEYWORDS keyword;
            StringBuilder sb = new StringBuilder(value);
            do
            {
                value = reader.ReadLine();
                ClearComments(ref value);

                CheckCancellation(cancellationToken);

                // The header ends at the block's end or at the first line starting another ASAP2
                // keyword; that line remains in value and is processed first by the keyword loop.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MOD_PAR) ||
                    (GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MOD_PAR))
                {
                    //gather MOD_PAR definition
                    items = sb.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Lines are joined with line breaks here, so the header must be a single
                    // non-empty line. A comment continued onto a following line gives two items
                    // and throws.
                    if (items == null || items.Length != 1)
                        throw new XCPException("Invalid mod par!", ASAP2_KEYWORDS.MOD_PAR, "ParseModPar");

                    // Only the begin tag and the MOD_PAR word are removed, so quotes around the
                    // comment remain part of the stored text.
                    comment = items[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace(ASAP2_KEYWORDS.MOD_PAR.ToString(), string.Empty).Trim();
                    if (string.IsNullOrWhiteSpace(comment))
                        throw new XCPException("Invalid mod par comment!", ASAP2_KEYWORDS.MOD_PAR, "ParseModPar");

                    modpar = new ModPar(comment);
                    break;
                }
                else
                {
                    sb.AppendLine(value);
                }
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid Mod Par!", ASAP2_KEYWORDS.MOD_PAR, "ParseModPar");

            // modpar is set only on the break path, which itself throws on bad input, so this is a
            // further guard for the same rule.
            if (modpar == null)
                throw new XCPException("Invalid Mod Par!", ASAP2_KEYWORDS.MOD_PAR, "ParseModPar");

            int int32;
            do
            {
                CheckCancellation(cancellationToken);

                // Each line, including the one carried over from the header loop, is checked for
                // its keyword; the block closes when MOD_PAR is seen again.
                if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.MOD_PAR)
                    break;

                switch (keyword)
                {
                    case ASAP2_KEYWORDS.VERSION:
                        // Text fields are split while keeping quoted runs whole, so a quoted value
                        // with spaces counts as one token; exactly the keyword plus one value is
                        // required.
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid VERSION in MOD_PAR.", ASAP2_KEYWORDS.VERSION, "ParseModPar");

                        // TrimStart and TrimEnd remove every leading and trailing quote character,
                        // not just one pair.
                        modpar.Version = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.EPK:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid EPK in MOD_PAR.", ASAP2_KEYWORDS.EPK, "ParseModPar");

                        modpar.EPK = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.SUPPLIER:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid SUPPLIER in MOD_PAR.", ASAP2_KEYWORDS.SUPPLIER, "ParseModPar");

                        modpar.Supplier = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.CUSTOMER:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid CUSTOMER in MOD_PAR.", ASAP2_KEYWORDS.CUSTOMER, "ParseModPar");

                        modpar.Customer = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.CUSTOMER_NO:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid CUSTOMER_NO in MOD_PAR.", ASAP2_KEYWORDS.CUSTOMER_NO, "ParseModPar");

                        modpar.CustomerNumber = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.USER:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid USER in MOD_PAR.", ASAP2_KEYWORDS.USER, "ParseModPar");

                        modpar.User = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.PHONE_NO:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid PHONE_NO in MOD_PAR.", ASAP2_KEYWORDS.PHONE_NO, "ParseModPar");

                        modpar.PhoneNumber = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.ECU:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid ECU in MOD_PAR.", ASAP2_KEYWORDS.ECU, "ParseModPar");

                        modpar.ECU = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.CPU_TYPE:
                        items = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2)
                            throw new XCPException("Invalid CPU_TYPE in MOD_PAR.", ASAP2_KEYWORDS.CPU_TYPE, "ParseModPar");

                        modpar.CPU = items[1].TrimStart('\"').TrimEnd('\"');
                        break;
                    case ASAP2_KEYWORDS.ADDR_EPK:
                        // Numeric fields use a plain whitespace split and must parse as int
                        // through TryParseIntHexDec.
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseIntHexDec(items[1], out int32))
                            throw new XCPException("Invalid ADDR_EPK in MOD_PAR.", ASAP2_KEYWORDS.ADDR_EPK, "ParseModPar");

                        modpar.AddressEPK = int32;
                        break;
                    case ASAP2_KEYWORDS.NO_OF_INTERFACES:
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseIntHexDec(items[1], out int32))
                            throw new XCPException("Invalid NO_OF_INTERFACES in MOD_PAR.", ASAP2_KEYWORDS.NO_OF_INTERFACES, "ParseModPar");

                        modpar.NumberOfInterfaces = int32;
                        break;
                    case ASAP2_KEYWORDS.ECU_CALIBRATION_OFFSET:
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 2 || !TryParseIntHexDec(items[1], out int32))
                            throw new XCPException("Invalid ECU_CALIBRATION_OFFSET in MOD_PAR.", ASAP2_KEYWORDS.ECU_CALIBRATION_OFFSET, "ParseModPar");

                        modpar.ECUCalibrationOffset = int32;
                        break;
                    // These keywords are accepted without reading any data; the lines that follow
                    // them pass through this loop like any other line.
                    case ASAP2_KEYWORDS.CALIBRATION_METHOD:
                        break;
                    case ASAP2_KEYWORDS.MEMORY_LAYOUT:
                        break;
                    case ASAP2_KEYWORDS.MEMORY_SEGMENT:
                        MemorySegment tval;
                        // ParseMemorySegment reads the nested block from the same reader, and each
                        // segment is appended in the order it appears.
                        ParseMemorySegment(value, ref reader, out tval, cancellationToken);
                        modpar.MemorySegments.Add(tval);
                        break;
                    case ASAP2_KEYWORDS.SYSTEM_CONSTANT:
                        // SYSTEM_CONSTANT uses a plain whitespace split, so name and value must
                        // each be a single token. A quoted name or value containing spaces
                        // produces more than three items and is rejected.
                        items = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (items == null || items.Length != 3)
                            throw new XCPException("Invalid SYSTEM_CONSTANT in MOD_PAR.", ASAP2_KEYWORDS.SYSTEM_CONSTANT, "ParseModPar");

                        string name = items[1].TrimStart('\"').TrimEnd('\"');
                        string val = items[2].TrimStart('\"').TrimEnd('\"');
                        // Quotes are stripped before this test, so an empty quoted name or value
                        // is rejected.
                        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(val))
                            throw new XCPException("Invalid SYSTEM_CONSTANT in MOD_PAR.", ASAP2_KEYWORDS.SYSTEM_CONSTANT, "ParseModPar");

                        modpar.SystemConstants.Add(new SystemConstant(name, val));
                        break;
                }


                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The object is stored whether the loop closed on MOD_PAR or ran out of lines; unlike
            // the header phase, reaching the end of the stream here does not throw.
            asapdevice.ModParameters = modpar;
        }

        /// <summary>
        /// Parses the header of a MEMORY_LAYOUT block into memLayout and then skips its body.
        /// memLayout stays null when the start line is empty or an end tag; otherwise it is either
        /// set or an exception is thrown.
        /// </summary>
        internal static void ParseMemoryLayout(string value, ref A2LStreamReader reader, out MemoryLayout? memLayout, CancellationToken cancellationToken)
        {
            // Assigned first so that the early return leaves the out parameter as null.
            memLayout = null;
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                return; //nothing to parse!
            ClearComments(ref value);
            string[] items;

            int address, size;
            int offset1, offset2, offset3, offset4, offset5;
            PROGRAM_TYPE program_type;
            ASAP2_KEYWORDS keyword;
            StringBuilder sb = new StringBuilder(value);
            do
            {
                value = reader.ReadLine();
                ClearComments(ref value);

                CheckCancellation(cancellationToken);

                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_LAYOUT) ||
                    (GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MEMORY_LAYOUT))
                {
                    //gather MEMORY_LAYOUT definition
                    items = sb.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Each value must be on its own line. Eight non-empty header lines are
                    // required: the first holds the program type, then address, size and five
                    // offsets.
                    if (items == null || items.Length != 8)
                        throw new XCPException("Invalid memory layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    // The program type sits on the begin line after the tag and keyword, and it
                    // must match a PROGRAM_TYPE member name or number.
                    value = items[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace(ASAP2_KEYWORDS.MEMORY_LAYOUT.ToString(), string.Empty).Trim();
                    if (!Enum.TryParse<PROGRAM_TYPE>(value, out program_type))
                        throw new XCPException("Invalid memory layout program type!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    // The remaining seven lines are read in fixed order: address, size, then
                    // offsets 1 to 5, each trimmed and parsed as int.
                    if (!TryParseIntHexDec(items[1].Trim(), out address))
                        throw new XCPException("Invalid memory layout address!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[2].Trim(), out size))
                        throw new XCPException("Invalid memory layout size!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[3].Trim(), out offset1))
                        throw new XCPException("Invalid memory layout offset (1)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[4].Trim(), out offset2))
                        throw new XCPException("Invalid memory layout offset (2)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[5].Trim(), out offset3))
                        throw new XCPException("Invalid memory layout offset (3)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[6].Trim(), out offset4))
                        throw new XCPException("Invalid memory layout offset (4)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    if (!TryParseIntHexDec(items[7].Trim(), out offset5))
                        throw new XCPException("Invalid memory layout offset (5)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

                    // The five offsets are passed as one array in their source order.
                    memLayout = new MemoryLayout(program_type, address, size, new int[] { offset1, offset2, offset3, offset4, offset5 });
                    break;
                }
                else
                {
                    sb.AppendLine(value);
                }
            } while (!reader.EndOfStream);

            // Running out of input during the header throws, including when its terminating line
            // was the last one.
            if (reader.EndOfStream)
                throw new XCPException("Invalid Memory Layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

            // memLayout is set only on the break path, so this is a further guard for the same
            // condition.
            if (!memLayout.HasValue)
                throw new XCPException("Invalid Memory Layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, "ParseMemoryLayout");

            do
            {
                CheckCancellation(cancellationToken);

                // The body is only scanned for the closing MEMORY_LAYOUT keyword; no line here
                // changes memLayout.
                if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.MEMORY_LAYOUT)
                    break;

                switch (keyword)
                {
                    // IF_DATA is matched but its content is not read, so this loop passes over its
                    // inner lines one by one.
                    case ASAP2_KEYWORDS.IF_DATA:
                        //ignore for the moment!
                        break;
                }

                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);
        }
    }
}
