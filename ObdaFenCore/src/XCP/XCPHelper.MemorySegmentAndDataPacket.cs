/*
 * Parses the memory segment part of an ASAP2 description that is read line by line from a
 * StreamReader, and defines two value types for XCP measurement data. Each Parse method gets the
 * opening line of its block and gathers the lines that follow until the block ends or another
 * keyword appears. It then turns the gathered text into tokens and builds its object. Some parsers
 * keep reading and hand the same reader to a nested parser, so all of them advance one shared
 * reader position, and a MemorySegment ends up holding a Segment with pages, a checksum and
 * address mappings. Every parser checks the BackgroundWorker for cancellation on each line and
 * throws XCPException on malformed input.
 */
using ObdaFen.Core.XCP.CAN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using ObdaFen.Common.B2V;
using System.ComponentModel;

namespace ObdaFen.Core.XCP {
    public abstract partial class XCPHelper {
        public static StringBuilder mStringSplitterHelper = new StringBuilder();
        public static List<string> mStringSplitterHelperList = new List<string>();
        /// <summary>
        /// Splits MEMORY_SEGMENT fields, which may share a line; "\r\n" also splits the breaks that
        /// StringBuilder.AppendLine inserts when Environment.NewLine is "\r\n".
        /// </summary>
        private static string[] WHITESPACE_DELIMITERS = new string[] { " ", "\t", "\r\n" };
        /// <summary>
        /// Used where each field stands on its own line; "\r\n" comes before "\n" and "\r", and
        /// String.Split takes the first separator in array order that matches at a position, so a
        /// CRLF pair counts as one break.
        /// </summary>
        private static string[] NEWLINE_DELIMITERS = new string[] { "\r\n", "\n", "\r", Environment.NewLine };
        private static string[] NEWLINE_AND_TAB_DELIMITERS = new string[] { "\r\n", "\n", "\r", "\t", Environment.NewLine };
        /// <summary>
        /// Static initializers run in textual order, so both arrays joined here are already
        /// assigned when this runs.
        /// </summary>
        private static readonly string[] WHITESPACE_AND_NEWLINE_DELIMITERS = WHITESPACE_DELIMITERS.Concat(NEWLINE_AND_TAB_DELIMITERS).ToArray();

        #region ParseMemorySegment

