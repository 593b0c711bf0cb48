/*
 * Parses one RECORD_LAYOUT block of an A2L description, line by line from the reader, into a
 * RecordLayout and registers it on the device. It works in two phases. The first phase collects
 * header lines until the first element keyword or the block's end keyword, then takes the layout
 * name from them. The second phase handles one element at a time, checks its token count and token
 * types, and stores the parsed element on the layout. The local `value` carries the current line
 * between the two loops, and ReadToNextASAPKeywordOrEndTag moves it forward. Every malformed part
 * throws an XCPException naming the keyword and this method, and the layout reaches the device
 * only after the whole block has parsed.
 */
using System;
using System.Text;
using System.Threading;

namespace ObdaFen.Protocols.Xcp
{
	internal abstract partial class ASAPDatabaseHelper
	{
		/// <summary>
		/// Expects `value` to be the line that opened the RECORD_LAYOUT block, with the reader
		/// placed just after it. The method returns nothing; its result is the AddRecordLayout call
		/// on `asapdevice` at the end.
		/// </summary>
		internal static void ParseRecordLayout(string value, ref A2LStreamReader reader, ref ASAPDevice asapdevice, CancellationToken cancellationToken)
		{
			// The opening line must have content and must not be a closing tag, because the header
			// text, and usually the name, is built from it.
			if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value)) throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

			ClearComments(ref value);//comments are not necessary here
			StringBuilder recordLayoutContentBuilder;
			// The builder starts with the opening line itself, so a name written on the same line
			// as the keyword ends up in the header text that is split later.
			recordLayoutContentBuilder = new StringBuilder(value);
			ASAP2_KEYWORDS asap2Keyword;
			string name;
			string[] values;
			int intValue,
				intValue2;
			DATATYPE datatype;
			INDEX_ORDER indexorder;
			INDEX_MODE indexmode;
			ADDRESS_TYPE addresstype;
			RecordLayout recordlayout;
			// Stays at its default until the name is known. Elements are only assigned in the
			// second loop, which runs after this has been replaced.
			recordlayout = default(RecordLayout);

