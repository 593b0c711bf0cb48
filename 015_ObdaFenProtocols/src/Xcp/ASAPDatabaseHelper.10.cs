// The part of ASAPDatabaseHelper that sets up its splitters and reads MEMORY_SEGMENT blocks.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
        private static readonly string[] NEWLINE_AND_TAB_DELIMITERS = new string[] { "\r\n", "\n", "\r", "\t", Environment.NewLine };

        static ASAPDatabaseHelper()
        {
            mStringSplitterHelper = new StringBuilder();
            mStringSplitterHelperList = new List<string>();
            WHITESPACE_DELIMITERS = new string[] { " ", "\t", "\r\n" };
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
                value = reader.ReadLine();
                ClearComments(ref value);
            }
            if (memSegment == null || !IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_SEGMENT))
                throw new XCPException("Invalid MEMORY_SEGMENT!", ASAP2_KEYWORDS.MEMORY_SEGMENT, "ParseMemorySegment");
        }
    }
}
