/*
 * Parses an A2L LOC_MEASUREMENT or SUB_FUNCTION block into a model object built from its
 * whitespace-separated tokens. Each parser starts from the block's first line and reads further
 * lines from the caller's reader, stripping comments, until IsEndASAP2Keyword matches. It then
 * strips the begin and end tags and the block keyword, splits what is left, and hands the tokens
 * to the constructor. Both parsers advance the shared reader past the block and throw XCPException
 * on a blank first line, on reaching end of stream, or when no tokens remain.
 */
using System.Linq;
using System;
using System.Text;
using System.Threading;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    internal abstract partial class ASAPDatabaseHelper
    {
            private static void ParseLocMeasurement(string value, ref A2LStreamReader reader, out LocMeasurement meas, CancellationToken cancellationToken)
            {
                ClearComments(ref value);

                // A blank first line, or one that is already an end tag, cannot open a block.
                if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                {
                    throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");
                }

                StringBuilder sb = new StringBuilder(value);

                // The current line is tested before any read, so a block that closes on its first
                // line reads nothing more from the stream.
                do
                {
                    CheckCancellation(cancellationToken);

                    if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.LOC_MEASUREMENT))
                    {
                        break;
                    }

                    value = reader.ReadLine();
                    ClearComments(ref value);
                    // The separating space keeps the last token of one line from fusing with the
                    // first token of the next, as with "a" then "b" giving "a b".
                    sb.Append(" " + value);
                } while (!reader.EndOfStream);

                // This also throws when the end keyword sits on the stream's final line, because
                // EndOfStream is true by then.
                if (reader.EndOfStream)
                {
                    throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");
                }

                // Replace drops every tag in the joined text, not only the first.
                value = sb.ToString()
                    .Replace(A2L_BEGIN_TAG, string.Empty)
                    .Replace(A2L_END_TAG, string.Empty)
                    .Trim();

                RemoveKeyword(ASAP2_KEYWORDS.LOC_MEASUREMENT, ref value);

                string[] strs = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                if (strs == null || strs.Length == 0)
                {
                    throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");
                }

                meas = new LocMeasurement(strs.ToList());
            }

            private static void ParseSubFunction(string value, ref A2LStreamReader reader, out SubFunction sfun, CancellationToken cancellationToken)
            {
                ClearComments(ref value);

                if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                {
                    throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");
                }

                StringBuilder sb = new StringBuilder(value);

                do
                {
                    CheckCancellation(cancellationToken);

                    // The loop, the joining and the end-of-stream check match ParseLocMeasurement,
                    // keyed on SUB_FUNCTION.
                    if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.SUB_FUNCTION))
                    {
                        break;
                    }

                    value = reader.ReadLine();
                    ClearComments(ref value);
                    sb.Append(" " + value);
                } while (!reader.EndOfStream);

                if (reader.EndOfStream)
                {
                    throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");
                }

                value = sb.ToString()
                    .Replace(A2L_BEGIN_TAG, string.Empty)
                    .Replace(A2L_END_TAG, string.Empty)
                    .Trim();

                RemoveKeyword(ASAP2_KEYWORDS.SUB_FUNCTION, ref value);

                string[] strs = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

                if (strs == null || strs.Length == 0)
                {
                    throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");
                }

                sfun = new SubFunction(strs.ToList());
            }
    }
}
