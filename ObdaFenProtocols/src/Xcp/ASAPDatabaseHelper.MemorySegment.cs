// The part of ASAPDatabaseHelper that sets up its splitters and reads MEMORY_SEGMENT blocks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        private static readonly string[] NEWLINE_AND_TAB_DELIMITERS = new string[] { "\r\n", "\n", "\r", "\t", Environment.NewLine };
        private static readonly string[] WHITESPACE_AND_NEWLINE_DELIMITERS;

        static ASAPDatabaseHelper()
        {
            mStringSplitterHelper = new StringBuilder();
            mStringSplitterHelperList = new List<string>();
            WHITESPACE_DELIMITERS = new string[] { " ", "\t", "\r\n" };
            WHITESPACE_AND_NEWLINE_DELIMITERS = WHITESPACE_DELIMITERS.Concat(NEWLINE_AND_TAB_DELIMITERS).ToArray();
            NEWLINE_DELIMITERS = new string[] { "\r\n", "\n", "\r", Environment.NewLine };
        }

        internal static void ParseMemorySegment(string value, ref A2LStreamReader reader, out MemorySegment memSegment, CancellationToken cancellationToken)
        {
            memSegment = null;
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid MEMORY_SEGMENT!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");

            ClearComments(ref value);
            var sb = new StringBuilder(value);
            ASAP2_KEYWORDS keyword;
            do
            {
                CheckCancellation(cancellationToken);
                value = reader.ReadLine();
                ClearComments(ref value);
                bool ended = IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_SEGMENT);
                if (ended || (GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MEMORY_SEGMENT))
                {
                    string[] token = SplitDelimitersIgnoreBetweenQuotes(RemoveBeginTagAndKeywordFromBeginning(ASAP2_KEYWORDS.MEMORY_SEGMENT, sb.ToString()), WHITESPACE_DELIMITERS);
                    if (token == null || token.Length != 12 || string.IsNullOrWhiteSpace(token[0]) ||
                        !Enum.TryParse(token[2].Trim(), out PROGRAM_TYPE programType) ||
                        !Enum.TryParse(token[3].Trim(), out MEMORY_TYPE memoryType) ||
                        !Enum.TryParse(token[4].Trim(), out ATTRIBUTE attribute) ||
                        !TryParseLongHexDec(token[5].Trim(), out long address) ||
                        !TryParseLongHexDec(token[6].Trim(), out long size))
                        throw new XCPException("Invalid MEMORY_SEGMENT!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");
                    var offsets = new int[5];
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        if (!TryParseIntHexDec(token[7 + i].Trim(), out offsets[i]))
                            throw new XCPException("Invalid MEMORY_SEGMENT offset!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");
                    }
                    memSegment = new MemorySegment(token[0].Trim(), token[1].Replace("\"", string.Empty).Trim(), programType, memoryType, attribute, address, size, offsets);
                    if (ended)
                        return;
                    break;
                }
                sb.AppendLine(value);
            } while (!reader.EndOfStream);

            while (!reader.EndOfStream && !IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_SEGMENT))
            {
                CheckCancellation(cancellationToken);
                if (MatchesIfDataTag(value, "XCP"))
                    memSegment.Segment = ParseIfDataXCPSegment(ref reader, cancellationToken);
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            if (memSegment == null || !IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_SEGMENT))
                throw new XCPException("Invalid MEMORY_SEGMENT!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");
        }

        /// <summary>
        /// Reads the IF_DATA XCP of a MEMORY_SEGMENT up to its end tag: SEGMENT (number, page count,
        /// address extension, compression, encryption) with its CHECKSUM, PAGE and ADDRESS_MAPPING
        /// blocks. Other blocks are skipped; null when no SEGMENT is given.
        /// </summary>
        private static Segment ParseIfDataXCPSegment(ref A2LStreamReader reader, CancellationToken cancellationToken)
        {
            var sb = new StringBuilder();
            string value;
            do
            {
                CheckCancellation(cancellationToken);
                value = reader.ReadLine();
                ClearComments(ref value);
                sb.Append(' ').Append(value);
            } while (!reader.EndOfStream && !IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.IF_DATA));
            if (!IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.IF_DATA))
                throw new XCPException("Invalid IF_DATA XCP in MEMORY_SEGMENT!", ASAP2_KEYWORDS.IF_DATA, "ParseIfDataXCPSegment");

            string[] tokens = SplitDelimitersIgnoreBetweenQuotes(sb.ToString(), WHITESPACE_DELIMITERS);
            Segment segment = null;
            int i = 0;
            XCPException Invalid(ASAP2_KEYWORDS block) => new XCPException("Invalid " + block + "!", block, "ParseIfDataXCPSegment");
            string Take(ASAP2_KEYWORDS block) => ++i < tokens.Length ? tokens[i] : throw Invalid(block);
            for (; i + 1 < tokens.Length; i++)
            {
                if (tokens[i] != A2L_BEGIN_TAG || !Enum.TryParse(tokens[++i], out ASAP2_KEYWORDS block))
                    continue;
                switch (block)
                {
                    case ASAP2_KEYWORDS.SEGMENT:
                        if (!TryParseIntHexDec(Take(block), out int number) || !TryParseIntHexDec(Take(block), out int pages) ||
                            !TryParseIntHexDec(Take(block), out int addressExtension) || !TryParseByteHexDec(Take(block), out byte compression) ||
                            !TryParseByteHexDec(Take(block), out byte encryption))
                            throw Invalid(block);
                        segment = new Segment(number, pages, addressExtension, compression, encryption);
                        break;
                    case ASAP2_KEYWORDS.CHECKSUM:
                        if (segment == null || !Enum.TryParse(Take(block), out CHECKSUM type))
                            throw Invalid(block);
                        var checkSum = new CheckSum(type);
                        while (i + 2 < tokens.Length && tokens[i + 1] != A2L_END_TAG)
                        {
                            string key = Take(block), arg = Take(block);
                            if (key == ASAP2_KEYWORDS.MAX_BLOCK_SIZE.ToString())
                                checkSum.MaxBlockSize = TryParseIntHexDec(arg, out int maxBlockSize) ? maxBlockSize : throw Invalid(block);
                            else if (key == ASAP2_KEYWORDS.EXTERNAL_FUNCTION.ToString())
                                checkSum.ExternalFunction = arg.Trim('"');
                        }
                        segment.CheckSum = checkSum;
                        break;
                    case ASAP2_KEYWORDS.PAGE:
                        if (segment == null || !TryParseIntHexDec(Take(block), out int page) || !Enum.TryParse(Take(block), out ECU_ACCESS_TYPE ecuAccess) ||
                            !Enum.TryParse(Take(block), out XCP_READ_ACCESS_TYPE readAccess) || !Enum.TryParse(Take(block), out XCP_WRITE_ACCESS_TYPE writeAccess))
                            throw Invalid(block);
                        segment.Pages.Add(new Page(page, ecuAccess, readAccess, writeAccess));
                        break;
                    case ASAP2_KEYWORDS.ADDRESS_MAPPING:
                        if (segment == null || !TryParseIntHexDec(Take(block), out int source) || !TryParseIntHexDec(Take(block), out int destination) ||
                            !TryParseIntHexDec(Take(block), out int length))
                            throw Invalid(block);
                        segment.AddressMappings.Add(new AddressMapping(source, destination, length));
                        break;
                }
            }
            return segment;
        }
    }
}
