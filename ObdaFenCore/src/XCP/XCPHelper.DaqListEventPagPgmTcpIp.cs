/*
 * Reads nested A2ML blocks (DAQ lists, events, page switching, flash programming, sectors and the
 * TCP/IP and UDP/IP transport blocks) line by line from one shared StreamReader and turns them
 * into protocol objects. Each parser receives the already-read first line of its block, clears
 * comments from it and rejects it if it is empty or an end tag. It then reads further lines until
 * the block's closing keyword and leaves the reader past the lines it consumed, so the caller
 * carries on from there. Running out of input before the block closes raises an XCPException, and
 * cancellation of the BackgroundWorker is checked as lines are read. ParsePgm calls ParseSector
 * for each SECTOR, and ParseXcpOnTcpIp hands DAQ and PROTOCOL_LAYER blocks to their parsers on the
 * same reader.
 */
using ObdaFen.Protocols.Xcp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        #region "Parsing events and channels Helpers..."

        /// <summary>
        /// Parses a DAQ_LIST block in two passes: the first gathers the header values (event
        /// channel, list type, ODT limits, first PID) and the second reads the optional EVENT_FIXED
        /// and PREDEFINED parts once the DAQList exists.
        /// </summary>
        private static void ParseDAQList(string value, ref StreamReader reader, out DAQList daqlist, ref BackgroundWorker worker)
        {
            // Comments must go before the emptiness test, or a line holding only a comment would
            // pass as content.
            ClearComments(ref value);
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }

            // The five nullable fields stay null until their line is seen, so the completeness
            // check after the first pass can tell a missing value from a parsed zero.
            A2ML_KEYWORDS keyword;
            ushort? eventchannel=null;
            DAQ_LIST_TYPE? daqlisttype=null;
            byte? maxodt=null, maxodtentries=null, firstpid=null;
            string[] values;
            StringBuilder builder = new StringBuilder();
            // This is the first pass. The incoming header line is handled on the first iteration
            // before any new line is read.
            do
            {
                CheckCancellation(ref worker);
                // EVENT_FIXED and PREDEFINED end the header pass without being consumed. The loop
                // exits with that line still in value, and the second pass handles it.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST) ||
                    (GetA2MLKeyword(ref value, out keyword) && (keyword == A2ML_KEYWORDS.EVENT_FIXED || keyword == A2ML_KEYWORDS.PREDEFINED)))
                {
                    break;
                }
                // Until the channel number is known, every line is treated as header text. Once it
                // is known, only keyword lines are read for the other four values.
                if (eventchannel.HasValue)
                {
                    if (GetA2MLKeyword(ref value, out keyword))
                    {
                        switch (keyword)
                        {
                            case A2ML_KEYWORDS.DAQ_LIST_TYPE:
                                // A keyword line must split into exactly the keyword and one
                                // value. For example "MAX_ODT 5" gives ["MAX_ODT", "5"] and maxodt
                                // = 5, while "MAX_ODT 5 6" is rejected.
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                DAQ_LIST_TYPE type;
                                if (values == null || values.Length != 2 || !Enum.TryParse<DAQ_LIST_TYPE>(values[1].Trim(), out type))
                                {
                                    throw new XCPException("Invalid DAQ_LIST_TYPE in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                daqlisttype = type;
                                break;
                            case A2ML_KEYWORDS.MAX_ODT:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte odt;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out odt))
                                {
                                    throw new XCPException("Invalid MAX_ODT in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                maxodt = odt;
                                break;
                            case A2ML_KEYWORDS.MAX_ODT_ENTRIES:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte entries;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out entries))
                                {
                                    throw new XCPException("Invalid MAX_ODT_ENTRIES in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                maxodtentries = entries;
                                break;
                            case A2ML_KEYWORDS.FIRST_PID:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte pid;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out pid))
                                {
                                    throw new XCPException("Invalid FIRST_PID in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                firstpid = pid;
                                break;
                        }
                    }
                }
                else
                {
                    // Strips the begin tag and the DAQ_LIST keyword so that only the channel
                    // number is left. For example, if only "3" remains, the channel is 3.
                    value = value.Replace(A2L_BEGIN_TAG, String.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.DAQ_LIST, ref value);
                    values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    ushort channel;
                    // A header line that leaves anything other than one numeric token is skipped
                    // without error, and the channel stays unset until a later line supplies it.
                    if (values != null && values.Length == 1 && TryParseUShortHexDec(values[0].Trim(), out channel))
                    {
                        eventchannel = channel;
                    }
                }
                // Comments are cleared from each new line before the next iteration's keyword
                // tests look at it.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // Leaving the loop because the stream ended, rather than through the break, means the
            // block was never closed.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }
            // All five header values are required, so a list that omits any of them (for example
            // FIRST_PID) is rejected even if it closed correctly.
            if (!eventchannel.HasValue || !daqlisttype.HasValue || !maxodt.HasValue || !maxodtentries.HasValue || !firstpid.HasValue)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }
            // The list is built before the second pass so that EVENT_FIXED can be stored on it
            // directly.
            daqlist = new DAQList(eventchannel.Value, daqlisttype.Value, maxodt.Value, maxodtentries.Value, firstpid.Value);
            // This is the second pass. It starts with the line that ended the first pass, so a
            // DAQ_LIST end line found there leaves the loop at once without reading further.
            do
            {
                CheckCancellation(ref worker);
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST))
                {
                    break;
                }
                if (GetA2MLKeyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        // EVENT_FIXED takes one 16-bit event number, for example "EVENT_FIXED 2"
                        // sets EventFixed to 2.
                        case A2ML_KEYWORDS.EVENT_FIXED:
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            ushort eventnumber;
                            if (values == null || values.Length != 2 || !TryParseUShortHexDec(values[1], out eventnumber))
                            {
                                throw new XCPException("Invalid EVENT_FIXED in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                            }
                            daqlist.EventFixed = eventnumber;
                            break;
                        // The content of a PREDEFINED block is read and thrown away up to its own
                        // end keyword. The loop reads only while the stream has lines, so an
                        // unclosed PREDEFINED block throws instead of running past the end.
                        case A2ML_KEYWORDS.PREDEFINED:
                            while (!IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PREDEFINED))
                            {
                                CheckCancellation(ref worker);
                                if (reader.EndOfStream)
                                {
                                    throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                value = reader.ReadLine();
                                ClearComments(ref value);
                            }
                            break;
                    }
                }
                // Keywords other than EVENT_FIXED and PREDEFINED fall through the switch and their
                // lines are passed over.
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }
        }

        /// <summary>
        /// Parses an EVENT block whose eight fields must each sit on their own line: name, comment,
        /// channel number, direction, max DAQ lists, cycle time, time unit and priority.
        /// </summary>
        private static void ParseEventChannel(string value, ref StreamReader reader, out EventChannel eventchannel, ref BackgroundWorker worker)
        {
            ClearComments(ref value); 
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
            }

            // The out parameter is given a default first because the loop can end in a throw
            // without ever building a channel.
            eventchannel = default(EventChannel);
            string name, comment;
            ushort channelnumber;
            EVENT_CHANNEL_DIRECTION direction;
            byte uppermax, cycletime, timeunit, priority;
            // The builder starts empty and collects the header line plus every body line, each
            // ending in a line break. The closing line is tested before it is appended, so it is
            // never collected.
            StringBuilder builder = new StringBuilder();
            do
            {
                CheckCancellation(ref worker);
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.EVENT))
                {
                    // Tags and the EVENT keyword are removed from the collected text, so only the
                    // field lines are left to split.
                    value = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty);
                    RemoveKeyword(A2ML_KEYWORDS.EVENT, ref value);
                    // The split is on line breaks, not whitespace, so a quoted name or comment may
                    // contain spaces but two fields on one line count as one entry.
                    string[] values = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref values);
                    // Exactly eight entries are required after blank entries are removed. An extra
                    // line or a missing one fails the whole event.
                    if (values == null || values.Length != 8)
                    {
                        throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    // Quotes are removed from the name. A name that is empty once unquoted, such
                    // as "", is rejected, while an empty comment is allowed.
                    name = values[0].Replace("\"", String.Empty).Trim();
                    if (String.IsNullOrEmpty(name))
                    {
                        throw new XCPException("Invalid EVENT name!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    comment = values[1].Replace("\"", String.Empty).Trim();
                    if (!TryParseUShortHexDec(values[2].Trim(), out channelnumber))
                    {
                        throw new XCPException("Invalid EVENT channel number!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    if (!Enum.TryParse<EVENT_CHANNEL_DIRECTION>(values[3].Trim(), out direction))
                    {
                        throw new XCPException("Invalid EVENT channel direction!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    if (!TryParseByteHexDec(values[4].Trim(), out uppermax))
                    {
                        throw new XCPException("Invalid EVENT max daq list!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    if (!TryParseByteHexDec(values[5].Trim(), out cycletime))
                    {
                        throw new XCPException("Invalid EVENT time cycle!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    if (!TryParseByteHexDec(values[6].Trim(), out timeunit))
                    {
                        throw new XCPException("Invalid EVENT time unit!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    if (!TryParseByteHexDec(values[7].Trim(), out priority))
                    {
                        throw new XCPException("Invalid EVENT priority!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }
                    // The channel is only built after all eight fields have parsed, so a failure
                    // in any field leaves eventchannel at its default when the exception is
                    // thrown.
                    eventchannel = new EventChannel(name, comment, channelnumber, direction, uppermax, cycletime, timeunit, priority);
                    break;
                }
                // The line is appended before the next one is read, so the header line given by
                // the caller is part of the collected text.
                builder.AppendLine(value);
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            // Reaching the end of input without the EVENT end keyword throws, even if some fields
            // were read.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
            }
        }

        /// <summary>
        /// Parses a PAG block: a maximum segment count followed by an optional FREEZE_SUPPORTED
        /// flag, all joined into one whitespace-separated string.
        /// </summary>
        private static void ParsePag(string value, ref StreamReader reader, out Pag? pag, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (String.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
            }

            pag = null;
            string[] values;
            ushort maxsegments;
            // The header line seeds the builder, and later lines are joined with a single space so
            // that values split across lines still separate cleanly.
            StringBuilder builder = new StringBuilder(value);
            do
            {
                CheckCancellation(ref worker);
                // The end test runs on the line that was last appended, so the closing line is
                // already in the builder, which is why both begin and end tags are stripped below.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PAG))
                {
                    // Whole-block text is cleaned at once so that a block written on one line and
                    // one written over several lines reduce to the same tokens.
                    value = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.PAG, ref value);
                    values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref values);
                    // One or two tokens are accepted: the segment count alone, or the count
                    // followed by one more word.
                    if (values == null || values.Length < 1 || values.Length > 2)
                    {
                        throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
                    }        
                    if (!TryParseUShortHexDec(values[0], out maxsegments))
                    {
                        throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
                    }
                    // The flag is set only when the second token is FREEZE_SUPPORTED. For example,
                    // tokens 2 and FREEZE_SUPPORTED give Pag(2, true).
                    if (values.Length == 2 && IsA2MLKeyword(ref values[1], A2ML_KEYWORDS.FREEZE_SUPPORTED))
                    {
                        pag = new Pag((byte)maxsegments, true);
                    }
                    else
                    {
                        // A lone count such as 2 gives Pag(2). A second token that is not
                        // FREEZE_SUPPORTED is accepted and produces the same result.
                        pag = new Pag((byte)maxsegments);
                    }
                    break;
                }
                // The next line is read and appended before the end test on the following
                // iteration.
                value = reader.ReadLine();
                ClearComments(ref value);
                builder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
            }
        }

        /// <summary>
        /// Parses a PGM block in two phases: the header line (mode, max sectors, max CTO) is
        /// gathered until the first nested keyword or end line, and then the nested SECTOR,
        /// communication mode and INTERLEAVED entries are read.
        /// </summary>
        private static void ParsePgm(string value, ref StreamReader reader, out Pgm? pgm, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (String.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid PGM!", A2ML_KEYWORDS.PGM, "ParsePgm");
            }

            pgm = null;
            string[] values;
            A2ML_KEYWORDS keyword;
            PGM_MODE mode;
            // parsed records whether any optional part was found. If none was, the plain
            // three-value Pgm from the header is returned as is.
            bool parsed = false;
            byte maxsectors, maxctopergm;
            byte? interleaved = null;
            List<Sector> sectors = new List<Sector>();
            CommunicationModeSupported comm = null;
            // The header line seeds the builder. Following lines are added only while they carry
            // no keyword, so a header spread over several plain lines is still joined.
            StringBuilder builder = new StringBuilder(value);
            do
            {
                // Unlike the DAQ_LIST parser, a new line is read before the first test, so the
                // header line given by the caller is never itself tested as an end line.
                value = reader.ReadLine();
                ClearComments(ref value);
                CheckCancellation(ref worker);
                // Any keyword other than PGM marks the start of the body, so header collection
                // stops there and that line is not added to the header text.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PGM) || 
                    (GetA2MLKeyword(ref value, out keyword) && !(keyword == A2ML_KEYWORDS.PGM)))
                {
                    // A separate header variable keeps value holding the line that stopped
                    // collection, so the second phase can still process it.
                    string header = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.PGM, ref header);
                    values = header.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref values);
                    // The header must reduce to exactly mode, max sectors and max CTO. For
                    // example, three tokens parse into a Pgm with those three values.
                    if (values == null || values.Length != 3)
                    {
                        throw new XCPException("Invalid PGM!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }
                    if (!Enum.TryParse<PGM_MODE>(values[0], out mode))
                    {
                        throw new XCPException("Invalid PGM mode!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }
                    if (!TryParseByteHexDec(values[1], out maxsectors))
                    {
                        throw new XCPException("Invalid PGM max sectors!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }
                    if (!TryParseByteHexDec(values[2], out maxctopergm))
                    {
                        throw new XCPException("Invalid PGM cto pgm!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }
                    // pgm is set only here, just before the break. Leaving the loop any other way
                    // throws, so pgm has a value when the second phase begins.
                    pgm = new Pgm(mode, maxsectors, maxctopergm);
                    break;
                }
                builder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PGM", A2ML_KEYWORDS.PGM, "ParsePgm");
            }
            // The second phase starts with the line already in value, which is the first nested
            // keyword line or the PGM end line.
            parsed = false;
            do
            {
                // A PGM keyword, such as the block's own end line, ends the body. Lines without a
                // keyword are passed over.
                if (GetA2MLKeyword(ref value, out keyword))
                {
                    if (keyword == A2ML_KEYWORDS.PGM)
                    {
                        break;
                    }
                    switch (keyword)
                    {
                        // ParseSector reads through its own end keyword on the shared reader, so
                        // reading here continues after the sector.
                        case A2ML_KEYWORDS.SECTOR:
                            Sector? sector;
                            ParseSector(value, ref reader, out sector, ref worker);
                            sectors.Add(sector.Value);
                            parsed = true;
                            break;
                        // The communication mode starts with both block modes off. SLAVE and
                        // MASTER lines then switch them on, so they must come after this keyword.
                        case A2ML_KEYWORDS.COMMUNICATION_MODE_SUPPORTED:
                            comm = new CommunicationModeSupported(false, false);
                            parsed = true;
                            break;
                        // SLAVE sets only a flag and does not set parsed by itself. It can only
                        // appear once COMMUNICATION_MODE_SUPPORTED has already set parsed.
                        case A2ML_KEYWORDS.SLAVE:
                            if (comm == null)
                            {
                                throw new XCPException("Invalid SLAVE in PGM!", A2ML_KEYWORDS.SLAVE, "ParsePgm");
                            }
                            comm.IsSlaveBlockModeSupported = true;
                            break;
                        // MASTER needs two decimal bytes, for example "MASTER 8 2" sets MaxBS 8
                        // and MinST 2. Byte.TryParse is used here, not the hex-or-decimal helper.
                        case A2ML_KEYWORDS.MASTER:
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte maxbs, minst;
                            // MASTER is rejected if it comes before COMMUNICATION_MODE_SUPPORTED,
                            // has a wrong token count or has a value outside 0 to 255.
                            if (comm == null  || values == null || values.Length != 3 || !Byte.TryParse(values[1].Trim(), out maxbs) || !Byte.TryParse(values[2].Trim(), out minst))
                            {
                                throw new XCPException("Invalid MASTER in PGM!", A2ML_KEYWORDS.MASTER, "ParsePgm");
                            }
                            comm.IsMasterBlockModeSupported = true;
                            comm.MaxBS = maxbs;
                            comm.MinST = minst;
                            break;
                        // INTERLEAVED takes one byte, for example "INTERLEAVED 2" stores 2.
                        case A2ML_KEYWORDS.INTERLEAVED:
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte interleav;
                            if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1].Trim(), out interleav))
                            {
                                throw new XCPException("Invalid INTERLEAVED in PGM!", A2ML_KEYWORDS.INTERLEAVED, "ParsePgm");
                            }
                            interleaved = interleav;
                            parsed = true;
                            break;
                        // BLOCK, SEED_AND_KEY_EXTERNAL_FUNCTION and OPTIONAL_CMD are recognised
                        // but contribute nothing, and their lines are passed over.
                        case A2ML_KEYWORDS.BLOCK:
                            break;
                        case A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION:
                            break;
                        case A2ML_KEYWORDS.OPTIONAL_CMD:
                            break;
                    }
                }
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PGM", A2ML_KEYWORDS.PGM, "ParsePgm");
            }
            // When any optional part was found, the header values are carried over into a fuller
            // Pgm along with sectors, communication mode and interleave size.
            if (parsed)
            {
                // pgm.Value is safe to read here because the header phase either set pgm or threw.
                pgm = new Pgm(pgm.Value.Mode, pgm.Value.MaxSectors, pgm.Value.MaxCTOPgm, sectors, comm, interleaved);
            }
        }

        /// <summary>
        /// Parses a SECTOR block whose seven fields must each sit on their own line: name, number,
        /// address, length, clear sequence number, program sequence number and program method.
        /// </summary>
        private static void ParseSector(string value, ref StreamReader reader, out Sector? sector, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (String.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
            }

            sector = null;
            string[] values;
            string sectorname;
            byte sectornumber, clearsequencenumber, programsequencenumber, programmethod;
            uint sectoraddress, sectorlength;
            // The header line seeds the builder with no line break after it, and each later line
            // is added with a trailing line break.
            StringBuilder builder = new StringBuilder(value);
            do
            {
                // The next line is read before the end test, and the closing line is not appended,
                // so the end keyword never reaches the field list.
                value = reader.ReadLine();
                ClearComments(ref value);
                CheckCancellation(ref worker);
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.SECTOR))
                {
                    // Tags and the SECTOR keyword are removed so that only the field lines remain
                    // for splitting.
                    value = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.SECTOR, ref value);
                    // The split is on line breaks, so each field needs its own line. Exactly seven
                    // entries must remain once blank entries are dropped.
                    values = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref values);
                    if (values == null || values.Length != 7)
                    {
                        throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (String.IsNullOrWhiteSpace(values[0]))
                    {
                        throw new XCPException("Invalid SECTOR name", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    // The emptiness check above runs before the quotes are removed, so a name
                    // given as "" passes it and becomes an empty string here.
                    sectorname = values[0].Replace("\"", String.Empty).Trim();
                    if (!TryParseByteHexDec(values[1].Trim(), out sectornumber))
                    {
                        throw new XCPException("Invalid SECTOR number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (!TryParseUIntHexDec(values[2].Trim(), out sectoraddress))
                    {
                        throw new XCPException("Invalid SECTOR address", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (!TryParseUIntHexDec(values[3].Trim(), out sectorlength))
                    {
                        throw new XCPException("Invalid SECTOR length", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (!TryParseByteHexDec(values[4].Trim(), out clearsequencenumber))
                    {
                        throw new XCPException("Invalid SECTOR clear sequence number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (!TryParseByteHexDec(values[5].Trim(), out programsequencenumber))
                    {
                        throw new XCPException("Invalid SECTOR program sequence number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    if (!TryParseByteHexDec(values[6].Trim(), out programmethod))
                    {
                        throw new XCPException("Invalid SECTOR program method", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    sector = new Sector(sectorname, sectornumber, sectoraddress, sectorlength, clearsequencenumber, programsequencenumber, programmethod);
                    break;
                }
                builder.AppendLine(value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
            }
        }

        /// <summary>
        /// Parses an XCP_ON_TCP_IP block: a four-token header giving version, port and either a
        /// host name or an IP address, then nested DAQ, PROTOCOL_LAYER and TRANSPORT_LAYER_INSTANCE
        /// entries.
        /// </summary>
        private static void ParseXcpOnTcpIp(string value, out XCPOnTcpIp xcpontcpip, ref StreamReader reader, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (String.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid XCP_ON_TCP_IP", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXcpOnTcpIp");
            }

            string[] values;
            ushort version;
            int port;
            IPAddress ipaddress = null;
            string hostname = null;

            xcpontcpip = null;
            A2ML_KEYWORDS keyword;
            // As in ParsePgm, the header is gathered from the caller's line plus following lines
            // until a nested keyword or the end line appears.
            StringBuilder builder = new StringBuilder(value);
            do
            {
                value = reader.ReadLine();
                ClearComments(ref value);
                CheckCancellation(ref worker);
                // The first keyword other than XCP_ON_TCP_IP stops header collection, and that
                // line stays in value for the body loop below.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_TCP_IP) ||
                    (GetA2MLKeyword(ref value, out keyword) && !(keyword == A2ML_KEYWORDS.XCP_ON_TCP_IP)))
                {
                    // A separate header variable keeps value holding the line that stopped
                    // collection.
                    string header = builder.ToString().Replace(A2L_BEGIN_TAG, String.Empty).Replace(A2L_END_TAG, String.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.XCP_ON_TCP_IP, ref header);
                    values = header.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    RemoveEmptyEntries(ref values);
                    // Exactly four tokens are required, so a quoted host name or address must
                    // contain no whitespace.
                    if (values == null || values.Length != 4)
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }
                    if (!TryParseUShortHexDec(values[0], out version))
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP version!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }
                    if (!TryParseIntHexDec(values[1], out port))
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP port!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }

                    // The third token chooses the address form and is matched with exact case, so
                    // any other word is rejected.
                    switch (values[2])
                    {
                        case "HOST_NAME":
                            if (String.IsNullOrWhiteSpace(values[3]) || !values[3].StartsWith("\"") || !values[3].EndsWith("\""))
                            {
                                    throw new XCPException("Invalid XCP_ON_TCP_IP HOST_NAME!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                            }
                            // The host name is kept without its quotes and no address is parsed.
                            // For example, "HOST_NAME" followed by "\"ecu1\"" gives hostname ecu1
                            // and ipaddress null.
                            hostname = values[3].Trim('"');
                            break;
                        case "ADDRESS":
                            if (String.IsNullOrWhiteSpace(values[3]) || !values[3].StartsWith("\"") || !values[3].EndsWith("\"") || 
                                !IPAddress.TryParse(values[3].Trim('"'), out ipaddress))
                            {
                                throw new XCPException("Invalid XCP_ON_TCP_IP IP_ADDRESS!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                            }
                            break;
                        default:
                            throw new XCPException("Invalid XCP_ON_TCP_IP HOST_NAME or IP_ADDRESS!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }
                    // Exactly one of ipaddress and hostname is non-null when the object is built,
                    // depending on the branch taken above.
                    xcpontcpip = new XCPOnTcpIp(version, port, ipaddress, hostname);
                    break;
                }
                builder.Append(" " + value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCP_ON_TCP_IP", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXcpOnTcpIp");
            }
            // The body loop starts with the line that ended the header, and a keyword line equal
            // to XCP_ON_TCP_IP (such as the block's own end line) ends it.
            do
            {
                if (GetA2MLKeyword(ref value, out keyword))
                {
                    if (keyword == A2ML_KEYWORDS.XCP_ON_TCP_IP)
                    {
                        break;
                    }
                    switch (keyword)
                    {
                        // DAQ and PROTOCOL_LAYER are handed to their own parsers, which continue
                        // reading from the shared reader, and the results are stored on the object
                        // built from the header.
                        case A2ML_KEYWORDS.DAQ:
                            DAQ daq;
                            ParseDAQ(value, ref reader, out daq, ref worker);
                            xcpontcpip.Daq = daq;
                            break;
                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            ProtocolLayer protocollayer;
                            ParseProtocolLayer(value, ref reader, out protocollayer, ref worker);
                            xcpontcpip.ProtocolLayer = protocollayer;
                            break;
                        // The instance name is whatever is left after the keyword is removed, with
                        // whitespace and then quotes trimmed.
                        case A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE:
                            RemoveKeyword(A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE, ref value);
                            xcpontcpip.TransportLayerInstance = value.Trim().Trim('"');
                            break;
                    }
                }
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            while (!reader.EndOfStream);
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCPOnTcpIp", A2ML_KEYWORDS.XCP_ON_CAN, "ParseXcpOnTcpIp");
            }
        }

        /// <summary>
        /// Reads past an XCP_ON_UDP_IP block up to its end keyword and keeps none of its content.
        /// </summary>
        private static void ParseXcpOnUdpIp(string value, ref StreamReader reader, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (String.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid XCP_ON_UDP_IP", A2ML_KEYWORDS.XCP_ON_UDP_IP, "ParseXcpOnUdpIp");
            }

            // Lines are read and discarded until the end keyword. The header line passed in is
            // never checked as an end line.
            StringBuilder builder = new StringBuilder(value);
            do
            {
                value = reader.ReadLine();
                ClearComments(ref value);
                CheckCancellation(ref worker);
                // Only the UDP block's own end keyword stops the skip, so nested blocks inside it
                // are passed over with it.
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_UDP_IP))
                {
                    break;
                }
            }
            while (!reader.EndOfStream);
            // Running out of input before the end keyword throws, as in the other parsers.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCP_ON_UDP_IP", A2ML_KEYWORDS.XCP_ON_UDP_IP, "ParseXcpOnUdpIp");
            }
        }
        #endregion
    }
}
