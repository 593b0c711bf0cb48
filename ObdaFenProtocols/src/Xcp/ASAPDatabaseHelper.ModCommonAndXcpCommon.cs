/*
 * Reads the MOD_COMMON block and the XCP interface-data blocks of an A2L description from a shared
 * A2LStreamReader and turns them into ModCom, ProtocolLayer, DAQ and XCPCommon objects. Each block
 * parser works in two phases. First it gathers the header and the following lines until the first
 * nested keyword or the block's end line, and splits that text into a fixed number of positional
 * values. Then it walks the optional keyword lines until the end line. The IF_DATA parsers hand
 * nested blocks to sub-parsers that advance the same reader, and they require both PROTOCOL_LAYER
 * and DAQ; bad input or an exhausted stream raises XCPException.
 */
using System;
using System.Text;
using ObdaFen.Communications.Extensions;
using System.Threading;
namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        /// <summary>
        /// Expects value to be the MOD_COMMON header line, with the reader just after it. The first
        /// loop gathers lines until the end line or the first other ASAP2 keyword, and that text
        /// must reduce to exactly one non-blank line, the description. The second loop then fills
        /// the optional layout, deposit, byte-order, size and alignment fields until the closing
        /// MOD_COMMON line.
        /// </summary>
        internal static void ParseModCommon(string value, ref A2LStreamReader reader, out ModCom modcom, CancellationToken cancellationToken)
        {
            // A blank header, or one that is itself an end tag, cannot open a block; this check
            // runs before comments are stripped.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON, "ParseModCommon");
            // Comments are stripped from the header so that they cannot be mistaken for the
            // description text.
            ClearComments(ref value);
            string comment;
            string[] vals;
            ASAP2_KEYWORDS asap2Key;
            int iVal;

            // The header seeds the buffer, so a description written on the same line as MOD_COMMON
            // is captured together with any description on the following lines.
            StringBuilder sb = new StringBuilder(value);
            // Gives modcom a definite value before the loops; it is replaced by the instance that
            // carries the description once that text is known.
            modcom = new ModCom();
            do
            {
                // Cancellation is polled once per line read, so a long block can be abandoned
                // between lines.
                CheckCancellation(cancellationToken);                
                value = reader.ReadLine();
                ClearComments(ref value);
                // The description phase stops at the closing MOD_COMMON line or at the first line
                // that carries any other ASAP2 keyword, such as BYTE_ORDER. That stopping line is
                // not appended and stays in value for the field loop below.
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MOD_COMMON) || 
                    (GetASAP2Keyword(ref value, out asap2Key) && asap2Key != ASAP2_KEYWORDS.MOD_COMMON))
                {
                    //unwrap content first to get comment
                    string content = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    // With the tags and the MOD_COMMON keyword removed, only the description text
                    // is left in content.
                    RemoveKeyword(ASAP2_KEYWORDS.MOD_COMMON, ref content);
                    // Exactly one non-empty line must remain. A missing description fails the
                    // length check, and so does a description spread over two lines.
                    vals = content.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    //unwrap the comment
                    if (vals == null || vals.Length != 1)
                        throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON, "ParseModCommon");
                    // Only surrounding whitespace is trimmed; any quotes around the description
                    // are kept in the stored text.
                    comment = vals[0].Trim();
                    if (string.IsNullOrWhiteSpace(comment))
                        throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON, "ParseModCommon");
                    modcom = new ModCom(comment);
                    break;
                }
                // Only lines before the first field keyword are accumulated into the description
                // buffer.
                sb.AppendLine(value);
            }
            while (!reader.EndOfStream);
            // The loop ends normally only through break. Reaching the end of the stream means no
            // field line or end line followed, and a stopping line that is the stream's last line
            // is also rejected because EndOfStream is already true.
            if (reader.EndOfStream)
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON, "ParseModCommon");
            //extracting remain fields
            do
            {
                CheckCancellation(cancellationToken);
                // On the first pass, value still holds the line that ended the description phase,
                // so that line is handled without a new read. The loop ends at the first line
                // whose keyword resolves to MOD_COMMON, which is the closing line.
                if (GetASAP2Keyword(ref value, out asap2Key) && asap2Key == ASAP2_KEYWORDS.MOD_COMMON)
                    break;
                // Keywords without a case are ignored, and a keyword given twice overwrites the
                // earlier value.
                switch (asap2Key)
                {
                    case ASAP2_KEYWORDS.S_REC_LAYOUT:
                        // Each single-value field must be exactly two whitespace-separated tokens,
                        // keyword then value; a line with a trailing extra token has three and is
                        // rejected.
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || string.IsNullOrWhiteSpace(vals[1].Trim()))
                            throw new XCPException("Invalid S_REC_LAYOUT in MOD_COMMON!", ASAP2_KEYWORDS.S_REC_LAYOUT, "ParseModCommon");                        
                        modcom.SRecordLayout = vals[1].Trim();
                        break;
                    case ASAP2_KEYWORDS.DEPOSIT:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        DEPOSIT deposit;
                        // Enum.TryParse without ignoreCase is case-sensitive, so the token must
                        // match a DEPOSIT member name exactly; a numeric string is also accepted
                        // by Enum.TryParse.
                        if (vals == null || vals.Length != 2 || !Enum.TryParse(vals[1], out deposit))
                            throw new XCPException("Invalid DEPOSIT in MOD_COMMON!", ASAP2_KEYWORDS.DEPOSIT, "ParseModCommon");
                        modcom.Deposit = deposit;
                        break;
                    case ASAP2_KEYWORDS.BYTE_ORDER:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        BYTE_ORDER byteorder;
                        // The same case-sensitive enum matching applies to the BYTE_ORDER token.
                        if (vals == null || vals.Length != 2 || !Enum.TryParse(vals[1], out byteorder))
                            throw new XCPException("Invalid BYTE_ORDER in MOD_COMMON!", ASAP2_KEYWORDS.BYTE_ORDER, "ParseModCommon");
                        modcom.ByteOrder = byteorder;
                        break;
                    case ASAP2_KEYWORDS.DATA_SIZE:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid DATA_SIZE in MOD_COMMON!", ASAP2_KEYWORDS.RESERVED, "ParseModCommon");
                        modcom.DataSize = iVal;
                        break;
                    case ASAP2_KEYWORDS.ALIGNMENT_BYTE:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        // Example: an ALIGNMENT_BYTE line with the value 1 splits into two tokens,
                        // TryParseIntHexDec reads 1 and AlignmentByte becomes 1. Every numeric
                        // field in this switch goes through TryParseIntHexDec.
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid ALIGNMENT_BYTE in MOD_COMMON!", ASAP2_KEYWORDS.ALIGNMENT_BYTE, "ParseModCommon");
                        modcom.AlignmentByte = iVal;
                        break;
                    case ASAP2_KEYWORDS.ALIGNMENT_WORD:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid ALIGNMENT_WORD in MOD_COMMON!", ASAP2_KEYWORDS.ALIGNMENT_WORD, "ParseModCommon");
                        modcom.AlignmentWord = iVal;
                        break;
                    case ASAP2_KEYWORDS.ALIGNMENT_LONG:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid ALIGNMENT_LONG in MOD_COMMON!", ASAP2_KEYWORDS.ALIGNMENT_LONG, "ParseModCommon");
                        modcom.AlignmentLong = iVal;
                        break;
                    case ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid ALIGNMENT_FLOAT32_IEEE in MOD_COMMON!", ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE, "ParseModCommon");
                        modcom.AlignmentFloat32IEEE = iVal;
                        break;
                    case ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE:
                        vals = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                        if (vals == null || vals.Length != 2 || !TryParseIntHexDec(vals[1].Trim(), out iVal))
                            throw new XCPException("Invalid ALIGNMENT_FLOAT64_IEEE in MOD_COMMON!", ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE, "ParseModCommon");
                        modcom.AlignmentFloat64IEEE = iVal;
                        break;
                }
                // The next line is read only after the current one is handled, so the line carried
                // over from the description phase is never skipped.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // As in the first loop, leaving through the end of the stream counts as a malformed
            // block, even right after the closing line.
            if (reader.EndOfStream)
                throw new XCPException("Invalid MOD_COMMON!", ASAP2_KEYWORDS.MOD_COMMON, "ParseModCommon");
        }

        //for both XCP_ON_CAN & XCP_ON_SxI
        internal static void ParseXCPCommon(ref string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            // value is the IF_DATA XCP header line, and asapdevice receives the result. Each
            // nested block that opens with a begin tag goes to its sub-parser. The sub-parser
            // reads from the same reader up to that block's end, and this loop then reads the line
            // after it; the walk ends at the IF_DATA end line.
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPCommon");

            A2ML_KEYWORDS a2mlKey;
            // These hold the most recent parse of each nested block; pl and daq must be set by the
            // end, while the others may stay null.
            ProtocolLayer pl = null;
            DAQ daq = null;
            Pag? pag = null;
            Pgm? pgm = null;
            XCPOnCAN xcpOnCan = null;
            XCPOnTcpIp xcpTcpIp = null;
            do
            {
                // Polled once per line or per nested block handled.
                CheckCancellation(cancellationToken);
                // The end check comes before keyword dispatch, so the closing IF_DATA line ends
                // the walk instead of being treated as a keyword.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                    break;
                // Only a keyword line that also opens a block is dispatched. Keywords without a
                // begin tag, and the lines inside blocks whose case does nothing, are read past
                // one at a time by this loop.
                if (GetA2MLKeyword(ref value, out a2mlKey) && IsBeginTag(ref value))
                {
                    switch (a2mlKey)
                    {
                        //Protocol Layer
                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            // A second PROTOCOL_LAYER block replaces the first; the same holds for
                            // repeated DAQ, PAG or PGM blocks.
                            ParseProtocolLayer(value, ref reader, out pl, cancellationToken);
                            break;
                        //DAQ
                        case A2ML_KEYWORDS.DAQ:
                            ParseDAQ(value, ref reader, out daq, cancellationToken);
                            break;
                        //PAG
                        case A2ML_KEYWORDS.PAG:
                            ParsePag(value, ref reader, out pag, cancellationToken);
                            break;
                        // A DAQ_EVENT block aborts the whole IF_DATA parse with an exception
                        // instead of being skipped.
                        case A2ML_KEYWORDS.DAQ_EVENT:
                            throw new XCPException("DAQ_EVENT currently not implemented!", A2ML_KEYWORDS.DAQ_EVENT, "ParseXCPCommon");
                        //PGM
                        case A2ML_KEYWORDS.PGM:
                            ParsePgm(value, ref reader, out pgm, cancellationToken);
                            break;
                        //XCP_ON_CAN
                        case A2ML_KEYWORDS.XCP_ON_CAN:
                            ParseXCPOnCAN(value, ref reader, out xcpOnCan, cancellationToken);
                            // Transport settings are passed to the device as soon as each block is
                            // parsed, so they reach asapdevice even when a required-block check
                            // below throws.
                            asapdevice.AddXCPOnCAN(xcpOnCan);
                            break;
                        case A2ML_KEYWORDS.XCP_ON_TCP_IP:
                            ParseXcpOnTcpIp(value, out xcpTcpIp,ref reader, cancellationToken);
                            asapdevice.AddXCPOnTcpIp(xcpTcpIp);
                            break;
                        case A2ML_KEYWORDS.XCP_ON_UDP_IP:
                            ParseXcpOnUdpIp(value, ref reader, cancellationToken);
                            break;
                        //Hereunder are specific XCP_ON_SxI
                        case A2ML_KEYWORDS.STIM:
                            // STIM, TIMESTAMP_SUPPORTED, EVENT and SECTOR are recognised but
                            // produce nothing here. EVENT blocks nested in DAQ never reach this
                            // case, because ParseDAQ reads through the end of the DAQ block and
                            // handles them itself.
                            break;
                        case A2ML_KEYWORDS.TIMESTAMP_SUPPORTED:
                            break;
                        case A2ML_KEYWORDS.EVENT:
                            break;
                        case A2ML_KEYWORDS.SECTOR:
                            break;
                        //Others keywords are skipped
                    }
                }
                // Reading after dispatch means the line that follows a sub-block's end line is the
                // next one examined.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // A missing IF_DATA end line, or an end line that is the stream's last line, is
            // reported as an invalid block.
            if (reader.EndOfStream)
                throw new XCPException("Invalid IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPCommon");
            // PROTOCOL_LAYER and DAQ are mandatory here; PAG and PGM remain optional.
            if (pl == null)
                throw new XCPException("Invalid or undefined PROTOCOL_LAYER in IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPCommon");
            if (daq == null)
                throw new XCPException("Invalid or undefined DAQ in IF_DATA XCP!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPCommon");


            //Optional PAG/PGM/DAQ_EVENT
            //Optional XCP_ON_CAN OR XCP_ON_x
            //Optional string of XCP_ON_x FLX1/2/3

            asapdevice.XCPCommon = new XCPCommon(pl, daq);
            // XCPCommon must exist before Pag and Pgm are assigned to it; they are set as
            // properties because the constructor call above takes only the two mandatory parts.
            asapdevice.XCPCommon.Pag = pag;
            asapdevice.XCPCommon.Pgm = pgm;                    
        }

        /// <summary>
        /// Walks an IF_DATA XCPplus block exactly as ParseXCPCommon walks IF_DATA XCP: the same
        /// keywords are dispatched to the same sub-parsers and the same blocks are required. Only
        /// the exception texts differ.
        /// </summary>
        internal static void ParseXCPPlus(ref string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPPlus");

            A2ML_KEYWORDS a2mlKey;
            ProtocolLayer pl = null;
            DAQ daq = null;
            Pag? pag = null;
            Pgm? pgm = null;
            XCPOnCAN xcpOnCan = null;
            XCPOnTcpIp xcpTcpIp = null;
            do
            {
                CheckCancellation(cancellationToken);
                // The end line is checked first, so it is never taken for a nested keyword.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.IF_DATA))
                    break;
                if (GetA2MLKeyword(ref value, out a2mlKey) && IsBeginTag(ref value))
                {
                    switch (a2mlKey)
                    {
                        //Common
                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            ParseProtocolLayer(value, ref reader, out pl, cancellationToken);
                            break;
                        //DAQ
                        case A2ML_KEYWORDS.DAQ:
                            ParseDAQ(value, ref reader, out daq, cancellationToken);
                            break;
                        //PAG
                        case A2ML_KEYWORDS.PAG:
                            ParsePag(value, ref reader, out pag, cancellationToken);
                            break;
                        case A2ML_KEYWORDS.DAQ_EVENT:
                            // As in ParseXCPCommon, a DAQ_EVENT block stops the parse with an
                            // exception.
                            throw new XCPException("DAQ_EVENT currently not implemented!", A2ML_KEYWORDS.DAQ_EVENT, "ParseXCPPlus");
                        //PGM
                        case A2ML_KEYWORDS.PGM:
                            ParsePgm(value, ref reader, out pgm, cancellationToken);
                            break;
                        //XCP_ON_CAN
                        case A2ML_KEYWORDS.XCP_ON_CAN:
                            ParseXCPOnCAN(value, ref reader, out xcpOnCan, cancellationToken);
                            // The CAN transport is stored on the device immediately, before the
                            // mandatory-block checks run.
                            asapdevice.AddXCPOnCAN(xcpOnCan);
                            break;
                        //Hereunder are specific to XCPplus
                        case A2ML_KEYWORDS.XCP_ON_TCP_IP:
                            ParseXcpOnTcpIp(value, out xcpTcpIp,ref reader, cancellationToken);
                            asapdevice.AddXCPOnTcpIp(xcpTcpIp);
                            break;
                        case A2ML_KEYWORDS.XCP_ON_UDP_IP:
                            ParseXcpOnUdpIp(value, ref reader, cancellationToken);
                            break;
                        //Hereunder are specific XCP_ON_SxI
                        case A2ML_KEYWORDS.STIM:
                            break;
                        case A2ML_KEYWORDS.TIMESTAMP_SUPPORTED:
                            break;
                        case A2ML_KEYWORDS.EVENT:
                            break;
                        case A2ML_KEYWORDS.SECTOR:
                            break;
                        //Others keywords are skipped
                    }
                }
                // The next line is read after any sub-parser returns, so the walk resumes just
                // past the nested block.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // The IF_DATA end line must appear and must not be the final line of the stream.
            if (reader.EndOfStream)
                throw new XCPException("Invalid IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPPlus");
            if (pl == null)
                throw new XCPException("Invalid or undefined PROTOCOL_LAYER in IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPPlus");
            if (daq == null)
                throw new XCPException("Invalid or undefined DAQ in IF_DATA XCPplus!", ASAP2_KEYWORDS.IF_DATA, "ParseXCPPlus");


            //Optional PAG/PGM/DAQ_EVENT
            //Optional XCP_ON_CAN OR XCP_ON_x
            //Optional string of XCP_ON_x FLX1/2/3
            asapdevice.XCPCommon = new XCPCommon(pl, daq);
            // The ordering rule is the same as in ParseXCPCommon: the object is created first,
            // then the optional parts are attached.
            asapdevice.XCPCommon.Pag = pag;
            asapdevice.XCPCommon.Pgm = pgm;                                
        }

        /// <summary>
        /// value is the PROTOCOL_LAYER header line. Phase one collects it and the following lines
        /// until the first other A2ML keyword or the end line, and those lines must hold exactly
        /// twelve positional values, one per line. Phase two applies optional keyword lines to the
        /// new ProtocolLayer until the end line.
        /// </summary>
        private static void ParseProtocolLayer(string value, ref A2LStreamReader reader, out ProtocolLayer pl, CancellationToken cancellationToken)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

            string[] args;
            A2ML_KEYWORDS a2mlKey;
            uint verXcp, t1, t2, t3, t4, t5, t6, t7;
            byte maxCto;
            ushort maxDto;
            PROTOCOL_LAYER_BYTE_ORDER byteorder;
            ADDRESS_GRANULARITY addr_gran;
            
            // comm links a COMMUNICATION_MODE_SUPPORTED line to the SLAVE and MASTER lines after
            // it, and stays null until that keyword is seen.
            CommunicationModeSupported comm = null;

            StringBuilder sb = new StringBuilder();
            pl = null;
            do
            {
                CheckCancellation(cancellationToken);
                // The header resolves to PROTOCOL_LAYER itself, so it is appended instead of
                // ending the phase. The first line with another keyword, such as OPTIONAL_CMD, or
                // the end line stops the phase and stays in value for phase two.
                if ((GetA2MLKeyword(ref value, out a2mlKey) && a2mlKey != A2ML_KEYWORDS.PROTOCOL_LAYER)
                        || IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PROTOCOL_LAYER))
                {
                    string content = sb.ToString();
                    // Removing the keyword and the tags leaves only the positional values in the
                    // gathered text.
                    RemoveKeyword(A2ML_KEYWORDS.PROTOCOL_LAYER, ref content);
                    args = content.Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim()
                        .Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref args);
                    // Twelve values are required, in this order: protocol version, timeouts T1 to
                    // T7, MAX_CTO, MAX_DTO, byte order and address granularity. The split is by
                    // newline only, so two values on one line form a single entry and the count
                    // fails.
                    if (args == null || args.Length != 12)
                        throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    // The version goes through TryParseUIntHexDec, while the seven timeouts use
                    // uint.TryParse, which takes decimal digits only. A timeout written as 2000 is
                    // accepted; one written as 0x7D0 throws.
                    if (!TryParseUIntHexDec(args[0].Trim(), out verXcp))
                        throw new XCPException("Invalid XCP protocol version in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[1].Trim(), out t1))
                        throw new XCPException("Invalid XCP Timeout1 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");                        
                    if (!uint.TryParse(args[2].Trim(), out t2))
                        throw new XCPException("Invalid XCP Timeout2 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[3].Trim(), out t3))
                        throw new XCPException("Invalid XCP Timeout3 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[4].Trim(), out t4))
                        throw new XCPException("Invalid XCP Timeout4 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[5].Trim(), out t5))
                        throw new XCPException("Invalid XCP Timeout5 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[6].Trim(), out t6))
                        throw new XCPException("Invalid XCP Timeout6 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    if (!uint.TryParse(args[7].Trim(), out t7))
                        throw new XCPException("Invalid XCP Timeout7 in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    // The out types bound the results: MAX_CTO is held in a byte, so at most 255,
                    // and MAX_DTO in a ushort, so at most 65535.
                    if (!TryParseByteHexDec(args[8].Trim(), out maxCto))
                        throw new XCPException("Invalid XCP MAX_CTO in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");                        
                    if (!TryParseUShortHexDec(args[9].Trim(), out maxDto))
                        throw new XCPException("Invalid XCP MAX_DTO in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");                        
                    // The last two values are enum member names, matched case-sensitively by
                    // Enum.TryParse.
                    if (!Enum.TryParse(args[10].Trim(), out byteorder))
                        throw new XCPException("Invalid XCP BYTE_ORDER in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");                        
                    if (!Enum.TryParse(args[11].Trim(), out addr_gran))
                        throw new XCPException("Invalid XCP ADDRESS_GRANULARITY in PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");
                    pl = new ProtocolLayer(verXcp, t1, t2, t3, t4, t5, t6, t7, maxCto, maxDto, byteorder, addr_gran);
                    break;
                }
                sb.AppendLine(value);
                value = reader.ReadLine();
                ClearComments(ref value);                
            }
            while (!reader.EndOfStream);
            
            //parsing optional fields
            if (reader.EndOfStream)
                throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");

            // pl is non-null throughout this loop. Phase one either builds it and breaks or
            // throws, and an exhausted stream throws just above.
            do
            {
                CheckCancellation(cancellationToken);
                // If phase one stopped on the end line, this check returns at once with no
                // optional fields applied.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PROTOCOL_LAYER))
                    break;
                if (GetA2MLKeyword(ref value, out a2mlKey))
                {
                    switch (a2mlKey)
                    {
                        //Optional fields:
                        case A2ML_KEYWORDS.OPTIONAL_CMD:
                            // OPTIONAL_CMD needs two tokens, the keyword and one XCP_COMMANDS
                            // member name; each valid line calls Add on the command collection.
                            args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            XCP_COMMANDS cmd;
                            if (args == null || args.Length != 2 || !Enum.TryParse(args[1].Trim(), out cmd))
                                throw new XCPException("Invalid OPTIONAL_CMD in PROTOCOL_LAYER!", A2ML_KEYWORDS.OPTIONAL_CMD, "ParseProtocolLayer");
                            pl.OptionalSupportedCommands.Add(cmd);
                            break;
                        case A2ML_KEYWORDS.COMMUNICATION_MODE_SUPPORTED:
                            // Both block modes start unsupported, and later SLAVE and MASTER lines
                            // switch them on. A repeated COMMUNICATION_MODE_SUPPORTED line
                            // installs a fresh object, and flags set through the earlier one no
                            // longer reach pl.
                            comm = new CommunicationModeSupported(false, false);
                            pl.CommunicationModeSupported = comm;
                            break;
                        case A2ML_KEYWORDS.SLAVE:
                            // SLAVE and MASTER are valid only after COMMUNICATION_MODE_SUPPORTED,
                            // because they modify comm.
                            if (comm == null)
                                throw new XCPException("Invalid SLAVE in IF_DATA XCP!", A2ML_KEYWORDS.SLAVE, "ParseIfDataXCP");
                            comm.IsSlaveBlockModeSupported = true;
                            break;
                        case A2ML_KEYWORDS.MASTER:
                            args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte maxbs, minst;
                            // MASTER needs three tokens: the keyword, MAX_BS and MIN_ST, both
                            // parsed as decimal bytes by byte.TryParse. For example, a MASTER line
                            // with 8 and 0 sets MaxBS to 8, MinST to 0 and turns master block mode
                            // on.
                            if (comm == null || args == null || args.Length != 3 || !byte.TryParse(args[1].Trim(), out maxbs) || !byte.TryParse(args[2].Trim(), out minst))
                                throw new XCPException("Invalid MASTER in IF_DATA XCP!", A2ML_KEYWORDS.MASTER, "ParseIfDataXCP");
                            comm.IsMasterBlockModeSupported = true;
                            comm.MaxBS = maxbs;
                            comm.MinST = minst;
                            break;
                        case A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION:
                            args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            // The function name must be the single token after the keyword.
                            // Because the split is on whitespace, a quoted name that contains a
                            // space yields more than two tokens and throws.
                            if (args == null || args.Length != 2 || string.IsNullOrWhiteSpace(args[1]))
                                throw new XCPException("Invalid SEED AND KEY FUNCTION in IF_DATA XCP!", A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION, "ParseIfDataXCP");
                            // Double quotes are removed, so a quoted "lib.dll" is stored as
                            // lib.dll.
                            pl.SeedAndKeyExternalFunction = args[1].Replace("\"", string.Empty).Trim();
                            break;
                        case A2ML_KEYWORDS.INTERLEAVED:
                            args = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte iqSize;
                            // INTERLEAVED carries the interleaved queue size, parsed into a byte.
                            if (args == null || args.Length != 2 || !TryParseByteHexDec(args[1].Trim(), out iqSize))
                                throw new XCPException("Invalid INTERLEAVED in IF_DATA XCP!", A2ML_KEYWORDS.INTERLEAVED, "ParseIfDataXCP");
                            pl.InterleavedQueueSize = iqSize;
                            break;
                    }
                }
                // The next line is read after the current keyword is applied, so the line carried
                // over from phase one is handled first.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // The end line must appear and must not be the stream's last line.
            if (reader.EndOfStream)
                throw new XCPException("Invalid PROTOCOL_LAYER!", A2ML_KEYWORDS.PROTOCOL_LAYER, "ParseProtocolLayer");                        
        }

        /// <summary>
        /// Has the same two-phase shape as ParseProtocolLayer, for a DAQ block. Ten positional
        /// values build the DAQ, then DAQ_LIST and EVENT sub-blocks are parsed and appended to its
        /// lists until the DAQ end line.
        /// </summary>
        private static void ParseDAQ(string value, ref A2LStreamReader reader, out DAQ daq, CancellationToken cancellationToken)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");

            string[] args;            
            A2ML_KEYWORDS a2mlKey;
            DAQ_CONFIG_TYPE config_type;
            ushort maxdaq, maxeventchannel;
            byte mindaq;
            OPTIMISATION_TYPE opttype;
            ADDRESS_EXTENSION addr_ext;
            IDENTIFICATION_FIELD id_field;
            GRANULARITY_ODT_ENTRY_SIZE_DAQ gran_odt_size;
            byte max_odt_entry_size;
            OVERLOAD_INDICATION overload;
            

            StringBuilder sb = new StringBuilder();
            daq = null;
            do
            {
                CheckCancellation(cancellationToken);
                // A nested DAQ_LIST or EVENT header carries a keyword other than DAQ, so the first
                // sub-block ends the positional phase and stays in value.
                if ((GetA2MLKeyword(ref value, out a2mlKey) && a2mlKey != A2ML_KEYWORDS.DAQ)
                        || IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ))
                {
                    string content = sb.ToString();
                    RemoveKeyword(A2ML_KEYWORDS.DAQ, ref content);
                    args = content.Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim()
                        .Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref args);

                    // Ten values are required, one per line, in this order: config type, MAX_DAQ,
                    // MAX_EVENT_CHANNEL, MIN_DAQ, optimisation type, address extension,
                    // identification field, ODT entry size granularity, MAX_ODT_ENTRY_SIZE and
                    // overload indication.
                    if (args == null || args.Length != 10)
                        throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[0].Trim(), out config_type))
                        throw new XCPException("Invalid DAQ_CONFIG_TYPE in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    // MAX_DAQ and MAX_EVENT_CHANNEL are held as ushort, MIN_DAQ and
                    // MAX_ODT_ENTRY_SIZE as byte, and the remaining six values are enum names
                    // matched case-sensitively.
                    if (!TryParseUShortHexDec(args[1].Trim(), out maxdaq))                        
                        throw new XCPException("Invalid MAX_DAQ in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!TryParseUShortHexDec(args[2].Trim(), out maxeventchannel))
                        throw new XCPException("Invalid MAX_EVENT_CHANNEL in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!TryParseByteHexDec(args[3].Trim(), out mindaq))
                        throw new XCPException("Invalid MIN_DAQ in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[4].Trim(), out opttype))
                        throw new XCPException("Invalid OPTIMISATION_TYPE in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[5].Trim(), out addr_ext))
                        throw new XCPException("Invalid ADDRESS_EXTENSION in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[6].Trim(), out id_field))
                        throw new XCPException("Invalid IDENTIFICATION_FIELD in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[7].Trim(), out gran_odt_size))
                        throw new XCPException("Invalid GRANULARITY_ODT_ENTRY_SIZE_DAQ in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!TryParseByteHexDec(args[8].Trim(), out max_odt_entry_size))
                        throw new XCPException("Invalid MAX_ODT_ENTRY_SIZE in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
                    if (!Enum.TryParse(args[9].Trim(), out overload))
                        throw new XCPException("Invalid OVERLOAD_INDICATION in DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");

                    daq = new DAQ(config_type, maxdaq, maxeventchannel, mindaq, opttype, addr_ext, id_field, gran_odt_size, max_odt_entry_size, overload);
                    break;
                }
                sb.AppendLine(value);
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // An exhausted stream here means no sub-block or end line followed the positional
            // values.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
            // daq is non-null in this loop: phase one either built it or threw, and an exhausted
            // stream has already thrown.
            do
            {
                CheckCancellation(cancellationToken);
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ))
                    break;
                if (GetA2MLKeyword(ref value, out a2mlKey))
                {
                    switch (a2mlKey)
                    {
                        //Optional fields:
                        case A2ML_KEYWORDS.DAQ_LIST:
                            DAQList daqlist;
                            // Each DAQ_LIST block continues on the shared reader, and its result
                            // is appended in file order, so list order follows the A2L text.
                            ParseDAQList(value, ref reader, out daqlist, cancellationToken);                            
                            daq.DAQLists.Add(daqlist);
                            break;
                        case A2ML_KEYWORDS.EVENT:
                            EventChannel evchannel;
                            // EVENT blocks inside DAQ are parsed here rather than in the IF_DATA
                            // loop, and are appended to daq.Events in file order.
                            ParseEventChannel(value, ref reader, out evchannel, cancellationToken);
                            daq.Events.Add(evchannel);
                            break;
                    }
                }
                // Reading resumes after the line where the sub-parser stopped.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // As in the other parsers, the DAQ end line must not be the final line of the stream.
            if (reader.EndOfStream)
                throw new XCPException("Invalid DAQ!", A2ML_KEYWORDS.DAQ, "ParseDAQ");
        }
    }
}