			// Header phase: each line is read, comments are removed, and the line is either
			// accepted as header text or treated as the point where the header ends.
			do
			{
				// Cancellation is checked once per line read, so a long header can still be
				// stopped between lines.
				CheckCancellation(cancellationToken);
				value = reader.ReadLine();
				ClearComments(ref value);

				// The header ends at the block's end keyword, or at the first line with any other
				// recognised keyword, which is the first element. A line whose keyword is
				// RECORD_LAYOUT again does not end the header; it is appended like plain text.
				if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.RECORD_LAYOUT) ||
					(GetASAP2Keyword(ref value, out asap2Keyword) &&
					 asap2Keyword != ASAP2_KEYWORDS.RECORD_LAYOUT))// if parsing fails because an end is missing (invalid A2L), abort
				{
					string recordLayoutContent;
					// Only the lines collected before the triggering line are used. Begin and end
					// tags are removed and the result is trimmed, so a header holding a tag, the
					// keyword and a name such as RL_A leaves only the keyword and RL_A.
					recordLayoutContent = recordLayoutContentBuilder.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
					// After the keyword is removed, only the name should remain. In the example
					// above, this leaves RL_A.
					RemoveKeyword(ASAP2_KEYWORDS.RECORD_LAYOUT, ref recordLayoutContent);
					// Empty entries are dropped, so blank header lines do not count. Any remaining
					// text is one entry per line.
					values = recordLayoutContent.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

					// The header must reduce to exactly one entry. A second non-empty header line
					// gives two entries and throws, and a header with no name gives none and also
					// throws.
					if (values == null || values.Length != 1) throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

					// Every double quote is removed, not only the outer pair, so "RL_A" becomes
					// RL_A and any quote inside the name disappears too.
					name = values[0].Replace("\"", string.Empty).Trim();//remove quotes
					// A name made only of quotes or spaces is empty after cleaning and is rejected
					// here.
					if (string.IsNullOrWhiteSpace(name)) throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

					// The name is fixed here and is used in every element exception message below.
					recordlayout = new RecordLayout(name);
					// Leaving the loop without appending keeps the triggering line in `value`, so
					// the second loop starts on the first element instead of skipping it.
					break;
				}
				// Lines without a keyword count as header text. They only pass the single-entry
				// check if they are blank.
				recordLayoutContentBuilder.AppendLine(value);

			} while (!reader.EndOfStream);

			// Reaching the end of the stream here throws. This also applies when the header ended
			// on the reader's last line, because EndOfStream is already true in that case.
			if (reader.EndOfStream) throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

			// Element phase: each pass handles the element whose keyword starts the current line,
			// until the layout's own keyword is reached.
			do
			{
				CheckCancellation(cancellationToken);
				// The loop ends at the first line whose keyword GetASAP2Keyword reports as
				// RECORD_LAYOUT. That line is not parsed as an element.
				if (GetASAP2Keyword(ref value, out asap2Keyword) &&
					asap2Keyword == ASAP2_KEYWORDS.RECORD_LAYOUT) break;

				string recordLayoutElementContent;
				// `value` is passed by ref so the helper can move it to the next keyword or end
				// line. The loop reads no lines itself and relies on this call to advance. The
				// element text comes back as recordLayoutElementContent.
				ReadToNextASAPKeywordOrEndTag(ref value, reader, out recordLayoutElementContent);

				// The switch uses the keyword found at the top of this pass, which belongs to the
				// element just read, not to the line `value` now holds.
				switch (asap2Keyword)
				{
					// FNC_VALUES needs exactly five whitespace-separated tokens: the keyword at
					// index 0, then a position, a DATATYPE, an INDEX_MODE and an ADDRESS_TYPE.
					case ASAP2_KEYWORDS.FNC_VALUES:

						// Index 0 holds the keyword itself, which is why every case below reads
						// its parameters from index 1 onward.
						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						// Any wrong token count, or any token that fails to parse, throws.
						// Enum.TryParse matches member names case-sensitively here and also
						// accepts numeric text.
						if (values == null || values.Length != 5 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!Enum.TryParse(values[3].Trim(), out indexmode) ||
							!Enum.TryParse(values[4].Trim(), out addresstype)) throw new XCPException("Invalid FNC_VALUES in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.FNC_VALUES, "ParseRecordLayout");

						// If an element keyword appears more than once in a block, each case
						// assigns its property again, so the last occurrence wins.
						recordlayout.FunctionValues = new FunctionValues(intValue, datatype, indexmode, addresstype);
						break;

					// IDENTIFICATION needs three tokens: keyword, position and DATATYPE.
					case ASAP2_KEYWORDS.IDENTIFICATION:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid IDENTIFICATION in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.IDENTIFICATION, "ParseRecordLayout");

						// Stored like FNC_VALUES: a repeated IDENTIFICATION replaces the earlier
						// one.
						recordlayout.Identification = new Identification(intValue, datatype);
						break;

					// The axis point cases use an INDEX_ORDER at index 3, where FNC_VALUES uses an
					// INDEX_MODE. The other checks are the same five-token pattern.
					case ASAP2_KEYWORDS.AXIS_PTS_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 5 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!Enum.TryParse(values[3].Trim(), out indexorder) ||
							!Enum.TryParse(values[4].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_PTS_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_PTS_X, "ParseRecordLayout");

						recordlayout.AxisPointsX = new AxisPointsX(intValue, datatype, indexorder, addresstype);
						break;

					// Same five-token layout as AXIS_PTS_X, stored on the Y axis.
					case ASAP2_KEYWORDS.AXIS_PTS_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 5 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!Enum.TryParse(values[3].Trim(), out indexorder) ||
							!Enum.TryParse(values[4].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_PTS_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_PTS_Y, "ParseRecordLayout");

						recordlayout.AxisPointsY = new AxisPointsY(intValue, datatype, indexorder, addresstype);
						break;

					// Same five-token layout as AXIS_PTS_X, stored on the Z axis.
					case ASAP2_KEYWORDS.AXIS_PTS_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 5 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!Enum.TryParse(values[3].Trim(), out indexorder) ||
							!Enum.TryParse(values[4].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_PTS_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_PTS_Z, "ParseRecordLayout");

						recordlayout.AxisPointsZ = new AxisPointsZ(intValue, datatype, indexorder, addresstype);
						break;

					// AXIS_RESCALE_X needs six tokens and reads two integers. For example,
					// keyword, 3, a DATATYPE name, 5, an INDEX_ORDER name and an ADDRESS_TYPE name
					// gives intValue 3 and intValue2 5.
					case ASAP2_KEYWORDS.AXIS_RESCALE_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 6 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!TryParseIntHexDec(values[3].Trim(), out intValue2) ||
							!Enum.TryParse(values[4].Trim(), out indexorder) ||
							!Enum.TryParse(values[5].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_RESCALE_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_X, "ParseRecordLayout");

						// The two integers are passed in token order, the first before the
						// DATATYPE and the second after it.
						recordlayout.AxisRescalePointsX = new AxisRescalePointsX(intValue, datatype, intValue2, indexorder, addresstype);
						break;

					// Same six-token layout as AXIS_RESCALE_X, stored on the Y axis.
					case ASAP2_KEYWORDS.AXIS_RESCALE_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 6 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!TryParseIntHexDec(values[3].Trim(), out intValue2) ||
							!Enum.TryParse(values[4].Trim(), out indexorder) ||
							!Enum.TryParse(values[5].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_RESCALE_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_Y, "ParseRecordLayout");

						recordlayout.AxisRescalePointsY = new AxisRescalePointsY(intValue, datatype, intValue2, indexorder, addresstype);
						break;

					// Same six-token layout as AXIS_RESCALE_X, stored on the Z axis.
					case ASAP2_KEYWORDS.AXIS_RESCALE_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 6 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ||
							!TryParseIntHexDec(values[3].Trim(), out intValue2) ||
							!Enum.TryParse(values[4].Trim(), out indexorder) ||
							!Enum.TryParse(values[5].Trim(), out addresstype)) throw new XCPException("Invalid AXIS_RESCALE_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_Z, "ParseRecordLayout");

						recordlayout.AxisRescalePointsZ = new AxisRescalePointsZ(intValue, datatype, intValue2, indexorder, addresstype);
						break;

					// This case starts the largest group, which includes the NO_AXIS_PTS,
					// NO_RESCALE, SRC_ADDR, RIP_ADDR, SHIFT_OP, OFFSET and DIST_OP cases. Each
					// needs exactly three tokens: keyword, position and DATATYPE.
					case ASAP2_KEYWORDS.NO_AXIS_PTS_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid NO_AXIS_PTS_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_X, "ParseRecordLayout");

						recordlayout.NumberAxisPointsX = new NumberAxisPointsX(intValue, datatype);
						break;

					// Three-token pattern, stored on the Y axis.
					case ASAP2_KEYWORDS.NO_AXIS_PTS_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid NO_AXIS_PTS_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_Y, "ParseRecordLayout");

						recordlayout.NumberAxisPointsY = new NumberAxisPointsY(intValue, datatype);
						break;

					// Three-token pattern, stored on the Z axis.
					case ASAP2_KEYWORDS.NO_AXIS_PTS_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid NO_AXIS_PTS_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_Z, "ParseRecordLayout");

						recordlayout.NumberAxisPointsZ = new NumberAxisPointsZ(intValue, datatype);
						break;

					// Three-token pattern: position and DATATYPE for the X rescale count.
					case ASAP2_KEYWORDS.NO_RESCALE_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ) throw new XCPException("Invalid NO_RESCALE_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_RESCALE_X, "ParseRecordLayout");

						recordlayout.NumberRescaleX = new NumberRescaleX(intValue, datatype);
						break;

					// Three-token pattern for the Y rescale count.
					case ASAP2_KEYWORDS.NO_RESCALE_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ) throw new XCPException("Invalid NO_RESCALE_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_RESCALE_Y, "ParseRecordLayout");

						recordlayout.NumberRescaleY = new NumberRescaleY(intValue, datatype);
						break;

					// Three-token pattern for the Z rescale count.
					case ASAP2_KEYWORDS.NO_RESCALE_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype) ) throw new XCPException("Invalid NO_RESCALE_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.NO_RESCALE_Z, "ParseRecordLayout");

						recordlayout.NumberRescaleZ = new NumberRescaleZ(intValue, datatype);
						break;

					// The FIX_NO_AXIS_PTS cases take only two tokens, keyword and one integer,
					// with no data type. A third token throws.
					case ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ) throw new XCPException("Invalid FIX_NO_AXIS_PTS_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_X, "ParseRecordLayout");

						recordlayout.FixNumberAxisPointsX = new FixNumberAxisPointsX(intValue);
						break;

					// Two-token pattern, stored on the Y axis.
					case ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid FIX_NO_AXIS_PTS_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Y, "ParseRecordLayout");

						recordlayout.FixNumberAxisPointsY = new FixNumberAxisPointsY(intValue);
						break;

					// Two-token pattern, stored on the Z axis.
					case ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid FIX_NO_AXIS_PTS_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Z, "ParseRecordLayout");

						recordlayout.FixNumberAxisPointsZ = new FixNumberAxisPointsZ(intValue);
						break;

					// Three-token pattern for the X source address.
					case ASAP2_KEYWORDS.SRC_ADDR_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SRC_ADDR_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SRC_ADDR_X, "ParseRecordLayout");

						recordlayout.SourceAddressX = new SourceAddressX(intValue, datatype);
						break;

					// Three-token pattern for the Y source address.
					case ASAP2_KEYWORDS.SRC_ADDR_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SRC_ADDR_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SRC_ADDR_Y, "ParseRecordLayout");

						recordlayout.SourceAddressY = new SourceAddressY(intValue, datatype);
						break;

					// Three-token pattern for the Z source address.
					case ASAP2_KEYWORDS.SRC_ADDR_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SRC_ADDR_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SRC_ADDR_Z, "ParseRecordLayout");

						recordlayout.SourceAddressZ = new SourceAddressZ(intValue, datatype);
						break;

					// The RIP_ADDR family covers four axes, W as well as X, Y and Z. Each uses the
					// three-token pattern.
					case ASAP2_KEYWORDS.RIP_ADDR_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid RIP_ADDR_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RIP_ADDR_X, "ParseRecordLayout");

						recordlayout.RIPAddressX = new RIPAddressX(intValue, datatype);
						break;

					// Three-token pattern, stored on the Y axis.
					case ASAP2_KEYWORDS.RIP_ADDR_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid RIP_ADDR_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RIP_ADDR_Y, "ParseRecordLayout");

						recordlayout.RIPAddressY = new RIPAddressY(intValue, datatype);
						break;

					// Three-token pattern, stored on the Z axis.
					case ASAP2_KEYWORDS.RIP_ADDR_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid RIP_ADDR_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RIP_ADDR_Z, "ParseRecordLayout");

						recordlayout.RIPAddressZ = new RIPAddressZ(intValue, datatype);
						break;

					// W is the fourth RIP_ADDR axis and the only W element parsed in this method.
					case ASAP2_KEYWORDS.RIP_ADDR_W:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid RIP_ADDR_W in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RIP_ADDR_W, "ParseRecordLayout");

						recordlayout.RIPAddressW = new RIPAddressW(intValue, datatype);
						break;

					// Three-token pattern for the X shift operation.
					case ASAP2_KEYWORDS.SHIFT_OP_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SHIFT_OP_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SHIFT_OP_X, "ParseRecordLayout");

						recordlayout.ShiftOperationX = new ShiftOperationX(intValue, datatype);
						break;

					// Three-token pattern for the Y shift operation.
					case ASAP2_KEYWORDS.SHIFT_OP_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SHIFT_OP_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SHIFT_OP_Y, "ParseRecordLayout");

						recordlayout.ShiftOperationY = new ShiftOperationY(intValue, datatype);
						break;

					// Three-token pattern for the Z shift operation.
					case ASAP2_KEYWORDS.SHIFT_OP_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid SHIFT_OP_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.SHIFT_OP_Z, "ParseRecordLayout");

						recordlayout.ShiftOperationZ = new ShiftOperationZ(intValue, datatype);
						break;

					// Three-token pattern; the OFFSET keywords are stored in the OffsetOperation
					// properties.
					case ASAP2_KEYWORDS.OFFSET_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid OFFSET_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.OFFSET_X, "ParseRecordLayout");

						recordlayout.OffsetOperationX = new OffsetOperationX(intValue, datatype);
						break;

					// Three-token pattern, stored on the Y axis.
					case ASAP2_KEYWORDS.OFFSET_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid OFFSET_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.OFFSET_Y, "ParseRecordLayout");

						recordlayout.OffsetOperationY = new OffsetOperationY(intValue, datatype);
						break;

					// Three-token pattern, stored on the Z axis.
					case ASAP2_KEYWORDS.OFFSET_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid OFFSET_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.OFFSET_Z, "ParseRecordLayout");

						recordlayout.OffsetOperationZ = new OffsetOperationZ(intValue, datatype);
						break;

					// Three-token pattern; the DIST_OP keywords are stored in the
					// DistanceOperation properties.
					case ASAP2_KEYWORDS.DIST_OP_X:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid DIST_OP_X in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.DIST_OP_X, "ParseRecordLayout");

						recordlayout.DistanceOperationX = new DistanceOperationX(intValue, datatype);
						break;

					// Three-token pattern, stored on the Y axis.
					case ASAP2_KEYWORDS.DIST_OP_Y:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid DIST_OP_Y in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.DIST_OP_Y, "ParseRecordLayout");

						recordlayout.DistanceOperationY = new DistanceOperationY(intValue, datatype);
						break;

					// Three-token pattern, stored on the Z axis.
					case ASAP2_KEYWORDS.DIST_OP_Z:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datatype)) throw new XCPException("Invalid DIST_OP_Z in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.DIST_OP_Z, "ParseRecordLayout");

						recordlayout.DistanceOperationZ = new DistanceOperationZ(intValue, datatype);
						break;

					// The ALIGNMENT cases take two tokens. The integer is stored directly as an
					// int property, not wrapped in an element object. For example, keyword and 2
					// set AlignmentByte to 2.
					case ASAP2_KEYWORDS.ALIGNMENT_BYTE:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid ALIGNMENT_BYTE in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.ALIGNMENT_BYTE, "ParseRecordLayout");

						recordlayout.AlignmentByte = intValue;
						break;

					// Two-token pattern; the value goes straight into AlignmentWord.
					case ASAP2_KEYWORDS.ALIGNMENT_WORD:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid ALIGNMENT_WORD in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.ALIGNMENT_WORD, "ParseRecordLayout");

						recordlayout.AlignmentWord = intValue;
						break;

					// Two-token pattern; the value goes straight into AlignmentLong.
					case ASAP2_KEYWORDS.ALIGNMENT_LONG:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid ALIGNMENT_LONG in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.ALIGNMENT_LONG, "ParseRecordLayout");

						recordlayout.AlignmentLong = intValue;
						break;

					// Two-token pattern; the value goes straight into AlignmentFloat32IEEE.
					case ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid ALIGNMENT_FLOAT32_IEEE in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE, "ParseRecordLayout");

						recordlayout.AlignmentFloat32IEEE = intValue;
						break;

					// Two-token pattern; the value goes straight into AlignmentFloat64IEEE.
					case ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE:

						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 2 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue)) throw new XCPException("Invalid ALIGNMENT_FLOAT64_IEEE in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE, "ParseRecordLayout");

						recordlayout.AlignmentFloat64IEEE = intValue;
						break;

					// RESERVED is the only case whose type token is parsed as DATASIZE rather than
					// DATATYPE. It still needs three tokens: keyword, position and size.
					case ASAP2_KEYWORDS.RESERVED:

						// Declared inside the case because no other case uses a DATASIZE.
						DATASIZE datasize;
						values = recordLayoutElementContent.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
						if (values == null || values.Length != 3 ||
							!TryParseIntHexDec(values[1].Trim(), out intValue) ||
							 !Enum.TryParse(values[2].Trim(), out datasize)) throw new XCPException("Invalid RESERVED in RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RESERVED, "ParseRecordLayout");

						// A later RESERVED replaces an earlier one, like the other elements.
						recordlayout.Reserved = new Reserved(intValue, datasize);
						break;

					// Any keyword without a case, including a line where no keyword was found, is
					// skipped. Its content has already been consumed by
					// ReadToNextASAPKeywordOrEndTag, so the loop still moves forward.
					default:
						break;
				}

			} while (!reader.EndOfStream);

			// As after the header, an exhausted reader at this point throws, naming the layout
			// that was being parsed.
			if (reader.EndOfStream) throw new XCPException("Invalid RECORD_LAYOUT: " + recordlayout.Name, ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

			// This is the method's only effect on the device, and it runs only after both loops
			// finish without throwing. A failure anywhere above leaves the device without this
			// layout.
			asapdevice.AddRecordLayout(recordlayout);
		}
	}
}
