/*
 * Reads one ASAP2 block (an OUT_MEASUREMENT, LOC_MEASUREMENT or SUB_FUNCTION entry) that may span
 * several lines and turns it into a list of whitespace-separated tokens for the matching object.
 * Each parser takes the block's first line, already read by the caller, and pulls more lines from
 * the shared reader until the block's end keyword is seen. The lines are joined with spaces, the
 * begin and end tags and the keyword are stripped, and the rest is split. The reader is left just
 * past the consumed lines, so the caller goes on from there.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
	{
        #region XCP utility methods

        /// <summary>
        /// The incoming value is the block's opening line; an empty line or a line holding only an
        /// end tag cannot start a block, so either is rejected.
        /// </summary>
        private static void ParseOutMeasurement(string value, ref StreamReader reader, out OutMeasurement meas, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            StringBuilder sb = new StringBuilder(value);

            // The end check runs on the current line before any read, so a block that opens and
            // closes on its first line reads nothing more from the stream.
            while (true)
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.OUT_MEASUREMENT))
                    break;

                // Each new line is appended with a leading space so tokens on adjacent lines stay
                // separate once joined.
                value = reader.ReadLine();

                ClearComments(ref value);
                sb.Append(" " + value);

                // Running out of input stops the loop even when no end keyword was seen.
                if (reader.EndOfStream)
                    break;
            }

            // Any exit from the loop that leaves the reader at end of stream is treated as an
            // invalid block.
            if (reader.EndOfStream)
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            // Tags are removed from the whole joined text, so a tag on any line is dropped before
            // tokenising.
            value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty)
                                 .Replace(A2L_END_TAG, string.Empty)
                                 .Trim();
            RemoveKeyword(ASAP2_KEYWORDS.OUT_MEASUREMENT, ref value);
            // RemoveEmptyEntries discards the empty strings that repeated spaces or blank lines
            // would otherwise produce.
            string[] om_splits = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

            if (om_splits == null || om_splits.Length <= 0)
                throw new XCPException("Invalid OUT_MEASUREMENT", ASAP2_KEYWORDS.OUT_MEASUREMENT, "ParseOutMeasurement");

            // The token list after the keyword forms the object's content, such as two names
            // giving a two-item list.
            meas = new OutMeasurement(om_splits.ToList<string>());
        }

        /// <summary>
        /// Follows the same read, join and split steps as ParseOutMeasurement, keyed on
        /// LOC_MEASUREMENT.
        /// </summary>
        private static void ParseLocMeasurement(string value, ref StreamReader reader, out LocMeasurement meas, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");

            StringBuilder sb = new StringBuilder(value);

            while (true)
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.LOC_MEASUREMENT))
                    break;

                value = reader.ReadLine();

                ClearComments(ref value);
                sb.Append(" " + value);

                if (reader.EndOfStream)
                    break;
            }

            if (reader.EndOfStream)
                throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");

            value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty)
                                 .Replace(A2L_END_TAG, string.Empty)
                                 .Trim();
            RemoveKeyword(ASAP2_KEYWORDS.LOC_MEASUREMENT, ref value);
            string[] lm_splits = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

            if (lm_splits == null || lm_splits.Length <= 0)
                throw new XCPException("Invalid LOC_MEASUREMENT", ASAP2_KEYWORDS.LOC_MEASUREMENT, "ParseLocMeasurement");

            meas = new LocMeasurement(lm_splits.ToList<string>());
        }

        /// <summary>
        /// Follows the same steps again, keyed on SUB_FUNCTION.
        /// </summary>
        private static void ParseSubFunction(string value, ref StreamReader reader, out SubFunction sfun, ref BackgroundWorker worker)
        {
            ClearComments(ref value);
            if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");

            StringBuilder sb = new StringBuilder(value);

            while (true)
            {
                CheckCancellation(ref worker);
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.SUB_FUNCTION))
                    break;

                value = reader.ReadLine();

                ClearComments(ref value);
                sb.Append(" " + value);

                if (reader.EndOfStream)
                    break;
            }

            if (reader.EndOfStream)
                throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");

            value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty)
                                 .Replace(A2L_END_TAG, string.Empty)
                                 .Trim();
            RemoveKeyword(ASAP2_KEYWORDS.SUB_FUNCTION, ref value);
            string[] sfun_splits = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

            // A block that held only its tags and keyword yields no tokens and is rejected here.
            if (sfun_splits == null || sfun_splits.Length <= 0)
                throw new XCPException("Invalid SUB_FUNCTION", ASAP2_KEYWORDS.SUB_FUNCTION, "ParseSubFunction");

            sfun = new SubFunction(sfun_splits.ToList<string>());
        }

        #endregion
    }
}
