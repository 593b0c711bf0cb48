/*
 * Parses the DAQ list, event channel, PAG, PGM, sector and XCP on TCP/IP and UDP/IP blocks of an
 * A2L/A2ML description, reading line by line from a shared A2LStreamReader. Each parser gets the
 * block's first line as a string, reads further lines from the same reader and either sets its out
 * value or throws XCPException. Nested blocks are handled by handing the current line and the same
 * reader to another parser (PGM to ParseSector, TCP/IP to ParseDAQ and ParseProtocolLayer), so the
 * caller continues after the nested block. Every parser first checks the given first line for
 * empty text or an end tag, and throws if the stream runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        #region Internal Methods

        /// <summary>
        /// Reads in two phases: first the event number and the required keyword lines, then the
        /// optional EVENT_FIXED and PREDEFINED entries until the DAQ_LIST end keyword.
        /// </summary>
        private static void ParseDAQList(string value, ref A2LStreamReader reader, out DAQList daqlist, CancellationToken cancellationToken)
        {
            ClearComments(ref value);

            // The passed-in line must hold the DAQ_LIST header; whitespace-only text or a bare end
            // tag leaves nothing to parse.
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }

            A2ML_KEYWORDS keyword;
            // Each required value starts as null so that the code can tell whether its keyword has
            // been seen; all five must be set before the DAQList is built.
            ushort? eventnumber = null;
            DAQ_LIST_TYPE? daqlisttype = null;
            byte? maxodt = null;
            byte? maxodtentries = null;
            byte? firstpid = null;

            StringBuilder recordlayoutsb = new StringBuilder();
            string[] values;

            //Search forward until next keyword/end tag
            do
            {
                // Cancellation is checked once per line, so a long block can be stopped between
                // lines.
                CheckCancellation(cancellationToken);

                //break if end tag because someone missed to name the key, maybe something is wrong
                //break if event fixed because we now parse event fixed
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST) || GetA2MLKeyword(ref value, out keyword) && (keyword == A2ML_KEYWORDS.EVENT_FIXED || keyword == A2ML_KEYWORDS.PREDEFINED))
                {
                    // The line that stops this phase stays in value, so the second phase handles
                    // EVENT_FIXED or PREDEFINED without reading a new line first.
                    break;
                }

                //First parse all keywords?! we have to do this now because some keywords are optional and some are not.
                //Overall parsing of reading db is bad. But maybe there's no other way because endtags are optional.
                if (eventnumber != null)
                {
                    // Once the event number is known, each line is taken as a keyword line; lines
                    // whose keyword is not in this switch fall through and are skipped.
                    if (GetA2MLKeyword(ref value, out keyword))
                    {
                        switch (keyword)
                        {
                            case A2ML_KEYWORDS.DAQ_LIST_TYPE:
                                // A keyword line must split into exactly two tokens, e.g. "MAX_ODT
                                // 4" gives {"MAX_ODT", "4"}; a third token or a missing value
                                // throws.
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                DAQ_LIST_TYPE tmpDaqlistType;
                                // Enum.TryParse matches an enum member name and also accepts a
                                // numeric string, so both forms pass this check.
                                if (values == null || values.Length != 2 || !Enum.TryParse<DAQ_LIST_TYPE>(values[1].Trim(), out tmpDaqlistType))
                                {
                                    throw new XCPException("Invalid DAQ_LIST_TYPE in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                daqlisttype = tmpDaqlistType;
                                break;

                            case A2ML_KEYWORDS.MAX_ODT:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte tmpMaxOdt;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out tmpMaxOdt))
                                {
                                    throw new XCPException("Invalid MAX_ODT in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                maxodt = tmpMaxOdt;
                                break;

                            case A2ML_KEYWORDS.MAX_ODT_ENTRIES:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte tmpMaxOdtEntries;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out tmpMaxOdtEntries))
                                {
                                    throw new XCPException("Invalid MAX_ODT_ENTRIES in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                maxodtentries = tmpMaxOdtEntries;
                                break;

                            case A2ML_KEYWORDS.FIRST_PID:
                                values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                                byte tmpFirstPid;
                                if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1], out tmpFirstPid))
                                {
                                    throw new XCPException("Invalid FIRST_PID in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                                }
                                firstpid = tmpFirstPid;
                                break;
                        }
                    }
                }
                else
                {
                    // Until an event number is found, the line is read as the header: begin tag
                    // and DAQ_LIST keyword are removed, e.g. "/begin DAQ_LIST 3" leaves "3".
                    value = value.Replace(A2L_BEGIN_TAG, string.Empty).Trim();

                    RemoveKeyword(A2ML_KEYWORDS.DAQ_LIST, ref value);
                    values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    ushort tmpEventNumber;
                    // If the remainder is not exactly one number, eventnumber stays null and the
                    // next line is tried as the header again.
                    if (values != null && values.Length == 1 && TryParseUShortHexDec(values[0].Trim(), out tmpEventNumber))
                    {
                        eventnumber = tmpEventNumber;
                    }
                }

                // Advances to the next line; the loop condition then checks whether the reader
                // still has lines.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The loop only ends this way when the reader is exhausted, so running out of lines
            // before the second phase counts as an invalid block.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }

            // DAQ_LIST_TYPE, MAX_ODT, MAX_ODT_ENTRIES, FIRST_PID and the event number are all
            // mandatory; any missing one throws.
            if (eventnumber == null || daqlisttype == null || maxodt == null || maxodtentries == null || firstpid == null)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }

            // Optional values found below are set on this object afterwards.
            daqlist = new DAQList(eventnumber.Value, daqlisttype.Value, maxodt.Value, maxodtentries.Value, firstpid.Value);

            // Second phase: runs from the line that stopped the first loop until the DAQ_LIST end
            // keyword.
            do
            {
                CheckCancellation(cancellationToken);

                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST))
                {
                    break;
                }

                if (GetA2MLKeyword(ref value, out keyword))
                {
                    switch (keyword)
                    {
                        case A2ML_KEYWORDS.EVENT_FIXED:
                            // EVENT_FIXED also needs two tokens, e.g. "EVENT_FIXED 2" sets
                            // EventFixed to 2.
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            ushort tmpEventFixed;
                            if (values == null || values.Length != 2 || !TryParseUShortHexDec(values[1], out tmpEventFixed))
                            {
                                throw new XCPException("Invalid EVENT_FIXED in DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
                            }

                            daqlist.EventFixed = tmpEventFixed;
                            break;

                        case A2ML_KEYWORDS.PREDEFINED:
                            // A PREDEFINED block is only read past: lines are consumed until its
                            // end keyword and none of their content is stored.
                            while (!IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PREDEFINED))
                            {
                                CheckCancellation(cancellationToken);

                                // If PREDEFINED has no end keyword, reaching the end of the stream
                                // throws.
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

                // After a keyword line or a finished PREDEFINED block, the next line is read for
                // the next check.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Running out of lines before the DAQ_LIST end keyword makes the whole list invalid.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid DAQ_LIST!", A2ML_KEYWORDS.DAQ_LIST, "ParseDAQList");
            }
        }

        /// <summary>
        /// Collects all lines of an EVENT block into a buffer until the EVENT end keyword, then
        /// parses eight fields from it in a fixed order.
        /// </summary>
        private static void ParseEventChannel(string value, ref A2LStreamReader reader, out EventChannel eventchannel, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no EVENT-keyword?
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
            }

            // Default values
            eventchannel = default(EventChannel);

            // Holds every line before the end line, each added with AppendLine so that the field
            // split below can go by line breaks.
            StringBuilder sb = new StringBuilder();

            string shortname;
            string longname;
            ushort channel;
            EVENT_CHANNEL_DIRECTION direction;
            byte maxquues;
            byte timecycle;
            byte timeunit;
            byte priority;

            // Seek next keyword
            do
            {
                // Cancel?
                CheckCancellation(cancellationToken);

                // Is EVENT keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.EVENT))
                {
                    // Remove the tags and keywords
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty);
                    // After the tags and keyword are removed, the text is split on line breaks,
                    // not on whitespace, so each of the eight fields must sit on its own line:
                    // short name, long name, channel, direction, max DAQ lists, time cycle, time
                    // unit and priority.
                    RemoveKeyword(A2ML_KEYWORDS.EVENT, ref value);

                    // Split up the values
                    string[] values = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Remove empty entries because splitting strings leads to empty string sometimes.
                    RemoveEmptyEntries(ref values);

                    // Do we have enough values?
                    if (values == null || values.Length != 8)
                    {
                        throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }

                    // Parse the arguments & values. Needs a try/catch?
                    shortname = values[0].Replace("\"", string.Empty).Trim();
                    // Quotes are removed from the names; only the short name must be non-empty
                    // after that.
                    if (string.IsNullOrEmpty(shortname))
                    {
                        throw new XCPException("Invalid EVENT name!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }

                    // The long name may be empty, e.g. "" becomes an empty string and is accepted.
                    longname = values[1].Replace("\"", string.Empty).Trim();

                    // The channel number is a ushort; the remaining numeric fields below are
                    // bytes, so a value that does not fit a byte fails its parse and throws.
                    if (!TryParseUShortHexDec(values[2].Trim(), out channel))
                    {
                        throw new XCPException("Invalid EVENT channel number!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }

                    // The direction must match an EVENT_CHANNEL_DIRECTION member name or a numeric
                    // value.
                    if (!Enum.TryParse<EVENT_CHANNEL_DIRECTION>(values[3].Trim(), out direction))
                    {
                        throw new XCPException("Invalid EVENT channel direction!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }

                    if (!TryParseByteHexDec(values[4].Trim(), out maxquues))
                    {
                        throw new XCPException("Invalid EVENT max daq list!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
                    }

                    if (!TryParseByteHexDec(values[5].Trim(), out timecycle))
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

                    // Only this assignment gives eventchannel a real value; every other way out of
                    // the loop throws.
                    eventchannel = new EventChannel(shortname, longname, channel, direction, maxquues, timecycle, timeunit, priority);
                    break;
                }
                else
                {
                    // Lines are gathered here until the end keyword line appears; that line itself
                    // is not added.
                    sb.AppendLine(value);
                }

                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // Reaching the end of the reader without the EVENT end keyword makes the block
            // invalid.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid EVENT!", A2ML_KEYWORDS.EVENT, "ParseEventChannel");
            }
        }

        /// <summary>
        /// Joins the PAG block's lines with spaces until the PAG end keyword, then reads a segment
        /// number and an optional FREEZE_SUPPORTED flag from the whole text.
        /// </summary>
        private static void ParsePag(string value, ref A2LStreamReader reader, out Pag? pag, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no PAG-keyword?
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
            }

            // Default values
            pag = null;

            string[] values;
            ushort segmentColumnNumber;

            // The buffer starts with the header line, and every later line is appended with a
            // space, so the values may span several lines.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                // Cancel?
                CheckCancellation(cancellationToken);

                // Is PAG keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PAG))
                {
                    // Remove the tags and keywords
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    // Because the end line was appended before it was detected, both tags are
                    // stripped and the PAG keyword removed before the text is split on whitespace
                    // into one or two tokens.
                    RemoveKeyword(A2ML_KEYWORDS.PAG, ref value);

                    // Split up the values
                    values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Remove empty entries because splitting strings leads to empty string sometimes.
                    RemoveEmptyEntries(ref values);

                    // Do we have enough values?
                    if (values == null || values.Length < 1 || values.Length > 2)
                    {
                        throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
                    }

                    // Parse the arguments & values. Needs a try/catch?
                    if (!TryParseUShortHexDec(values[0], out segmentColumnNumber))
                    {
                        throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
                    }

                    // Optional parameter
                    if (values.Length == 2 && IsA2MLKeyword(ref values[1], A2ML_KEYWORDS.FREEZE_SUPPORTED))
                    {
                        // Example: "/begin PAG 2 FREEZE_SUPPORTED /end PAG" leaves {"2",
                        // "FREEZE_SUPPORTED"} and builds a Pag with segment number 2 and freeze
                        // support set.
                        pag = new Pag((byte)segmentColumnNumber, true);
                    }
                    else
                    {
                        // With one token, or a second token other than FREEZE_SUPPORTED, the
                        // single-argument constructor is used.
                        pag = new Pag((byte)segmentColumnNumber);
                    }

                    break;
                }

                value = reader.ReadLine();
                ClearComments(ref value);

                // The space keeps the last value of one line from running into the first value of
                // the next.
                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // The reader ran out before the PAG end keyword.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PAG", A2ML_KEYWORDS.PAG, "ParsePag");
            }
        }
        
        /// <summary>
        /// Reads the PGM header values up to the first nested keyword, then reads SECTOR,
        /// communication mode and INTERLEAVED entries until a line whose keyword is PGM, and
        /// rebuilds the Pgm with them if any were found.
        /// </summary>
        private static void ParsePgm(string value, ref A2LStreamReader reader, out Pgm? pgm, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no PGM-keyword?
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid PGM!", A2ML_KEYWORDS.PGM, "ParsePgm");
            }

            // Default values
            pgm = null;

            string[] values;
            A2ML_KEYWORDS keyword;
            PGM_MODE pgmmode;
            byte maxsectors;
            byte maxctopgm;

            // Optional parts stay null or empty unless their keywords appear in the body.
            Byte? interleavedTimeout = null;
            List<Sector> sectorlist = new List<Sector>();
            CommunicationModeSupported commMode = null;          

            // The header line starts the buffer; further lines are added with a space until a
            // nested keyword or the end keyword appears.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                // Seek next keyword
                value = reader.ReadLine();
                // A line is read before the check, so the passed-in header line is never itself
                // tested for the end keyword.
                ClearComments(ref value);
                // Cancel?
                CheckCancellation(cancellationToken);

                // Is PGM keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.PGM) || (GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.PGM))
                {
                    // Remove the tags and keywords
                    string pgmValue = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    // The stopping line is not in the buffer and stays in value for the second
                    // loop; the header must split into exactly three tokens, e.g. "ABSOLUTE 1 8"
                    // gives mode, max sectors 1 and max CTO 8.
                    RemoveKeyword(A2ML_KEYWORDS.PGM, ref pgmValue);

                    // Split up the values
                    values = pgmValue.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Remove empty entries because splitting strings leads to empty string sometimes.
                    RemoveEmptyEntries(ref values);

                    // Do we have enough values?
                    if (values == null || values.Length != 3)
                    {
                        throw new XCPException("Invalid PGM!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }

                    // Parse the arguments & values. Needs a try/catch?
                    if (!Enum.TryParse<PGM_MODE>(values[0], out pgmmode))
                    {
                        throw new XCPException("Invalid PGM mode!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }

                    if (!TryParseByteHexDec(values[1], out maxsectors))
                    {
                        throw new XCPException("Invalid PGM max sectors!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }

                    if (!TryParseByteHexDec(values[2], out maxctopgm))
                    {
                        throw new XCPException("Invalid PGM cto pgm!", A2ML_KEYWORDS.PGM, "ParsePgm");
                    }

                    // A header-only Pgm is kept here and replaced at the end only if the body
                    // contains values.
                    pgm = new Pgm(pgmmode, maxsectors, maxctopgm);
                    break;
                }

                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Running out of lines before any nested keyword or the PGM end keyword makes the
            // block invalid.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PGM", A2ML_KEYWORDS.PGM, "ParsePgm");
            }

            // Search for sectors and others...
            bool hasValues = false;

            // Starts with the line that ended the header loop, so a nested keyword there is
            // handled without skipping it.
            do
            {
                if (GetA2MLKeyword(ref value, out keyword))
                {
                    if (keyword == A2ML_KEYWORDS.PGM)
                    {
                        // A line whose keyword is PGM, such as the block's end line, ends the
                        // body.
                        break;
                    }

                    switch (keyword)
                    {
                        case A2ML_KEYWORDS.SECTOR:
                            Sector? sector;
                            // ParseSector consumes the sector's own lines from the shared reader;
                            // it either sets sector or throws, so Value is set here.
                            ParseSector(value, ref reader, out sector, cancellationToken);
                            sectorlist.Add(sector.Value);
                            hasValues = true;
                            break;

                        case A2ML_KEYWORDS.COMMUNICATION_MODE_SUPPORTED:
                            // Both block-mode flags start false; SLAVE and MASTER lines after this
                            // one switch them on.
                            commMode = new CommunicationModeSupported(false, false);
                            hasValues = true;
                            break;

                        case A2ML_KEYWORDS.SLAVE:
                            // SLAVE and MASTER change the communication mode object, so
                            // COMMUNICATION_MODE_SUPPORTED must come before them.
                            if (commMode == null)
                            {
                                throw new XCPException("Invalid SLAVE in PGM!", A2ML_KEYWORDS.SLAVE, "ParsePgm");
                            }
                            commMode.IsSlaveBlockModeSupported = true;
                            break;

                        case A2ML_KEYWORDS.MASTER:
                            // MASTER needs three tokens parsed as plain bytes, e.g. "MASTER 8 2"
                            // sets MaxBS to 8 and MinST to 2.
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte maxBs;
                            byte minSt;
                            if (commMode == null || values == null || values.Length != 3 || !Byte.TryParse(values[1].Trim(), out maxBs) || !Byte.TryParse(values[2].Trim(), out minSt))
                            {
                                throw new XCPException("Invalid MASTER in PGM!", A2ML_KEYWORDS.MASTER, "ParsePgm");
                            }
                            commMode.IsMasterBlockModeSupported = true;
                            commMode.MaxBS = maxBs;
                            commMode.MinST = minSt;
                            break;

                        case A2ML_KEYWORDS.INTERLEAVED:
                            // INTERLEAVED needs two tokens, e.g. "INTERLEAVED 5" stores a timeout
                            // of 5.
                            values = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                            byte timeout;
                            if (values == null || values.Length != 2 || !TryParseByteHexDec(values[1].Trim(), out timeout))
                            {
                                throw new XCPException("Invalid INTERLEAVED in PGM!", A2ML_KEYWORDS.INTERLEAVED, "ParsePgm");
                            }

                            interleavedTimeout = timeout;
                            hasValues = true;
                            break;

                        // BLOCK, SEED_AND_KEY_EXTERNAL_FUNCTION and OPTIONAL_CMD are recognised
                        // but store nothing; the loop moves on to the next line.
                        case A2ML_KEYWORDS.BLOCK:
                            break;

                        case A2ML_KEYWORDS.SEED_AND_KEY_EXTERNAL_FUNCTION:
                            break;

                        case A2ML_KEYWORDS.OPTIONAL_CMD:
                            break;
                    }
                }

                // Nested parsers leave the reader after their own block, so this read continues
                // just past it.
                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The PGM body must end before the reader runs out.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid PGM", A2ML_KEYWORDS.PGM, "ParsePgm");
            }

            // Re-create PGM
            if (hasValues)
            {
                // Mode, max sectors and max CTO come from the header-only Pgm built earlier; the
                // lists found in the body are added to them.
                pgm = new Pgm(pgm.Value.Mode, pgm.Value.MaxSectors, pgm.Value.MaxCTOPgm, sectorlist, commMode, interleavedTimeout);
            }
        }

        /// <summary>
        /// Collects a SECTOR block's lines until the SECTOR end keyword and parses seven fields
        /// from them, splitting the text on line breaks.
        /// </summary>
        private static void ParseSector(string value, ref A2LStreamReader reader, out Sector? sector, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no SECTOR-keyword?
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
            }

            // Default values
            sector = null;

            string[] values;
            string sectorname;
            byte sectornumber;
            uint memaddr;
            uint memlength;
            byte sectorclearseqno;
            byte sectorpgmseqno;
            byte sectorpgmmethod;

            // The header line starts the buffer; the line read next is tested for the end keyword
            // before it is appended.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                // Seek next keyword
                value = reader.ReadLine();
                ClearComments(ref value);

                // Cancel?
                CheckCancellation(cancellationToken);

                // Is SECTOR keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.SECTOR))
                {
                    // Remove the tags and keywords
                    value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    // After the tags and keyword are removed, the text must split on line breaks
                    // into exactly seven entries: name, number, address, length, clear sequence
                    // number, program sequence number and program method.
                    RemoveKeyword(A2ML_KEYWORDS.SECTOR, ref value);

                    // Split up the values
                    values = value.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Remove empty entries because splitting strings leads to empty string sometimes.
                    RemoveEmptyEntries(ref values);

                    // Do we have enough values?
                    if (values == null || values.Length != 7)
                    {
                        throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    // Parse the arguments & values. Needs a try/catch?
                    if (string.IsNullOrWhiteSpace(values[0]))
                    {
                        throw new XCPException("Invalid SECTOR name", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }
                    // Quotes are removed from the name after the empty check, so a name made only
                    // of quotes passes that check.
                    sectorname = values[0].Replace("\"", string.Empty).Trim();

                    if (!TryParseByteHexDec(values[1].Trim(), out sectornumber))
                    {
                        throw new XCPException("Invalid SECTOR number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    // Address and length are parsed as uint so they can hold 32-bit memory values;
                    // the other numbers must fit a byte.
                    if (!TryParseUIntHexDec(values[2].Trim(), out memaddr))
                    {
                        throw new XCPException("Invalid SECTOR address", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    if (!TryParseUIntHexDec(values[3].Trim(), out memlength))
                    {
                        throw new XCPException("Invalid SECTOR length", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    if (!TryParseByteHexDec(values[4].Trim(), out sectorclearseqno))
                    {
                        throw new XCPException("Invalid SECTOR clear sequence number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    if (!TryParseByteHexDec(values[5].Trim(), out sectorpgmseqno))
                    {
                        throw new XCPException("Invalid SECTOR program sequence number", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    if (!TryParseByteHexDec(values[6].Trim(), out sectorpgmmethod))
                    {
                        throw new XCPException("Invalid SECTOR program method", A2ML_KEYWORDS.SECTOR, "ParseSector");
                    }

                    // Only this assignment sets sector; every other way out throws.
                    sector = new Sector(sectorname, sectornumber, memaddr, memlength, sectorclearseqno, sectorpgmseqno, sectorpgmmethod);
                    break;
                }

                // Lines go into the buffer with line breaks, which the split on NEWLINE_DELIMITERS
                // needs.
                sb.AppendLine(value);
            } while (!reader.EndOfStream);

            // The reader ran out before the SECTOR end keyword.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid SECTOR", A2ML_KEYWORDS.SECTOR, "ParseSector");
            }
        }

        /// <summary>
        /// Reads the header values of an XCP_ON_TCP_IP block up to the first nested keyword, then
        /// hands DAQ and PROTOCOL_LAYER blocks to their own parsers and reads
        /// TRANSPORT_LAYER_INSTANCE until a line whose keyword is XCP_ON_TCP_IP.
        /// </summary>
        private static void ParseXcpOnTcpIp(string value, out XCPOnTcpIp xcpontcpip, ref A2LStreamReader reader, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no XCP_ON_TCP_IP-keyword?
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid XCP_ON_TCP_IP", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXcpOnTcpIp");
            }

            // Default values
            string[] values;
            ushort version;
            int port;
            // Only one of ipaddress or hostname is set, depending on the third header token; the
            // other stays null.
            System.Net.IPAddress ipaddress = null;
            string hostname = null;
            xcpontcpip = null;

            A2ML_KEYWORDS keyword;

            // The header may span several lines; they are joined with spaces until a line with the
            // end keyword or any other keyword appears.
            StringBuilder sb = new StringBuilder(value);
            do
            {
                // Seek next keyword
                value = reader.ReadLine();
                ClearComments(ref value);

                // Cancel?
                CheckCancellation(cancellationToken);

                // Is XCP_ON_TCP_IP keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_TCP_IP) || (GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.XCP_ON_TCP_IP))
                {
                    // Remove the tags and keywords
                    string xcpValue = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
                    RemoveKeyword(A2ML_KEYWORDS.XCP_ON_TCP_IP, ref xcpValue);

                    // Split up the values
                    values = xcpValue.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                    // Remove empty entries because splitting strings leads to empty string sometimes.
                    RemoveEmptyEntries(ref values);

                    // Do we have enough values?
                    if (values == null || values.Length != 4)
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }

                    // Parse the arguments & values. Needs a try/catch?
                    if (!TryParseUShortHexDec(values[0], out version))
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP version!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }

                    // The port is parsed as an int.
                    if (!TryParseIntHexDec(values[1], out port))
                    {
                        throw new XCPException("Invalid XCP_ON_TCP_IP port!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }

                    // The third token picks how the fourth is read; any word other than HOST_NAME
                    // or ADDRESS throws.
                    switch (values[2])
                    {
                        case "HOST_NAME":
                            if (string.IsNullOrWhiteSpace(values[3]) || !values[3].StartsWith("\"") || !values[3].EndsWith("\""))
                            {
                                throw new XCPException("Invalid XCP_ON_TCP_IP HOST_NAME!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                            }
                            // A host name must be quoted at both ends; the quotes are removed and
                            // the name is kept as text.
                            hostname = values[3].Trim('\"');

                            break;

                        case "ADDRESS":
                            // An ADDRESS that is unquoted or not a valid IP throws, except when
                            // nothing is left after trimming quotes: ADDRESS "" is accepted and
                            // leaves ipaddress null.
                            if (string.IsNullOrWhiteSpace(values[3]) || !values[3].StartsWith("\"") || !values[3].EndsWith("\"") || !System.Net.IPAddress.TryParse(values[3].Trim('\"'), out ipaddress))
                            {
                                if (!string.IsNullOrEmpty(values[3].Trim('\"')))
                                {
                                    throw new XCPException("Invalid XCP_ON_TCP_IP IP_ADDRESS!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                                }
                            }

                            break;

                        default:
                            throw new XCPException("Invalid XCP_ON_TCP_IP HOST_NAME or IP_ADDRESS!", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXCPOnTcpIp");
                    }
                    // The header object is created before the body is read, so the nested results
                    // below are set on it.
                    xcpontcpip = new XCPOnTcpIp(version, port, ipaddress, hostname);
                    break;
                }

                sb.Append(" " + value);
            } while (!reader.EndOfStream);

            // Running out of lines before any nested keyword or the end keyword makes the block
            // invalid.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCP_ON_TCP_IP", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXcpOnTcpIp");
            }

            // Starts with the line that ended the header loop, so the first nested keyword there
            // is handled.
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
                        case A2ML_KEYWORDS.DAQ:
                            DAQ daq;
                            // ParseDAQ reads the DAQ block from the same reader and leaves it
                            // after that block.
                            ParseDAQ(value, ref reader, out daq, cancellationToken);
                            xcpontcpip.Daq = daq;
                            break;

                        case A2ML_KEYWORDS.PROTOCOL_LAYER:
                            ProtocolLayer protocollayer;
                            ParseProtocolLayer(value, ref reader, out protocollayer, cancellationToken);
                            xcpontcpip.ProtocolLayer = protocollayer;
                            break;

                        case A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE:
                            RemoveKeyword(A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE, ref value);
                            // The rest of the line after the keyword, with surrounding quotes
                            // trimmed, becomes the instance name.
                            xcpontcpip.TransportLayerInstance = value.Trim().Trim(new char[] { '\"' });
                            break;
                    }
                }

                value = reader.ReadLine();
                ClearComments(ref value);
            } while (!reader.EndOfStream);

            // The body must end before the reader runs out.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCPOnTcpIp", A2ML_KEYWORDS.XCP_ON_TCP_IP, "ParseXcpOnTcpIp");
            }
        }

        /// <summary>
        /// Reads lines until the XCP_ON_UDP_IP end keyword and keeps none of their content; nothing
        /// is returned to the caller.
        /// </summary>
        private static void ParseXcpOnUdpIp(string value, ref A2LStreamReader reader, CancellationToken cancellationToken)
        {
            // Remove comments
            ClearComments(ref value);

            // Stream ends but there is no XCP_ON_UDP_IP-keyword?
            if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
            {
                throw new XCPException("Invalid XCP_ON_UDP_IP", A2ML_KEYWORDS.XCP_ON_UDP_IP, "ParseXcpOnUdpIp");
            }

            StringBuilder sb = new StringBuilder(value);
            do
            {
                // Seek next keyword
                value = reader.ReadLine();
                ClearComments(ref value);

                // Cancel?
                CheckCancellation(cancellationToken);

                // Is XCP_ON_UDP_IP keyword or an end tag? The end tag is optional!
                if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_UDP_IP))
                {
                    // The end keyword line is consumed here, so the caller continues after the
                    // block.
                    break;
                }
            } while (!reader.EndOfStream);

            // The reader ran out before the XCP_ON_UDP_IP end keyword.
            if (reader.EndOfStream)
            {
                throw new XCPException("Invalid XCP_ON_UDP_IP", A2ML_KEYWORDS.XCP_ON_UDP_IP, "ParseXcpOnUdpIp");
            }
        }
        #endregion
    }
}