        /// <summary>
        /// Parses one MEMORY_SEGMENT block whose opening line is value, and leaves memSegment null
        /// when value is blank or an end tag. Lines are gathered until the block's end or a keyword
        /// other than MEMORY_SEGMENT or RESERVED, and the gathered text yields the segment. After
        /// that, later lines are scanned for an IF_DATA XCP block until a line carries the
        /// MEMORY_SEGMENT keyword.
        /// </summary>
        public static void ParseMemorySegment(string value, ref StreamReader reader, out MemorySegment memSegment, ref BackgroundWorker worker) {
            memSegment = null;
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            // Comments are removed before value seeds the text, so they never become tokens.
            XCPHelper.ClearComments(ref value);
            string[] token;
            string name;
            string description;
            PROGRAM_TYPE pgType;
            MEMORY_TYPE memType;
            int address, size, offset1, offset2, offset3, offset4, offset5;
            ASAP2_KEYWORDS a2lKeyword;
            ATTRIBUTE attributeType;
            var sb = new StringBuilder(value);

            do {
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                // Runs once per line read, so cancellation can stop a long block partway through.
                XCPHelper.CheckCancellation(ref worker);

                //break at another asap2 keyword
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_SEGMENT) || XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword != ASAP2_KEYWORDS.MEMORY_SEGMENT && a2lKeyword != ASAP2_KEYWORDS.RESERVED) {
                    // The header ends here, and RESERVED lines stay part of it. The begin tag and
                    // keyword are removed, and quoted text is kept as one token. The line that
                    // ended the header stays in value for the second loop.
                    token = XCPHelper.SplitDelimitersIgnoreBetweenQuotes(sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace("MEMORY_SEGMENT", string.Empty).Trim(), WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly 12 tokens are needed: name, description, program type, memory type,
                    // attribute, address, size and five offsets. A header that leaves out one
                    // offset has 11 tokens and throws.
                    if (token == null || token.Length != 12)
                        throw new XCPException("Invalid memory segment!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    name = token[0].Trim();
                    if (string.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid memory layout name!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    // Any quote characters left in the description token are removed.
                    description = token[1].Replace("\"",string.Empty).Trim();
                    // Enum.TryParse also accepts a numeric string, including one that matches no
                    // named member.
                    if (!Enum.TryParse(token[2].Trim(), out pgType))
                        throw new XCPException("Invalid memory segment program type!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!Enum.TryParse(token[3].Trim(), out memType))
                        throw new XCPException("Invalid memory segment memory type!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!Enum.TryParse(token[4].Trim(), out attributeType))
                        throw new XCPException("Invalid memory segment attribute (INTERN/EXTERN)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    // Address, size and offsets must each parse through TryParseIntHexDec into an
                    // int.
                    if (!XCPHelper.TryParseIntHexDec(token[5].Trim(), out address))
                        throw new XCPException("Invalid memory segment address!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[6].Trim(), out size))
                        throw new XCPException("Invalid memory segment size!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[7].Trim(), out offset1))
                        throw new XCPException("Invalid memory segment offset (1)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[8].Trim(), out offset2))
                        throw new XCPException("Invalid memory segment offset (2)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[9].Trim(), out offset3))
                        throw new XCPException("Invalid memory segment offset (3)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[10].Trim(), out offset4))
                        throw new XCPException("Invalid memory segment offset (4)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

                    if (!XCPHelper.TryParseIntHexDec(token[11].Trim(), out offset5))
                        throw new XCPException("Invalid memory segment offset (5)!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemoryLayout");

                    // The five offsets are stored in file order, and the last argument is null.
                    memSegment = new MemorySegment(name, description, pgType, memType, attributeType, address, size, new int[] { offset1, offset2, offset3, offset4, offset5 }, null);
                    break;
                } //END IF
                else
                    sb.AppendLine(value);
            } while (!reader.EndOfStream);

            // This also throws when the header was complete but the line that ended it was the
            // last one in the stream, because EndOfStream is already true after the break.
            if (reader.EndOfStream)
                throw new XCPException("Invalid Memory Segment!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

            if (memSegment == null)
                throw new XCPException("Invalid Memory Segment!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

            // The first pass looks at the line that ended the header, so an IF_DATA line found
            // there is handled without another read.
            do {
                XCPHelper.CheckCancellation(ref worker);
                // Only a line that carries the MEMORY_SEGMENT keyword ends this scan; other lines
                // fall through to the switch.
                if (XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword == ASAP2_KEYWORDS.MEMORY_SEGMENT)
                    break;

                switch (a2lKeyword) {
                    case ASAP2_KEYWORDS.IF_DATA: {
                            // Only IF_DATA lines that end in XCP are parsed. The lines of any
                            // other IF_DATA block are read and ignored one at a time.
                            if (value.TrimEnd().EndsWith("XCP")) {
                                Segment segment;
                                // The nested parser reads from the same reader, so scanning here
                                // resumes after the last line it consumed.
                                ParseIfDataXCPSegment(value, ref reader, out segment, ref worker);
                                // A later IF_DATA XCP block replaces an earlier Segment.
                                memSegment.Segment = segment;
                            }

                            break;
                        }
                }

                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            } while (!reader.EndOfStream);
        }

        #endregion
        #region ParseIfDataXCPSegment

        /// <summary>
        /// Parses the SEGMENT block that follows an IF_DATA XCP line, then attaches its PAGE,
        /// CHECKSUM and ADDRESS_MAPPING blocks until a line with a SEGMENT or IF_DATA keyword
        /// appears.
        /// </summary>
        public static void ParseIfDataXCPSegment(string value, ref StreamReader reader, out Segment segment, ref BackgroundWorker worker) {
            segment = null;
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            // The IF_DATA line supplies no values, so its begin tag and keywords are removed
            // before it seeds the gathered text.
            value = value.Replace(A2L_BEGIN_TAG, string.Empty).Replace("IF_DATA", string.Empty).Replace("XCP", string.Empty);
            XCPHelper.ClearComments(ref value);
            string[] token;
            int number, nmrOfPages, addrExt;
            byte compressMethod, encryptMethod;
            ASAP2_KEYWORDS a2lKeyword;
            var sb = new StringBuilder(value);

            do {
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                XCPHelper.CheckCancellation(ref worker);

                //break at another asap2 keyword
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.SEGMENT) || XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword != ASAP2_KEYWORDS.SEGMENT) {
                    // Unlike the memory segment header, these fields are split only at line
                    // breaks, so each value must stand on its own line. Trim drops blank lines at
                    // either end.
                    token = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace("SEGMENT", string.Empty).Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (token == null || token.Length != 5)
                        throw new XCPException("Invalid segment!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    if (!XCPHelper.TryParseIntHexDec(token[0].Trim(), out number))
                        throw new XCPException("Invalid segment number!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    if (!XCPHelper.TryParseIntHexDec(token[1].Trim(), out nmrOfPages))
                        throw new XCPException("Invalid segment number of pages!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    if (!XCPHelper.TryParseIntHexDec(token[2].Trim(), out addrExt))
                        throw new XCPException("Invalid segment address extension!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    // The compression and encryption methods must fit in a byte.
                    if (!XCPHelper.TryParseByteHexDec(token[3].Trim(), out compressMethod))
                        throw new XCPException("Invalid segment compression method!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    if (!XCPHelper.TryParseByteHexDec(token[4].Trim(), out encryptMethod))
                        throw new XCPException("Invalid segment encryption method!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

                    // The last three arguments are null, and the loop below fills in pages,
                    // checksum and mappings.
                    segment = new Segment(number, nmrOfPages, addrExt, compressMethod, encryptMethod, null, null, null);
                    break;
                } //END IF
                else
                    sb.AppendLine(value);
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid Segment!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

            if (segment == null)
                throw new XCPException("Invalid Segment!", ASAP2_KEYWORDS.SEGMENT, "ParseSegment");

            // The first pass looks at the line that ended the header, so a sub-block keyword found
            // there is handled without another read.
            do {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && (a2lKeyword == ASAP2_KEYWORDS.SEGMENT || a2lKeyword == ASAP2_KEYWORDS.IF_DATA))
                    break;

                switch (a2lKeyword) {
                    case ASAP2_KEYWORDS.PAGE: {
                            Page? page;
                            // ParsePage and ParseAddressMapping return right after the line that
                            // ended their block, and the ReadLine below moves past that line
                            // without looking at it here.
                            ParsePage(value, ref reader, out page, ref worker);
                            // Pages are added in file order.
                            segment.Pages.Add(page.Value);
                            break;
                        }
                    case ASAP2_KEYWORDS.CHECKSUM: {
                            CheckSum? checkSum;
                            ParseCheckSum(value, ref reader, out checkSum, ref worker);
                            // A second CHECKSUM block replaces the first.
                            segment.CheckSum = checkSum;
                            break;
                        }
                    case ASAP2_KEYWORDS.ADDRESS_MAPPING: {
                            AddressMapping addrMapping;
                            ParseAddressMapping(value, ref reader, out addrMapping, ref worker);                           
                            segment.AddressMappings.Add(addrMapping);
                            break;
                        }
                }

                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            } while (!reader.EndOfStream);
        }

        #endregion

        #region ParseAddressMapping

        /// <summary>
        /// Parses one ADDRESS_MAPPING block from three line-separated values: source, destination
        /// and length. It has no trailing scan and returns right after the line that ends the
        /// block.
        /// </summary>
        public static void ParseAddressMapping(string value, ref StreamReader reader, out AddressMapping addrMapping, ref BackgroundWorker worker) {
            addrMapping = null;
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            XCPHelper.ClearComments(ref value);
            string[] token;
            int source, destination, length;
            ASAP2_KEYWORDS a2lKeyword;
            var sb = new StringBuilder(value);

            do {
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                XCPHelper.CheckCancellation(ref worker);

                //break at another asap2 keyword
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.ADDRESS_MAPPING) || XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword != ASAP2_KEYWORDS.ADDRESS_MAPPING) {
                    token = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace("ADDRESS_MAPPING", string.Empty).Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    if (token == null || token.Length != 3)
                        throw new XCPException("Invalid address mapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");

                    if (!XCPHelper.TryParseIntHexDec(token[0].Trim(), out source))
                        throw new XCPException("Invalid source in address mapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");

                    if (!XCPHelper.TryParseIntHexDec(token[1].Trim(), out destination))
                        throw new XCPException("Invalid destination in address mapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");

                    if (!XCPHelper.TryParseIntHexDec(token[2].Trim(), out length))
                        throw new XCPException("Invalid length in address mapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");

                    addrMapping = new AddressMapping(source, destination, length);
                    break;
                } //END IF
                else
                    sb.AppendLine(value);
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid AddressMapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");

            if (addrMapping == null)
                throw new XCPException("Invalid AddressMapping!", ASAP2_KEYWORDS.ADDRESS_MAPPING, "ParseAddressMapping");
        }

        #endregion

        #region ParseCheckSum

        /// <summary>
        /// Parses a CHECKSUM block whose first value names the checksum type. Optional
        /// MAX_BLOCK_SIZE and EXTERNAL_FUNCTION lines that follow refine it until a line carries
        /// the CHECKSUM keyword.
        /// </summary>
        public static void ParseCheckSum(string value, ref StreamReader reader, out CheckSum? checkSum, ref BackgroundWorker worker) {
            checkSum = null;
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            XCPHelper.ClearComments(ref value);
            string[] token;
            CHECKSUM checkSumType;
            int maxBlockSize;
            string externalFunction;
            ASAP2_KEYWORDS a2lKeyword;
            var sb = new StringBuilder(value);

            do {
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                XCPHelper.CheckCancellation(ref worker);

                //break at another asap2 keyword
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.CHECKSUM) || XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword != ASAP2_KEYWORDS.CHECKSUM) {
                    token = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace("CHECKSUM", string.Empty).Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Only the type may come before the first other keyword; it is one token and
                    // must parse as a CHECKSUM value.
                    if (token == null || token.Length != 1)
                        throw new XCPException("Invalid checksum!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");

                    if (!Enum.TryParse(token[0].Trim(), out checkSumType))
                        throw new XCPException("Invalid checksum!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");

                    // Max block size and external function start as null and are set by the loop
                    // below.
                    checkSum = new CheckSum(checkSumType, null, null);
                    break;
                } //END IF
                else
                    sb.AppendLine(value);
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid CheckSum!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");

            if (checkSum == null)
                throw new XCPException("Invalid CheckSum!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");


            // The first pass looks at the line that ended the type section, so a MAX_BLOCK_SIZE or
            // EXTERNAL_FUNCTION line there is handled without another read.
            do {
                XCPHelper.CheckCancellation(ref worker);
                if (XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword == ASAP2_KEYWORDS.CHECKSUM)
                    break;

                switch (a2lKeyword) {
                    case ASAP2_KEYWORDS.MAX_BLOCK_SIZE: {
                            // The keyword is removed from the line, and the trimmed rest must
                            // parse as an int.
                            if (!XCPHelper.TryParseIntHexDec(value.Replace("MAX_BLOCK_SIZE", string.Empty).Trim(), out maxBlockSize))
                                throw new XCPException("Invalid Max Block Size!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");
                            // CheckSum is a value type, so it is rebuilt whole with the other
                            // fields carried over. A repeated MAX_BLOCK_SIZE overwrites the
                            // earlier value.
                            checkSum = new CheckSum(checkSum.Value.CheckSumType, maxBlockSize, checkSum.Value.ExternalFunction);
                            break;
                        }
                    case ASAP2_KEYWORDS.EXTERNAL_FUNCTION: {
                            // Quotes are removed, so a quoted name keeps only its inner text, and
                            // an empty name throws.
                            externalFunction = value.Replace("EXTERNAL_FUNCTION", string.Empty).Replace("\"", string.Empty).Trim();

                            if (string.IsNullOrWhiteSpace(externalFunction))
                                throw new XCPException("Invalid External Function!", ASAP2_KEYWORDS.CHECKSUM, "ParseCheckSum");

                            checkSum = new CheckSum(checkSum.Value.CheckSumType, checkSum.Value.MaxBlockSize, externalFunction);
                            break;
                        }
                }

                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
            } while (!reader.EndOfStream);
        }

        #endregion

        #region ParsePage

        /// <summary>
        /// Parses one PAGE block from four line-separated values: page number, ECU access, XCP read
        /// access and XCP write access. It has no trailing scan and returns right after the line
        /// that ends the block.
        /// </summary>
        public static void ParsePage(string value, ref StreamReader reader, out Page? page, ref BackgroundWorker worker) {
            page = null;
            if (string.IsNullOrWhiteSpace(value) || XCPHelper.IsEndTag(ref value))
                return;

            XCPHelper.ClearComments(ref value);
            string[] token;
            int number;
            ECU_ACCESS_TYPE ecuAccess;
            XCP_READ_ACCESS_TYPE readAccess;
            XCP_WRITE_ACCESS_TYPE writeAccess;
            ASAP2_KEYWORDS a2lKeyword;
            var sb = new StringBuilder(value);

            do {
                value = reader.ReadLine();
                XCPHelper.ClearComments(ref value);
                XCPHelper.CheckCancellation(ref worker);

                //break at another asap2 keyword
                if (XCPHelper.IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.PAGE) || XCPHelper.GetASAP2Keyword(ref value, out a2lKeyword) && a2lKeyword != ASAP2_KEYWORDS.PAGE) {
                    token = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace("PAGE", string.Empty).Trim().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly four lines are needed, so three or five throw.
                    if (token == null || token.Length != 4)
                        throw new XCPException("Invalid page!", ASAP2_KEYWORDS.PAGE, "ParsePage");

                    if (!XCPHelper.TryParseIntHexDec(token[0].Trim(), out number))
                        throw new XCPException("Invalid page number!", ASAP2_KEYWORDS.PAGE, "ParsePage");

                    if (!Enum.TryParse(token[1].Trim(), out ecuAccess))
                        throw new XCPException("Invalid ECU access!", ASAP2_KEYWORDS.PAGE, "ParsePage");

                    if (!Enum.TryParse(token[2].Trim(), out readAccess))
                        throw new XCPException("Invalid read access!", ASAP2_KEYWORDS.PAGE, "ParsePage");

                    if (!Enum.TryParse(token[3].Trim(), out writeAccess))
                        throw new XCPException("Invalid write access!", ASAP2_KEYWORDS.PAGE, "ParsePage");

                  
                    page = new Page(number, ecuAccess, readAccess, writeAccess);
                    break;
                } //END IF
                else
                    sb.AppendLine(value);
            } while (!reader.EndOfStream);

            if (reader.EndOfStream)
                throw new XCPException("Invalid Page!", ASAP2_KEYWORDS.PAGE, "ParsePage");

            if (page == null)
                throw new XCPException("Invalid Page!", ASAP2_KEYWORDS.PAGE, "ParsePage");
        }

        #endregion
    }

    /// <summary>
    /// XCP data contains several bytes which represents a measurement signal
    /// </summary>
    public struct XCPDataPacket {

        #region Variables

        /// <summary>
        /// Holds this packet's own copy of the caller's bytes, and is null when the packet was
        /// built from null data.
        /// </summary>
        private byte[] mData;
        private long mTimestamp;
        /// <summary>
        /// Set from an upload response; the other constructors leave it at 0.
        /// </summary>
        private int mAlignment;

        #endregion
        #region Properties

        /// <summary>
        /// Returns the stored array itself, so changes made through it change this packet.
        /// </summary>
        public byte[] Data {
            get { return this.mData; }
        }

        public long Timestamp {
            get { return this.mTimestamp; }
        }

        /// <summary>
        /// Null data and zero-length data both count as no data, and so does
        /// default(XCPDataPacket).
        /// </summary>
        public bool HasData {
            get { return this.ByteCount > 0; }
        }

        public int ByteCount {
            get {
                return this.mData != null ? this.mData.Length : 0;
            }
        }

        public bool IsEmpty {
            get { return !this.HasData; }
        }

        #endregion
        #region cTors
        /// <summary>
        /// XCP data represents a packet containing data from previous messages. Several packets are processed to extract data and calculate their measurement signals.
        /// </summary>
        /// <param name="data">Byte data</param>
        public XCPDataPacket(byte[] data) {
            // The bytes are copied, so later changes to the caller's array do not reach this
            // packet.
            if (data != null) {
                this.mData = new byte[data.Length];
                data.CopyTo(this.mData, 0);
            }
            else
                this.mData = null;

            this.mTimestamp = 0L;
            this.mAlignment = 0;
        }

        public XCPDataPacket(long timestamp, byte[] data) : this(data) {
            this.mTimestamp = timestamp;
        }

        /// <summary>
        /// Appends data to packet's bytes and keeps packet's timestamp. this(data) first stores a
        /// copy of data alone, which is replaced by the joined bytes only when both sides have
        /// data. For example, [1,2] plus [3] gives [1,2,3]. An empty packet gives data alone, null
        /// data gives no bytes, and alignment is 0.
        /// </summary>
        public XCPDataPacket(XCPDataPacket packet, byte[] data) : this(data) {
            if (packet.HasData && data != null) {
                //copy the data from src to dst at the end of this instance
                this.mData = new byte[packet.ByteCount + data.Length];
                //copy the data
                packet.Data.Concat(data).ToArray().CopyTo(this.mData, 0);
            }
            this.mTimestamp = packet.Timestamp;
        }

        /// <summary>
        /// Takes the CAN message's timestamp and a copy of its payload.
        /// </summary>
        public XCPDataPacket(CANMessageData canMsg) : this(canMsg.Timestamp, canMsg.Payload) { }

        /// <summary>
        /// Appends the CAN payload to packet. The result keeps packet's timestamp, and the
        /// message's own timestamp is not used.
        /// </summary>
        public XCPDataPacket(XCPDataPacket packet, CANMessageData canMsg) : this(packet, canMsg.Payload) { }

        /// <summary>
        /// Copies the response's data elements and keeps its alignment; the timestamp is 0.
        /// </summary>
        public XCPDataPacket(XCPUploadResponseData data) : this(data.DataElements) {
            mAlignment = data.Alignment;
        }

        /// <summary>
        /// Chains to the response constructor so the alignment is kept, then sets the timestamp.
        /// </summary>
        public XCPDataPacket(long timestamp, XCPUploadResponseData data) : this(data) {
            this.mTimestamp = timestamp;
        }
        #endregion
    }

    /// <summary>
    /// Immutable value type with a PID, an ODT and an ODT entry, plus two positions that the
    /// constructor computes once.
    /// </summary>
    public struct DAQPayloadData {

        #region variables

        private int mODT;
        private int mODTEntry;
        private int mNumberOfDataElements;
        /// <summary>
        /// Sum of ODT entry and element count; the ID field size is not part of it.
        /// </summary>
        private int mMinPayloadLength;
        private int mIDFieldSize;
        /// <summary>
        /// ID field size plus ODT entry.
        /// </summary>
        private int mStartByte;
        private int mPID;

        #endregion
        #region Properties

        public int ODT {
            get { return this.mODT; }
        }

        public int ODTEntry {
            get { return this.mODTEntry; }
        }

        public int NumberOfDataElements {
            get { return this.mNumberOfDataElements; }
        }

        public int MinPayloadLength {
            get { return this.mMinPayloadLength; }
        }

        public int StartByte {
            get { return this.mStartByte; }
        }

        public int PID {
            get { return this.mPID; }
        }
        #endregion
        #region cTors

        /// <summary>
        /// Both derived values are fixed here. For example, odtEntry 2, numberOfDataElements 4 and
        /// idFieldSize 1 give MinPayloadLength 6 and StartByte 3. When only pid is given, every
        /// other field is 0.
        /// </summary>
        public DAQPayloadData(int pid, int odt = 0, int odtEntry = 0, int numberOfDataElements = 0, int idFieldSize = 0) {
            this.mPID = pid;
            this.mODT = odt;
            this.mODTEntry = odtEntry;
            this.mNumberOfDataElements = numberOfDataElements;
            this.mMinPayloadLength = this.mODTEntry + this.mNumberOfDataElements;
            this.mIDFieldSize = idFieldSize;
            this.mStartByte = this.mIDFieldSize + odtEntry;
        }

        #endregion
    }
}
