/*
 * Reads the XCP parts of an A2L file from one shared StreamReader and turns them into model
 * objects: the MOD_COMMON header, the IF_DATA XCP and XCPPLUS blocks, and the PROTOCOL_LAYER and
 * DAQ blocks nested inside them. Each block parser takes the line that opened its block and then
 * reads further lines itself, so nested parsers move the same reader forward and their caller
 * continues after whatever they consumed. The PROTOCOL_LAYER and DAQ parsers, and the header of
 * MOD_COMMON, work in two loops. The first loop gathers positional lines until a line with another
 * keyword or the closing tag, and checks and parses them. The second loop handles the optional
 * keyword lines until the closing tag. Every pass calls CheckCancellation so a BackgroundWorker
 * can stop a long parse, and running out of input inside any block raises an XCPException.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;

#endregion Using

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        #region Parsing methods
        /// <summary>
        /// Parses the IF_DATA MOD_COMMON from A2L file.
        /// </summary>
        /// <param name="value">The curent A2L line.</param>
        /// <param name="reader">The A2L file reader.</param>
        /// <param name="modcom">The MOD_COMMON.</param>
        /// <param name="worker">The background worker thread.</param>
        public static void ParseModCommon(string value, ref StreamReader reader, out ModCom modcom, 
            ref BackgroundWorker worker)
        {
            // The opening line is the first text of the comment buffer below, so it must hold
            // something and must not itself be a closing tag.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON,
                    "ParseModCommon");

            // ClearComments is applied to every line before it is used; here it runs on the
            // opening line before that line seeds the buffer.
            ClearComments(ref value);

            /* ********************************************************************************************************
             * A2L file format description
             * ********************************************************************************************************
             * A2ML:PROTOCOL_LAYER:
             * /begin MOD_COMMON [COMMENT] ECU_CALIBRATION_METHOD ...
             * SRecordLayout value
             * [S_REC_LAYOUT value]
             * [DEPOSIT [ABSOLUTE | DIFFERENCE | MODE]]
             * [BYTE_ORDER [MSB_LAST | MSB_FIRST | MSB_FIRST_WORD_BIG_ENDIAN | MSB_FIRST_WORD_LITTLE_ENDIAN] ]
             * [DATA_SIZE 8 | 16 | 32 | 64]
             * [ALIGNMENT_BYTE 0 | 1 | 2 | 4 | 8]
             * [ALIGNMENT_WORD 0 | 1 | 2 | 4 ]
             * [ALIGNMENT_LONG 0 | 1 | 2 | 4 | 8]
             * [ALIGNMENT_FLOAT32_IEEE 0 | 1 | 2 | 4 | 8]
             * [ALIGNMENT_FLOAT64_IEEE 0 | 1 | 2 | 4 | 8]
             * /end MOD_COMMON
             * ********************************************************************************************************/

            string line;
            // split is reused: first for the newline split of the gathered header, then for the
            // whitespace split of each option line.
            string[] split;
            ASAP2_KEYWORDS keyword;
            // The buffer starts with the opening line, so a comment written on the same line as
            // the begin tag is part of the gathered header; later header lines are added with
            // AppendLine, one per line.
            StringBuilder stringtoparse = new StringBuilder(value);
            // Every integer option is parsed into intvalue, and each case overwrites it before
            // storing it.
            int intvalue;
            // Assigning modcom here gives it a value on every path the compiler can see, so the
            // option loop may write to it; the object is replaced once the comment text is known.
            modcom = new ModCom();

            // Header loop: every line up to the first one that carries another ASAP2 keyword, or
            // the MOD_COMMON closing tag, counts as comment text.
            do
            {
                // Checked once per line, so a cancel request takes effect between lines, not in
                // the middle of one.
                CheckCancellation(ref worker);

                // The next line is read before anything is tested, so the opening line already in
                // the buffer is never checked against the end conditions.
                value = reader.ReadLine();
                ClearComments(ref value);

                // Either the MOD_COMMON end tag or any other keyword (for example an S_REC_LAYOUT
                // line) closes the header. The line that closed it stays in value and is the first
                // line the option loop below handles.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MOD_COMMON)
                    || (GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MOD_COMMON))
                {
                    // Begin and end tag text is taken out of the gathered lines so that only the
                    // keyword and the comment are left.
                    line = stringtoparse.ToString().Replace(XCPHelper.A2L_BEGIN_TAG, string.Empty)
                        .Replace(XCPHelper.A2L_END_TAG, string.Empty).Trim();
                    // RemoveKeyword drops the MOD_COMMON word from the remaining text, leaving
                    // only the comment.
                    RemoveKeyword(ASAP2_KEYWORDS.MOD_COMMON, ref line);

                    // Splitting on line breaks with RemoveEmptyEntries means each non-empty header
                    // line gives one entry.
                    split = line.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly one entry must remain. A header with no comment gives zero entries,
                    // and a comment spread over two lines gives two, and both cases make the block
                    // invalid.
                    if (split == null || split.Length != 1)
                        throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON,
                            "ParseModCommon");

                    // The entry is trimmed because it keeps the spaces of its original line; a
                    // remainder made only of spaces is rejected next.
                    line = split[0].Trim();
                    if (string.IsNullOrWhiteSpace(line))
                        throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON,
                            "ParseModCommon");

                    // Save as comment.
                    modcom = new ModCom(line);
                    // The break leaves value holding the line that ended the header, which is the
                    // line the option loop starts from.
                    break;
                }
                else
                    stringtoparse.AppendLine(value);
            } while (!reader.EndOfStream);

            // The loop also ends when the input runs out with no terminating line, and that is an
            // error. The test is also true when the terminating line was the last line of the
            // file, so at least one more line must follow it.
            if (reader.EndOfStream)
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON,
                    "ParseModCommon");

            // Parse variables.
            do
            {
                // Cancellation is checked again for each option line.
                CheckCancellation(ref worker);

                // The option loop stops at the first line that GetASAP2Keyword reports as
                // MOD_COMMON.
                if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.MOD_COMMON)
                    break;

                // Keywords without a case fall through the switch, and the line is skipped.
                switch (keyword)
                {
                    // Each option line must split on whitespace into exactly the keyword and one
                    // value. For example "S_REC_LAYOUT STD" sets SRecordLayout to "STD", while a
                    // third token makes the line invalid.
                    case ASAP2_KEYWORDS.S_REC_LAYOUT:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || string.IsNullOrWhiteSpace(split[1].Trim()))
                            throw new XCPException("Invalid S_REC_LAYOUT in MOD_COMMON!",
                                ASAP2_KEYWORDS.S_REC_LAYOUT, "ParseModCommon");

                        modcom.SRecordLayout = split[1].Trim();
                        break;

                    // The token is read with the Enum.TryParse overload that has no ignoreCase
                    // argument, so it must match a DEPOSIT member name exactly, letter case
                    // included. That overload also accepts a numeric string.
                    case ASAP2_KEYWORDS.DEPOSIT:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        DEPOSIT result;
                        if (split == null || split.Length != 2 || !Enum.TryParse<DEPOSIT>(split[1], out result))
                            throw new XCPException("Invalid DEPOSIT in MOD_COMMON!",
                                ASAP2_KEYWORDS.DEPOSIT, "ParseModCommon");

                        // A repeated DEPOSIT line overwrites the earlier value; the last one in
                        // the block wins.
                        modcom.Deposit = result;
                        break;

                    // Same two-token rule and case-sensitive enum match as DEPOSIT, against the
                    // BYTE_ORDER members.
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        BYTE_ORDER byte_order;
                        if (split == null || split.Length != 2 || !Enum.TryParse<BYTE_ORDER>(split[1], out byte_order))
                            throw new XCPException("Invalid BYTE_ORDER in MOD_COMMON!",
                                ASAP2_KEYWORDS.BYTE_ORDER, "ParseModCommon");

                        modcom.ByteOrder = byte_order;
                        break;

                    // The value goes through TryParseIntHexDec and is stored as parsed; nothing
                    // here limits it to the sizes listed in the format description above.
                    case ASAP2_KEYWORDS.DATA_SIZE:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid DATA_SIZE in MOD_COMMON!",
                                ASAP2_KEYWORDS.RESERVED, "ParseModCommon");

                        modcom.DataSize = intvalue;
                        break;

                    // Alignment values are parsed the same way and stored without a range check.
                    // For example "ALIGNMENT_BYTE 1" sets AlignmentByte to 1.
                    case ASAP2_KEYWORDS.ALIGNMENT_BYTE:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid ALIGNMENT_BYTE in MOD_COMMON!",
                                ASAP2_KEYWORDS.ALIGNMENT_BYTE, "ParseModCommon");

                        modcom.AlignmentByte = intvalue;
                        break;

                    // Same two-token parse as ALIGNMENT_BYTE, stored in AlignmentWord.
                    case ASAP2_KEYWORDS.ALIGNMENT_WORD:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid ALIGNMENT_WORD in MOD_COMMON!",
                                ASAP2_KEYWORDS.ALIGNMENT_WORD, "ParseModCommon");

                        modcom.AlignmentWord = intvalue;
                        break;

                    // Same two-token parse, stored in AlignmentLong.
                    case ASAP2_KEYWORDS.ALIGNMENT_LONG:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid ALIGNMENT_LONG in MOD_COMMON!",
                                ASAP2_KEYWORDS.ALIGNMENT_LONG, "ParseModCommon");

                        modcom.AlignmentLong = intvalue;
                        break;

                    // Same two-token parse, stored in AlignmentFloat32IEEE.
                    case ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid ALIGNMENT_FLOAT32_IEEE in MOD_COMMON!",
                                ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE, "ParseModCommon");

                        modcom.AlignmentFloat32IEEE = intvalue;
                        break;

                    // Same two-token parse, stored in AlignmentFloat64IEEE.
                    case ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE:
                        split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (split == null || split.Length != 2 || !TryParseIntHexDec(split[1].Trim(), out intvalue))
                            throw new XCPException("Invalid ALIGNMENT_FLOAT64_IEEE in MOD_COMMON!",
                                ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE, "ParseModCommon");

                        modcom.AlignmentFloat64IEEE = intvalue;
                        break;
                }

                // This loop reads the next line only after the current one has been handled, the
                // opposite order to the header loop. That is why the line carried over from the
                // header loop is handled first.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The same end-of-input rule as after the header loop: a block that is not closed
            // before the stream ends, or whose closing line is the file's last line, is rejected.
            if (reader.EndOfStream)
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON,
                    "ParseModCommon");
        }

        /// <summary>
        /// Parses the IF_DATA XCP from A2L file.
        /// </summary>
        /// <param name="value">The curent A2L line.</param>
        /// <param name="reader">The A2L file reader.</param>
        /// <param name="asapdevice">The ASAP device object graph.</param>
        /// <param name="worker">The background worker thread.</param>
        public static void ParseXCPCommon(ref string value, ref StreamReader reader, ref ASAPDevice asapdevice,
            ref BackgroundWorker worker)
        {
            // value is passed by reference, so this cleanup changes the caller's string. When the
            // method returns, the caller's value holds the last line read here.
            ClearComments(ref value);

            // The caller must pass the line that opens IF_DATA; an empty line or a closing tag
            // cannot start the block.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPCommon");

            /* ********************************************************************************************************
             * A2L file format description
             * ********************************************************************************************************
             * A2ML:PROTOCOL_LAYER:
             * /begin IF_DATA XCP
             * PROTOCOL_LAYER ... locking out what
             * /begin PROTOCOL_LAYER
             * ...
             * /end PROTOCOL_LAYER
             * /end IF_DATA
             * ********************************************************************************************************/


            A2ML_KEYWORDS keyword;
            // The PROTOCOL_LAYER and DAQ results are collected while the block is scanned and must
            // both be present once it ends.
            ProtocolLayer pl = null;
            DAQ daq = null;
            // These receive the transport blocks. Each one is handed to asapdevice as soon as it
            // is parsed, not at the end.
            XCPOnCAN xcponcan = null;
            XCPOnTcpIp xcpontcpip = null;

            // PAG and PGM are optional, so they are nullable and go into XCPCommon unchanged, null
            // included.
            Pag? pag = null;
            Pgm? pgm = null;

            // The first pass works on the incoming line and each later pass on a newly read line.
            // Nested parsers read more lines from the same reader in between.
            do
            {
                CheckCancellation(ref worker);

                // The end of IF_DATA is tested before any dispatch, so the closing line never
                // reaches the switch.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                    break;

                // Only a line that both carries an A2ML keyword and opens a block is dispatched. A
                // bare keyword line is skipped at this level.
                if (GetA2MLKeyword(ref value, out keyword) && IsBeginTag(ref value))
                {
                    // Each case hands the current line to a sub-parser that reads the rest of that
                    // block from reader; afterwards this loop reads the line after whatever the
                    // sub-parser consumed.
                    switch (keyword)
                    {
                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            // If a second PROTOCOL_LAYER block appears, the second result replaces
                            // the first in pl.
                            ParseProtocolLayer(value, ref reader, out pl, ref worker);
                            break;

                        case A2ML_KEYWORDS.DAQ:
                            // DAQ works the same way: a later DAQ block overwrites daq.
                            ParseDAQ(value, ref reader, out daq, ref worker);
                            break;

                        case A2ML_KEYWORDS.PAG:
                            // The PAG result goes into the nullable pag and is kept only if the
                            // block ends normally.
                            ParsePag(value, ref reader, out pag, ref worker);
                            break;

                        case A2ML_KEYWORDS.DAQ_EVENT:
                            // Any DAQ_EVENT block that opens at this level fails the whole IF_DATA
                            // parse.
                            throw new XCPException("DAQ_EVENT currently not implemented!",
                                A2ML_KEYWORDS.DAQ_EVENT, "ParseXCPCommon");

                        case A2ML_KEYWORDS.PGM:
                            // The PGM result is handled like PAG.
                            ParsePgm(value, ref reader, out pgm, ref worker);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_CAN:
                            // Each XCP_ON_CAN block adds one entry to the device right away.
                            // Several such blocks give several entries, and they stay on the
                            // device even if a later check throws.
                            ParseXCPOnCAN(value, ref reader, out xcponcan, ref worker);
                            asapdevice.AddXCPOnCAN(xcponcan);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_TCP_IP:
                            // TCP/IP blocks are added to the device the same way, one entry per
                            // block.
                            ParseXcpOnTcpIp(value, out xcpontcpip, ref reader, ref worker);
                            asapdevice.AddXCPOnTcpIp(xcpontcpip);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_UDP_IP:
                            // ParseXcpOnUdpIp has no output argument, so this method attaches
                            // nothing from the UDP block to the device.
                            ParseXcpOnUdpIp(value, ref reader, ref worker);
                            break;

                        // These blocks are not parsed as a unit. The loop keeps reading their
                        // inner lines one by one, and only an inner line that opens a block named
                        // in the cases above would be dispatched.
                        case A2ML_KEYWORDS.STIM:
                        case A2ML_KEYWORDS.TIMESTAMP_SUPPORTED:
                        case A2ML_KEYWORDS.EVENT:
                        case A2ML_KEYWORDS.SECTOR:
                        default:
                            break;
                    }
                }

                // ClearComments is applied to the new line before any keyword test on the next
                // pass.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Running out of input before the IF_DATA end tag is an error. This also applies when
            // that end tag is the file's last line, because EndOfStream is then already true.
            if (reader.EndOfStream)
                throw new XCPException("Invalid IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPCommon");

            // PROTOCOL_LAYER is required; without it the block is rejected even though transport
            // entries may already have been added to the device.
            if (pl == null)
                throw new XCPException("Invalid or undefined PROTOCOL_LAYER in IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPCommon");

            // DAQ is required for the same reason as PROTOCOL_LAYER.
            if (daq == null)
                throw new XCPException("Invalid or undefined DAQ in IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPCommon");

            // A new XCPCommon replaces whatever the device held before. PAG and PGM are set on it
            // afterwards because the constructor takes only the two required parts.
            asapdevice.XCPCommon = new XCPCommon(pl, daq);
            asapdevice.XCPCommon.Pag = pag;
            asapdevice.XCPCommon.Pgm = pgm;
        }

        /// <summary>
        /// Parses the IF_DATA XCPPLUS from A2L file.
        /// </summary>
        /// <param name="value">The curent A2L line.</param>
        /// <param name="reader">The A2L file reader.</param>
        /// <param name="asapdevice">The ASAP device object graph.</param>
        /// <param name="worker">The background worker thread.</param>
        public static void ParseXCPPlus(ref string value, ref StreamReader reader, ref ASAPDevice asapdevice,
            ref BackgroundWorker worker)
        {
            // Apart from its error messages, this method runs the same loop as ParseXCPCommon. It
            // writes the same asapdevice.XCPCommon property, so when a file has both blocks, the
            // one parsed last decides the result.
            ClearComments(ref value);

            // The opening IF_DATA line must be present and must not be a closing tag.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPPlus");

            /* ********************************************************************************************************
             * A2L file format description
             * ********************************************************************************************************
             * A2ML:PROTOCOL_LAYER:
             * /begin IF_DATA XCPPLUS
             * PROTOCOL_LAYER ... locking out what
             * /begin PROTOCOL_LAYER
             * ...
             * /end PROTOCOL_LAYER
             * /end IF_DATA
             * ********************************************************************************************************/

            A2ML_KEYWORDS keyword;
            // As in ParseXCPCommon, pl and daq must be set by the end of the block, while pag and
            // pgm may stay null.
            ProtocolLayer pl = null;
            DAQ daq = null;
            XCPOnCAN xcponcan = null;
            XCPOnTcpIp xcpontcpip = null;

            Pag? pag = null;
            Pgm? pgm = null;

            // The first pass handles the incoming line, then one new line per pass, and nested
            // parsers consume their blocks from the same reader.
            do
            {
                CheckCancellation(ref worker);

                // Testing for the end of IF_DATA first keeps the closing line out of the dispatch.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                    break;

                // Only lines that open a block with a known A2ML keyword are passed to a
                // sub-parser.
                if (GetA2MLKeyword(ref value, out keyword) && IsBeginTag(ref value))
                {
                    switch (keyword)
                    {
                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            ParseProtocolLayer(value, ref reader, out pl, ref worker);
                            break;

                        case A2ML_KEYWORDS.DAQ:
                            ParseDAQ(value, ref reader, out daq, ref worker);
                            break;

                        case A2ML_KEYWORDS.PAG:
                            ParsePag(value, ref reader, out pag, ref worker);
                            break;

                        case A2ML_KEYWORDS.DAQ_EVENT:
                            // As in ParseXCPCommon, DAQ_EVENT at this level stops the parse with
                            // an exception.
                            throw new XCPException("DAQ_EVENT currently not implemented!",
                                A2ML_KEYWORDS.DAQ_EVENT, "ParseXCPPlus");

                        case A2ML_KEYWORDS.PGM:
                            ParsePgm(value, ref reader, out pgm, ref worker);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_CAN:
                            ParseXCPOnCAN(value, ref reader, out xcponcan, ref worker);
                            // Transport blocks go into the device right away, one entry per block.
                            asapdevice.AddXCPOnCAN(xcponcan);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_TCP_IP:
                            ParseXcpOnTcpIp(value, out xcpontcpip, ref reader, ref worker);
                            asapdevice.AddXCPOnTcpIp(xcpontcpip);
                            break;

                        case A2ML_KEYWORDS.XCP_ON_UDP_IP:
                            // The UDP block is consumed, but no result from it is kept here.
                            ParseXcpOnUdpIp(value, ref reader, ref worker);
                            break;

                        // Unhandled blocks are walked line by line by this loop instead of being
                        // skipped as a unit.
                        case A2ML_KEYWORDS.STIM:
                        case A2ML_KEYWORDS.TIMESTAMP_SUPPORTED:
                        case A2ML_KEYWORDS.EVENT:
                        case A2ML_KEYWORDS.SECTOR:
                        default:
                            break;
                    }
                }

                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The stream must not end before the closing IF_DATA line, and at least one line must
            // follow that line.
            if (reader.EndOfStream)
                throw new XCPException("Invalid IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPPlus");

            // PROTOCOL_LAYER and DAQ are both required before an XCPCommon is built.
            if (pl == null)
                throw new XCPException("Invalid or undefined PROTOCOL_LAYER in IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPPlus");

            if (daq == null)
                throw new XCPException("Invalid or undefined DAQ in IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA,
                    "ParseXCPPlus");

            // This overwrites any XCPCommon stored earlier, including one from an IF_DATA XCP
            // block.
            asapdevice.XCPCommon = new XCPCommon(pl, daq);
            asapdevice.XCPCommon.Pag = pag;
            asapdevice.XCPCommon.Pgm = pgm;
        }

        /// <summary>
        /// Parses the A2ML PROTOCOL_LAYER from A2L file.
        /// </summary>
        /// <param name="value">The curent A2L line.</param>
        /// <param name="reader">The A2L file reader.</param>
        /// <param name="pl">The PROTOCOL_LAYER.</param>
        /// <param name="worker">The background worker thread.</param>
        private static void ParseProtocolLayer(string value, ref StreamReader reader, out ProtocolLayer pl,
            ref BackgroundWorker worker)
        {
            // value is a copy here, so this cleanup and later reads do not change the caller's
            // string. The caller goes on to read the line that follows whatever this method
            // consumed.
            ClearComments(ref value);

            // The line that opens PROTOCOL_LAYER is required; an empty line or an end tag cannot
            // start the block.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER,
                    "ParseProtocolLayer");

            /* ********************************************************************************************************
             * A2L file format description
             * ********************************************************************************************************
             * A2ML:PROTOCOL_LAYER:
             * /begin PROTOCOL_LAYER
             * UINT16 // XCP_PROTOCOL_LAYER_VERSION
             * UINT16 // T1 [ms]
             * UINT16 // T2 [ms]
             * UINT16 // T3 [ms]
             * UINT16 // T4 [ms]
             * UINT16 // T5 [ms]
             * UINT16 // T6 [ms]
             * UINT16 // T7 [ms]
             * UINT8 // MAX_CTO
             * UINT16 // MAX_DTO
             * BYTE_ORDER_ENUM // [msb_first | msb_last]
             * ADDRESS_GRANULARITY_ENUM // [byte | word | dword]
             * [OPTIONAL_CMD GET_COMM_MODE_ADDITIONAL_INFO]
             * [OPTIONAL_CMD WRITE_DAQ_MULTIPLE]
             * [OPTIONAL_CMD GET_DAQ_RESOLUTION_INFO]
             * [OPTIONAL_CMD GET_SEGMENT_INFO]
             * [OPTIONAL_CMD GET_PAGE_INFO]
             * [OPTIONAL_CMD SET_SEGMENT_MODE]
             * [OPTIONAL_CMD GET_SEGMENT_MODE]
             * [OPTIONAL_CMD COPY_PAGE]
             * [OPTIONAL_CMD SET_CAL_PAGE]
             * [OPTIONAL_CMD GET_CAL_PAGE]
             * [OPTIONAL_CMD GET_PGM_PROCESSOR_INFO]
             * [OPTIONAL_CMD GET_SECTOR_INFO]
             * [OPTIONAL_CMD START_STOP_DAQ_LIST]
             * [OPTIONAL_CMD START_STOP_SYNCH]
             * [OPTIONAL_CMD GET_DAQ_CLOCK_MULTICAST]
             * [OPTIONAL_CMD TIME_CORRELATION_PROPERTIES]
             * [COMMUNICATION_MODE_SUPPORTED [SLAVE] [MASTER BYTE INT8 BYTE INT8 ] ]
             * [SEED_AND_KEY_EXTERNAL_FUNCTION STRING]
             * [INTERLEAVED UINT8]
             * /end PROTOCOL_LAYER
             * 
             * A2ML PART (Extended [of XCP Protocol v1.1 ed4])
             *    in struct XCPplus {
             *       taggedstruct {
             *       "PROTOCOL_LAYER" struct {
             *         uint;		// XCP_PROTOCOL_LAYER_VERSION
             *         uint;		// T1 [ms]
             *         uint;		// T2 [ms]
             *         uint;		// T3 [ms]
             *         uint;		// T4 [ms]
             *         uint;		// T5 [ms]
             *         uint;		// T6 [ms]
             *         uint;		// T7 [ms]
             *         uint;		// T7 [ms]
             *         uchar;	        // MAX_CTO
             *         uint;	        // MAX_DTO
             *         enum {"BYTE_ORDER_BIG_ENDIAN", "BYTE_ORDER_LITTLE_ENDIAN"};	// BYTE_ORDER
             *         enum {"ADDRESS_GRANULARITY_BYTE", "ADDRESS_GRANULARITY_WORD", "ADDRESS_GRANULARITY_DWORD"};	// ADDRESS_GRANULARITY
             *         block "OPTIONAL_CMD" struct {
             *           enum {"GET_COMM_MODE_INFO", "GET_ID", "SET_REQUEST", "GET_SEED", "UNLOCK",
             *                 "SET_MTA", "UPLOAD", "SHORT_UPLOAD", "BUILD_CHECKSUM", "TRANSPORT_LAYER_CMD",
             *                 "USER_CMD", "DOWNLOAD", "DOWNLOAD_NEXT", "DOWNLOAD_MAX", "SHORT_DOWNLOAD",
             *                 "MODIFY_BITS", "SET_CAL_PAGE", "GET_CAL_PAGE", "GET_PAG_PROCESSOR_INFO",
             *                 "GET_SECTOR_INFO", "PROGRAM_PREPARE", "PROGRAM", "PROGRAM_RESET", "GET_PGM_PROCESSOR_INFO",
             *                 "PROGRAM_NEXT", "PROGRAM_MAX", "PROGRAM_VERIFY", "WRITE_DAQ_MULTIPLE", "READ_DAQ",
             *                 "GET_DAQ_CLOCK", "GET_DAQ_PROCESSOR_INFO", "GET_DAQ_RESOLUTION_INFO", "GET_DAQ_LIST_MODE",
             *                 "SET_DAQ_LIST_MODE", "START_STOP_DAQ_LIST", "START_STOP_SYNCH", "GET_DAQ_CLOCK_MULTICAST",
             *                 "WRITE_DAQ", "SET_DAQ_PTR", "GET_DAQ_EVENT_INFO", "FREE_DAQ",
             *                 "ALLOC_DAQ", "ALLOC_ODT", "ALLOC_ODT_ENTRY", "PROGRAM_6", "PROGRAM_RESET_7",
             *                 "GET_PGM_PROCESSOR_INFO_8", "GET_SECTOR_INFO_9", "PROGRAM_10", "PROGRAM_MAX_11",
             *                 "EXCHANGE_ID_12", "GET_DAQ_ID_13", "SET_DAQ_ID_14", "GET_SLAVE_ID_15", "GET_SEGMENT_INFO_19",
             *                 "GET_PAGE_INFO_20", "SET_SEGMENT_MODE_21", "GET_SEGMENT_MODE_22", "COPY_CAL_PAGE_23",
             *                 "CLEAR_DAQ_LIST_24", "GET_DAQ_LIST_INFO_25", "GET_DAQ_EVENT_INFO_26",
             *                 "USER_CMD_241", "USER_CMD_242", "USER_CMD_243", "USER_CMD_244", "USER_CMD_245", "USER_CMD_246",
             *                 "USER_CMD_247", "USER_CMD_248", "USER_CMD_249", "USER_CMD_250", "USER_CMD_251",
             *                 "USER_CMD_252", "USER_CMD_253", "USER_CMD_254", "USER_CMD_255"};  // XCP_OPTIONAL_COMMANDS_TAG
             *         };
             *         taggedstruct {
             *           block "COMMUNICATION_MODE_SUPPORTED" struct {
             *             taggedstruct {
             *               ("SLAVE" ;;K)
             *               block "MASTER" struct {
             *                 uchar;  // MAX_BS
             *                 char;   // MIN_SEPARATION_TIME
             *               };
             *             };
             *           };
             *         }*;
             *         taggedstruct {
             *           ("SEED_AND_KEY_EXTERNAL_FUNCTION" char[256]);  // function name
             *         };
             *         taggedstruct {
             *           ("INTERLEAVED" uchar);  // queuesize
             *         };
             *       } *;
             *    ****************** DAQ
             *       "DAQ" struct {
             *         enum {"STATIC", "DYNAMIC"}; /* static or freely configurable * /
             *         uint;      /* maximum number of DAQ lists - MAX_DAQ * /
             *       uint;      /* maximum number of event channels - MAX_EVENT_CHANNEL * /
             *       uchar;     /* minimum number of predefined DAQ Lists - MIN_DAQ * /
             *       enum { "OPTIMISATION_TYPE_DEFAULT", "OPTIMISATION_TYPE_ODT_TYPE_16", "OPTIMISATION_TYPE_ODT_TYPE_32", "OPTIMISATION_TYPE_ODT_TYPE_64",
             *               "OPTIMISATION_TYPE_ADDRESS_EXTENSION_ODT", "OPTIMISATION_TYPE_ADDRESS_EXTENSION_DAQ",
             *               "OPTIMISATION_TYPE_MAX_ENTRY_SIZE_ODT_8", "OPTIMISATION_TYPE_MAX_ENTRY_SIZE_ODT_64", // XCP_OPTIMISATION_TYPE
             *        };
             *       enum { "ADDRESS_EXTENSION_FREE", "ADDRESS_EXTENSION_ODT", "ADDRESS_EXTENSION_DAQ"}; // XCP_ADDRESS_EXTENSION_TYPE
             *       enum { "IDENTIFICATION_FIELD_TYPE_RELATIVE_ODT_ABSOLUTE_DAQ",
             *              "IDENTIFICATION_FIELD_TYPE_ABSOLUTE",
             *              "IDENTIFICATION_FIELD_TYPE_RELATIVE_BYTE_ABSOLUTE_DAQ",
             *              "IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD_ABSOLUTE_DAQ" }; // XCP_IDENTIFICATION_FIELD_TYPE
             *       enum { "GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE", "GRANULARITY_ODT_ENTRY_SIZE_DAQ_WORD",
             *              "GRANULARITY_ODT_ENTRY_SIZE_DAQ_DWORD", "GRANULARITY_ODT_ENTRY_SIZE_DAQ_DLONG" }; // XCP_GRANULARITY_ODT_ENTRY_SIZE_DAQ
             *       uchar;     /* maximum size of ODT entry - MAX_ODT_ENTRY_SIZE * /
             *       taggedstruct {
             *         "DAQ_LIST" struct {
             *           uint;   /* DAQ list number * /
             *           enum {"PREDEFINED", "EVENT_FIXED", "NO_ODT_AVAILABLE"}; /* XCP_DAQ_LIST_PROPERTY * /
             *           uint;   /* maximum number of first PID belonging to a lis * /
             *           uint;   /* maximum number of last PID belonging to a list * /
             *           uint;   /* maximum number of event channel - MAX_EVENT_CHANNEL * /
             *         };
             *       }*;
             *         enum { "NO_OVERLOAD_INDICATION", "OVERLOAD_INDICATION_PID", "OVERLOAD_INDICATION_EVENT", "OVERLOAD_INDICATION_GRAY_CODED"}; // XCP_OVERLOAD_INDICATION
             *         taggedstruct {
             *           // defined event channel * /
             *           "EVENT" struct{
             *             char[101]; // defines event channel name
             *             uint;   // defines short event channel name, used for A2L file identification
             *             uint;   // defines DAQ list number connected to this event, FFFF if none is connected
             *             uchar;  // event channel direction - DAQ = STIM = 0 * /
             *             uchar;  // minimum cycle time, 0=sporadic/unknown
             *             uchar;  // time_unit
             *             uchar;  // max Queue length * /
             *             uchar;  // priority * /
             *           };
             *         };
             *       } *;
             *  };
             * ********************************************************************************************************/

            A2ML_KEYWORDS keyword;
            // These locals receive the twelve positional fields. Their types fix the ranges that
            // can be stored: MAX_CTO is a byte (0 to 255) and MAX_DTO a ushort (0 to 65535).
            uint XcpProtocolLayerVersion;
            uint T1, T2, T3, T4, T5, T6, T7;
            byte MAX_CTO;
            ushort MAX_DTO;
            string[] split;
            PROTOCOL_LAYER_BYTE_ORDER byte_order;
            ADDRESS_GRANULARITY address_granularity;

            // Unlike MOD_COMMON, the buffer starts empty, and the opening line is appended on the
            // first pass of the loop.
            StringBuilder stringtoparse = new StringBuilder();
            // pl stays null until all twelve fields parse, so the option loop below only runs on a
            // fully built layer.
            pl = null;
            // Positional loop: the current line is tested first, then appended, then the next line
            // is read.
            do
            {
                CheckCancellation(ref worker);

                // Because && binds tighter than ||, the test means "a keyword other than
                // PROTOCOL_LAYER" or "the PROTOCOL_LAYER end tag". The opening line, whose keyword
                // is PROTOCOL_LAYER, is therefore appended rather than ending the loop.
                if (GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.PROTOCOL_LAYER
                    || IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PROTOCOL_LAYER))
                {
                    // The gathered text holds the opening line followed by each positional line.
                    string line = stringtoparse.ToString();
                    // The PROTOCOL_LAYER word is removed so that it does not count as one of the
                    // positional entries.
                    RemoveKeyword(A2ML_KEYWORDS.PROTOCOL_LAYER, ref line);

                    // After the tags are removed and the text is trimmed, splitting on line breaks
                    // yields one entry per line that still has text.
                    split = line.Replace(XCPHelper.A2L_BEGIN_TAG, string.Empty)
                        .Replace(XCPHelper.A2L_END_TAG, string.Empty).Trim().Split(NEWLINE_DELIMITERS,
                        StringSplitOptions.RemoveEmptyEntries);
                    // RemoveEmptyEntries runs on the array after the split, before the entries are
                    // counted.
                    RemoveEmptyEntries(ref split);
                    // There must be exactly twelve entries, in this order: version, T1 to T7,
                    // MAX_CTO, MAX_DTO, byte order and address granularity, each on its own line.
                    // Two values on one line give eleven entries, and the block is rejected.
                    if (split == null || split.Length != 12)
                        throw new XCPException("Invalid PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // The protocol layer version is the first entry and is read with the same
                    // helper as the timeouts.
                    if (!TryParseUIntHexDec(split[0].Trim(), out XcpProtocolLayerVersion))
                        throw new XCPException("Invalid XCP protocol version in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // The timeouts go through the hex-or-decimal helper, so a hex timeout such as
                    // 0x1F4 is accepted as well as 500.
                    if (!TryParseUIntHexDec(split[1].Trim(), out T1))
                        throw new XCPException("Invalid XCP Timeout1 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // T2 to T7 follow in entries 2 to 7; each one is checked separately so that
                    // the error names the failing timeout.
                    if (!TryParseUIntHexDec(split[2].Trim(), out T2))
                        throw new XCPException("Invalid XCP Timeout2 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    if (!TryParseUIntHexDec(split[3].Trim(), out T3))
                        throw new XCPException("Invalid XCP Timeout3 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    if (!TryParseUIntHexDec(split[4].Trim(), out T4))
                        throw new XCPException("Invalid XCP Timeout4 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    if (!TryParseUIntHexDec(split[5].Trim(), out T5))
                        throw new XCPException("Invalid XCP Timeout5 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    if (!TryParseUIntHexDec(split[6].Trim(), out T6))
                        throw new XCPException("Invalid XCP Timeout6 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    if (!TryParseUIntHexDec(split[7].Trim(), out T7))
                        throw new XCPException("Invalid XCP Timeout7 in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // MAX_CTO is parsed into a byte, so its value is held within 0 to 255.
                    if (!TryParseByteHexDec(split[8].Trim(), out MAX_CTO))
                        throw new XCPException("Invalid XCP MAX_CTO in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // MAX_DTO is parsed into a ushort, so its value is held within 0 to 65535.
                    if (!TryParseUShortHexDec(split[9].Trim(), out MAX_DTO))
                        throw new XCPException("Invalid XCP MAX_DTO in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // The byte order token must match a PROTOCOL_LAYER_BYTE_ORDER member name
                    // exactly, letter case included, because the overload without ignoreCase is
                    // used.
                    if (!Enum.TryParse<PROTOCOL_LAYER_BYTE_ORDER>(split[10].Trim(), out byte_order))
                        throw new XCPException("Invalid XCP BYTE_ORDER in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // The address granularity follows the same exact-name rule, against the
                    // ADDRESS_GRANULARITY members.
                    if (!Enum.TryParse<ADDRESS_GRANULARITY>(split[11].Trim(), out address_granularity))
                        throw new XCPException("Invalid XCP ADDRESS_GRANULARITY in PROTOCOL_LAYER!",
                            A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

                    // The layer is built only once every field has parsed; the option loop below
                    // writes into it.
                    pl = new ProtocolLayer(XcpProtocolLayerVersion, T1, T2, T3, T4, T5, T6, T7, MAX_CTO, MAX_DTO,
                        byte_order, address_granularity);
                    // value now holds the line that ended the positional part, for example the
                    // first OPTIONAL_CMD line, and the option loop handles that line first.
                    break;
                }
                else
                    stringtoparse.AppendLine(value);

                // The next line is read only for lines that were appended, so the line that ends
                // the positional part is not lost.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Reaching the end of the input here is an error, even when the loop broke on the
            // file's last line.
            if (reader.EndOfStream)
                throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER,
                    "ParseProtocolLayer");

            // commsup holds the most recent COMMUNICATION_MODE_SUPPORTED object, so that later
            // SLAVE and MASTER lines can set its flags. It stays null until such a line is seen.
            CommunicationModeSupported commsup = null;

            // Option loop: it runs until the PROTOCOL_LAYER end tag, and every keyword line inside
            // is handled on its own.
            do
            {
                CheckCancellation(ref worker);

                // The end tag is tested before keyword dispatch, so the closing line is not parsed
                // as an option.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PROTOCOL_LAYER))
                    break;

                // Lines without a recognised keyword, and keywords without a case, are skipped.
                if (GetA2MLKeyword(ref value, out keyword))
                    switch (keyword)
                    {
                        case A2ML_KEYWORDS.OPTIONAL_CMD:
                            // For example "OPTIONAL_CMD GET_SEED" splits into two tokens, and the
                            // second must name an XCP_COMMANDS member exactly.
                            split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            XCP_COMMANDS result;
                            if (split == null || split.Length != 2 || !Enum.TryParse<XCP_COMMANDS>(split[1].Trim(),
                                out result))
                                throw new XCPException("Invalid OPTIONAL_CMD in PROTOCOL_LAYER!",
                                    A2ML_KEYWORDS.OPTIONAL_CMD, "ParseProtocolLayer");

                            // Each OPTIONAL_CMD line adds one command to the layer's list, in the
                            // order the lines appear.
                            pl.OptionalSupportedCommands.Add(result);
                            break;

                        case A2ML_KEYWORDS.COMMUNICATION_MODE_SUPPORTED:
                            // Every occurrence creates a fresh object with both block modes off
                            // and replaces any earlier one on the layer.
                            commsup = new CommunicationModeSupported(false, false);
                            pl.CommunicationModeSupported = commsup;
                            break;

                        case A2ML_KEYWORDS.SLAVE:
                            // SLAVE is only valid after a COMMUNICATION_MODE_SUPPORTED line in the
                            // same block, because it sets a flag on that object.
                            if (commsup == null)
                                throw new XCPException("Invalid SLAVE in IF_DATA XCP!",
                                    A2ML_KEYWORDS.SLAVE, "ParseIfDataXCP");

                            commsup.IsSlaveBlockModeSupported = true;
                            break;

                        case A2ML_KEYWORDS.MASTER:
                            // For example "MASTER 8 0" gives MaxBS = 8 and MinST = 0.
                            // byte.TryParse reads plain decimal only, so "0x08" or a negative
                            // separation time is rejected here, unlike the hex-or-decimal helpers
                            // used elsewhere.
                            split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte maxbs, minst;
                            // A MASTER line is also rejected if no COMMUNICATION_MODE_SUPPORTED
                            // line came before it in this block.
                            if (commsup == null || split == null || split.Length != 3
                                || !byte.TryParse(split[1].Trim(), out maxbs)
                                || !byte.TryParse(split[2].Trim(), out minst))
                                throw new XCPException("Invalid MASTER in IF_DATA XCP!",
                                    A2ML_KEYWORDS.MASTER, "ParseIfDataXCP");

                            // Master block mode is switched on only after both numbers have
                            // parsed, so a bad line leaves the earlier settings unchanged.
                            commsup.IsMasterBlockModeSupported = true;
                            commsup.MaxBS = maxbs;
                            commsup.MinST = minst;
                            break;

                        case A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION:
                            // The line must split into exactly two whitespace tokens, so a
                            // function name that contains a space gives three tokens and is
                            // rejected.
                            split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            if (split == null || split.Length != 2 || string.IsNullOrWhiteSpace(split[1]))
                                throw new XCPException("Invalid SEED AND KEY FUNCTION in IF_DATA XCP!",
                                    A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION, "ParseIfDataXCP");

                            // Double quotes are removed, so "\"KeyFunc\"" is stored as KeyFunc.
                            pl.SeedAndKeyExternalFunction = split[1].Replace("\"", string.Empty).Trim();
                            break;

                        case A2ML_KEYWORDS.INTERLEAVED:
                            // The queue size must fit a byte, since it is parsed with
                            // TryParseByteHexDec into a byte.
                            split = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte interleavedqueue;
                            if (split == null || split.Length != 2 || !TryParseByteHexDec(split[1].Trim(),
                                out interleavedqueue))
                                throw new XCPException("Invalid INTERLEAVED in IF_DATA XCP!",
                                    A2ML_KEYWORDS.INTERLEAVED, "ParseIfDataXCP");

                            pl.InterleavedQueueSize = interleavedqueue;
                            break;
                    }

                // Each pass ends by reading and cleaning the next line, so the loop moves forward
                // even on skipped lines.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The layer has to be closed before the input runs out, and at least one line must
            // follow the PROTOCOL_LAYER end tag.
            if (reader.EndOfStream)
                throw new XCPException("Invalid PROTOCOL_LAYER!"
                    , A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
        }

        /// <summary>
        /// Parses the A2ML DAQ from A2L file.
        /// </summary>
        /// <param name="value">The curent A2L line.</param>
        /// <param name="reader">The A2L file reader.</param>
        /// <param name="daq">The DAQ.</param>
        /// <param name="worker">The background worker thread.</param>
        private static void ParseDAQ(string value, ref StreamReader reader, out DAQ daq, ref BackgroundWorker worker)
        {
            // value is a copy of the caller's opening line; this method reads the rest of the DAQ
            // block from reader itself.
            ClearComments(ref value);

            // An empty line or a closing tag cannot open the DAQ block.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid DAQ!"
                    , A2ML_KEYWORDS.DAQ, "ParseDAQ");

            /* ********************************************************************************************************
             * A2L file format description
             * ********************************************************************************************************
             * A2ML:DAQ:
             *    "DAQ" struct {
             *      enum { "DYNAMIC", "STATIC" } /* static or freely configurable * /
             *      uint;       /* maximum number of DAQ lists - MAX_DAQ * /
             *      uint;       /* maximum number of event channels - MAX_EVENT_CHANNEL * /
             *      uchar;      /* minimum number of predefined DAQ Lists - MIN_DAQ * /
             *      enum {   /* XCP_OPTIMISATION_TYPE * /
             *        "OPTIMISATION_TYPE_DEFAULT",
             *        "OPTIMISATION_TYPE_ODT_TYPE_16",
             *        "OPTIMISATION_TYPE_ODT_TYPE_32",
             *        "OPTIMISATION_TYPE_ODT_TYPE_64",
             *        "OPTIMISATION_TYPE_ADDRESS_EXTENSION_ODT",
             *        "OPTIMISATION_TYPE_ADDRESS_EXTENSION_DAQ",
             *        "OPTIMISATION_TYPE_MAX_ENTRY_SIZE_ODT_8",
             *        "OPTIMISATION_TYPE_MAX_ENTRY_SIZE_ODT_64"
             *      };
             *      enum {    /* XCP_ADDRESS_EXTENSION_TYPE * /
             *        "ADDRESS_EXTENSION_FREE",
             *        "ADDRESS_EXTENSION_ODT",
             *        "ADDRESS_EXTENSION_DAQ"
             *      };
             *      enum {   /* XCP_IDENTIFICATION_FIELD_TYPE * /
             *        "IDENTIFICATION_FIELD_TYPE_RELATIVE_ODT_ABSOLUTE_DAQ",
             *        "IDENTIFICATION_FIELD_TYPE_ABSOLUTE",
             *        "IDENTIFICATION_FIELD_TYPE_RELATIVE_BYTE_ABSOLUTE_DAQ",
             *        "IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD_ABSOLUTE_DAQ"
             *      };
             *      enum {    /* XCP_GRANULARITY_ODT_ENTRY_SIZE_DAQ * /
             *        "GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE",
             *        "GRANULARITY_ODT_ENTRY_SIZE_DAQ_WORD",
             *        "GRANULARITY_ODT_ENTRY_SIZE_DAQ_DWORD",
             *        "GRANULARITY_ODT_ENTRY_SIZE_DAQ_DLONG"
             *      };
             *      uchar;      /* maximum size of ODT entry - MAX_ODT_ENTRY_SIZE_DAQ * /
             *      enum {    /* XCP_OVERLOAD_INDICATION * /
             *        "NO_OVERLOAD_INDICATION",
             *        "OVERLOAD_INDICATION_PID",
             *        "OVERLOAD_INDICATION_EVENT",
             *        "OVERLOAD_INDICATION_GRAY_CODED"
             *      };
             *    
             *    
             *      taggedstruct {
             *        (block "EVENT" struct {                                           /* defined event channel * /
             *          char[101];              /* event channel name * /
             *          uint;                   /* defines short event channel name, used for A2L file identification, 0x0-0xFF
             * /
             *          uint;                   /* number of DAQ list connected to this event - Read Only * /
             *          uchar;                  /* event channel direction - DAQ=1/STIM=0 * /
             *          uchar;                  /* minimum cycle time - 0=sporadic or unknown * /
             *          enum {                  /* time_unit * /
             *            "UNIT_1NS",
             *            "UNIT_10NS",
             *            "UNIT_100NS",
             *            "UNIT_1US",
             *            "UNIT_10US",
             *            "UNIT_100US",
             *            "UNIT_1MS",
             *            "UNIT_10MS",
             *            "UNIT_100MS",
             *            "UNIT_1S",
             *            "UNIT_1PS",
             *            "UNIT_10PS",
             *            "UNIT_100PS"
             *          };
             *          uchar;                  /* max Queue length - Read Only * /
             *          uchar;                  /* priority - Read Only * /
             *        } *;
             *      ) *;
             *    /* DAQ_LIST * /
             *      (block "DAQ_LIST" struct {
             *        uint;                     /* DAQ list number * /
             *        enum {                    /* XCP_DAQ_LIST_PROPERTY * /
             *          "PREDEFINED",
             *          "EVENT_FIXED",
             *          "NO_ODT_AVAILABLE"
             *        };
             *        uint;                     /* maximum number of first PID belonging to a list - Read Only * /
             *        uint;                     /* maximum number of last PID belonging to a list - Read Only * /
             *        uint;                     /* maximum number of event channels - Read Only * /
             *      } *;
             *      ) *;
             *    /* DAQ_EVENT * /
             *      taggedunion daq_eventtype {
             *        // Event Properties Header
             *        "DAQ_EVENT"  struct {
             *          enum { "VARIABLE", "FIXED" };	// DAQ event type
             *          uchar;		// max_daq_list
             *          taggedunion {
             *            "FIXED_EVENT_LIST"  taggedstruct {
             *              (block "EVENT" struct {
             *                  uint;		// event number
             *                  uchar;            // DAQ list number
             *              } *;)
             *            };
             *            "VARIABLE" block "EVENT" struct{};
             *          };
             *        };
             *        // TimeStamps Supported
             *        "TIMESTAMP_SUPPORTED" struct {
             *          enum {"UNIT_1NS", "UNIT_10NS", "UNIT_100NS", "UNIT_1US", "UNIT_10US", "UNIT_100US", "UNIT_1MS", "UNIT_10MS", "UNIT_100MS", "UNIT_1S", "UNIT_1PS", "UNIT_10PS", "UNIT_100PS"};    // Unit
             *          uchar;		// timestamp_size
             *          uint;		// T_stamp_ticks_lo
             *          uint;		// offset to 32-bit boundary
             *          int;		// offset to 64-bit boundary
             *        };
             *        uchar;
             *        daq_eventtype;
             *      };
             *  };
             * ********************************************************************************************************/

            string[] split;
            // These locals receive the ten positional DAQ fields. MAX_DAQ and MAX_EVENT_CHANNEL
            // are ushorts, and MIN_DAQ and MAX_ODT_ENTRY_SIZE are bytes, which sets the ranges
            // they can hold.
            A2ML_KEYWORDS keyword;
            DAQ_CONFIG_TYPE daq_config_type;
            ushort MAX_DAQ, MAX_EVENT_CHANNEL;
            byte MIN_DAQ;
            OPTIMISATION_TYPE optimisation_type;
            ADDRESS_EXTENSION address_extension;
            IDENTIFICATION_FIELD identification_field;
            GRANULARITY_ODT_ENTRY_SIZE_DAQ granularity_odt_entry_size_daq;
            byte MAX_ODT_ENTRY_SIZE;
            OVERLOAD_INDICATION overload_indication;

            // The buffer starts empty; the opening line is appended on the first pass, as in
            // ParseProtocolLayer.
            StringBuilder stringtoparse = new StringBuilder();
            // daq stays null until all ten fields parse; the list and event loop below adds to it.
            daq = null;
            // Positional loop: the current line is tested, then appended, then the next line is
            // read.
            do
            {
                CheckCancellation(ref worker);

                // The test means "a keyword other than DAQ" or "the DAQ end tag", because && binds
                // tighter than ||. Typically the first EVENT or DAQ_LIST line ends the positional
                // part.
                if (GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.DAQ
                    || IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ))
                {
                    // The gathered text holds the opening line followed by each positional line.
                    string line = stringtoparse.ToString();
                    // Removing the DAQ word keeps the keyword from being counted as a field.
                    RemoveKeyword(A2ML_KEYWORDS.DAQ, ref line);

                    // With the tags removed and the text trimmed, each line that still has text
                    // becomes one entry.
                    split = line.Replace(XCPHelper.A2L_BEGIN_TAG, string.Empty)
                        .Replace(XCPHelper.A2L_END_TAG, string.Empty).Trim().Split(NEWLINE_DELIMITERS,
                        StringSplitOptions.RemoveEmptyEntries);
                    // RemoveEmptyEntries runs on the array before the count check.
                    RemoveEmptyEntries(ref split);
                    // There must be exactly ten entries, one per line: config type, MAX_DAQ,
                    // MAX_EVENT_CHANNEL, MIN_DAQ, optimisation type, address extension,
                    // identification field, granularity, MAX_ODT_ENTRY_SIZE and overload
                    // indication.
                    if (split == null || split.Length != 10)
                        throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ,
                            "ParseDAQ");

                    // The first entry must name a DAQ_CONFIG_TYPE member exactly, letter case
                    // included.
                    if (!Enum.TryParse<DAQ_CONFIG_TYPE>(split[0].Trim(), out daq_config_type))
                        throw new XCPException("Invalid DAQ_CONFIG_TYPE in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    // MAX_DAQ is parsed into a ushort, so values above 65535 cannot be stored.
                    if (!TryParseUShortHexDec(split[1].Trim(), out MAX_DAQ))
                        throw new XCPException("Invalid MAX_DAQ in DAQ!", A2ML_KEYWORDS.DAQ,
                            "ParseDAQ");

                    // MAX_EVENT_CHANNEL uses the same ushort parse as MAX_DAQ.
                    if (!TryParseUShortHexDec(split[2].Trim(), out MAX_EVENT_CHANNEL))
                        throw new XCPException("Invalid MAX_EVENT_CHANNEL in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    // MIN_DAQ is parsed into a byte, giving a range of 0 to 255.
                    if (!TryParseByteHexDec(split[3].Trim(), out MIN_DAQ))
                        throw new XCPException("Invalid MIN_DAQ in DAQ!", A2ML_KEYWORDS.DAQ,
                            "ParseDAQ");

                    // Entries 4 to 7 are enum names, and each must match its enum member exactly.
                    if (!Enum.TryParse<OPTIMISATION_TYPE>(split[4].Trim(), out optimisation_type))
                        throw new XCPException("Invalid OPTIMISATION_TYPE in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    if (!Enum.TryParse<ADDRESS_EXTENSION>(split[5].Trim(), out address_extension))
                        throw new XCPException("Invalid ADDRESS_EXTENSION in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    if (!Enum.TryParse<IDENTIFICATION_FIELD>(split[6].Trim(), out identification_field))
                        throw new XCPException("Invalid IDENTIFICATION_FIELD in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    if (!Enum.TryParse<GRANULARITY_ODT_ENTRY_SIZE_DAQ>(split[7].Trim(), out granularity_odt_entry_size_daq))
                        throw new XCPException("Invalid GRANULARITY_ODT_ENTRY_SIZE_DAQ in DAQ!",
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    // The maximum ODT entry size is parsed into a byte, giving a range of 0 to
                    // 255.
                    if (!TryParseByteHexDec(split[8].Trim(), out MAX_ODT_ENTRY_SIZE))
                        throw new XCPException("Invalid MAX_ODT_ENTRY_SIZE in DAQ!", 
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    // The last entry is the overload indication, matched by exact name.
                    if (!Enum.TryParse<OVERLOAD_INDICATION>(split[9].Trim(), out overload_indication))
                        throw new XCPException("Invalid OVERLOAD_INDICATION in DAQ!",
                            A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    // The DAQ object is built only after every field has parsed; its list and
                    // event collections are filled by the loop below.
                    daq = new DAQ(daq_config_type, MAX_DAQ, MAX_EVENT_CHANNEL, MIN_DAQ, optimisation_type, 
                        address_extension, identification_field, granularity_odt_entry_size_daq, MAX_ODT_ENTRY_SIZE, 
                        overload_indication);
                    // value still holds the line that ended the positional part, and the loop
                    // below handles that line first.
                    break;
                }
                else
                    stringtoparse.AppendLine(value);

                // Only appended lines lead to a new read, so the line that ends the positional
                // part is kept in value.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Running out of input before the positional part ends is an error, even when the
            // break happened on the file's last line.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");

            // Second loop: DAQ_LIST and EVENT blocks may come in any order and any number, each
            // adding one entry. Other keywords are skipped.
            do
            {
                CheckCancellation(ref worker);

                // The DAQ end tag is tested before dispatch so that it ends the loop.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ))
                    break;

                if (GetA2MLKeyword(ref value, out keyword))
                    switch (keyword)
                    {
                        // ParseDAQList reads its block from the same reader, so the lines it
                        // consumes are not seen by this loop.
                        case A2ML_KEYWORDS.DAQ_LIST:
                            DAQList list;
                            ParseDAQList(value, ref reader, out list, ref worker);
                            // Lists are added in the order their blocks appear in the file.
                            daq.DAQLists.Add(list);
                            break;

                        case A2ML_KEYWORDS.EVENT:
                            // Event channels are parsed from the same reader and added in file
                            // order.
                            EventChannel evt;
                            ParseEventChannel(value, ref reader, out evt, ref worker);
                            daq.Events.Add(evt);
                            break;

                    }

                // After a sub-parser returns, this read moves to the line that follows everything
                // it consumed.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The DAQ block has to be closed before the stream ends, and at least one line must
            // follow its end tag.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
        }
        #endregion Parsing methods
    }
}
