/*
 * Parses one RECORD_LAYOUT block of an A2L description from a line-oriented StreamReader and
 * registers the result on an ASAPDevice. ParseRecordLayout works in two phases. First it gathers
 * lines into a header until a line ends the layout or opens another keyword, and it takes the
 * layout name from that header. Then it walks the following settings one keyword at a time:
 * ReadToNextASAPKeywordOrEndTag collects each setting's full text, and its whitespace-separated
 * tokens are mapped onto a typed property of the RecordLayout. The string value is shared by both
 * phases and the helper calls, since it holds the line being examined and the helpers advance it.
 * A malformed header or setting, or running out of input, raises XCPException, so only a fully
 * parsed layout reaches AddRecordLayout.
 */
#region Imports

using System;
using System.IO;
using System.Text;

using ObdaFen.Common;

#endregion

namespace ObdaFen.Core.XCP
{
    public abstract partial class XCPHelper
    {
        #region A2L Specific Parser

        #region RECORD_LAYOUT

        /// <summary>
        /// value is taken as the first header line, and reader supplies every line after it. The
        /// parsed layout is not returned; it is handed to asapdevice.AddRecordLayout as the last
        /// step. Example: for '/begin RECORD_LAYOUT RL_A' followed by 'FNC_VALUES 0 UWORD ROW_DIR
        /// DIRECT', the header phase should yield the name RL_A, provided RemoveKeyword strips the
        /// RECORD_LAYOUT word. The settings phase then fills FunctionValues, provided those words
        /// are members of the enums.
        /// </summary>
        public static void ParseRecordLayout(String value, ref System.IO.StreamReader reader, ref ASAPDevice asapdevice, ref System.ComponentModel.BackgroundWorker worker)
        {
            // A blank opening line, or one that is already an end tag, cannot carry a layout name,
            // so the block is rejected before anything is read from the stream.
            if (String.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
                throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

            // Comments are stripped before the line is stored, so comment text never becomes part
            // of the header and cannot end up in the derived name.
            ClearComments(ref value);
            
            // Build the record layout definition
            StringBuilder sbRecordLayout = new StringBuilder(value);
            // Stays at its default until the header phase constructs it. The settings loop is only
            // reached after that construction, so every later use of stateRecordLayout.Name refers
            // to a named instance.
            var stateRecordLayout = default(RecordLayout);

            // Parse to the end tag
            do
            {
                // Check the background work is cancelled
                CheckCancellation(ref worker);

                // Proceed to parse the all record layout settings
                value = reader.ReadLine();

                // Clear the comments which is residing the same line
                ClearComments(ref value);

                // Check the end tag of the record layout
                if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.RECORD_LAYOUT) || GetASAP2Keyword(ref value, out var nextKeyword) && nextKeyword != ASAP2_KEYWORDS.RECORD_LAYOUT)
                {
                    // Create the keyword value for parsing
                    String headerText = sbRecordLayout.ToString().Replace(A2L_BEGIN_TAG, string.Empty)
                                                             .Replace(A2L_END_TAG, string.Empty).Trim();

                    // Remove the keyword
                    RemoveKeyword(ASAP2_KEYWORDS.RECORD_LAYOUT, ref headerText);

                    // Full blow of the description
                    var headerLines = headerText.Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly one non-empty line must remain once the tags and the keyword are
                    // removed. Blank lines, such as those left by comment-only input, are dropped
                    // by RemoveEmptyEntries. A second non-empty line, for example a stray token
                    // placed under the name, makes the header ambiguous and is rejected.
                    if (headerLines == null || headerLines.Length != 1)
                        throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

                    // Cleanup the result
                    String name = headerLines[0].Replace("\"", string.Empty).Trim();
                    // Quotes are removed before this check, so a name written as two bare quote
                    // marks, or as whitespace only, ends up empty and is refused.
                    if (String.IsNullOrWhiteSpace(name))
                        throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

                    // Instantiate the result
                    stateRecordLayout = new RecordLayout(name);

                    // The header condition groups as end-of-layout OR (keyword AND keyword is not
                    // RECORD_LAYOUT), so a line whose keyword is RECORD_LAYOUT is appended to the
                    // header rather than ending it. The line that does end the header is not
                    // appended; it stays in value and is the first line the settings loop
                    // examines.
                    break;
                }
                else
                    sbRecordLayout.AppendLine(value);
            }
            while (!reader.EndOfStream);

            // Reaching the end of the stream here means either the header never ended or it ended
            // on the very last line. In both cases no settings and no terminating line can follow,
            // so the layout is rejected. Passing this check also guarantees that stateRecordLayout
            // was constructed, because the loop above can only stop early through its break.
            if (reader.EndOfStream)
                throw new XCPException("Invalid RECORD_LAYOUT!", ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

            // Parse the settings directly
            do
            {
                // Check the background work is cancelled
                CheckCancellation(ref worker);

                // Check the next keyword is record layout. I mean that the end
                // of the current record layout. Break the inner parsing loop
                if (GetASAP2Keyword(ref value, out var nextKeyword) && nextKeyword == ASAP2_KEYWORDS.RECORD_LAYOUT)
                    break;

                // Read the all data until the next valid keyword
                var settingText = String.Empty;
                // This consumes the current setting and any continuation lines up to the next
                // keyword or end tag. The whole text goes into settingText, and value moves on to the
                // line that starts the next setting. nextKeyword was taken from value before this
                // call, so the branches below act on the setting just read, not the one value now
                // holds.
                ReadToNextASAPKeywordOrEndTag(ref value, reader, out settingText);

                // Each branch splits the collected text on whitespace, so tokens[0] is the keyword
                // itself and the parameters start at tokens[1]. Empty entries are removed, so
                // repeated spaces do not change the token count. A keyword that matches no branch
                // is still consumed by the read above and is dropped without an error.
                if (nextKeyword == ASAP2_KEYWORDS.FNC_VALUES)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // FNC_VALUES needs exactly five tokens: keyword, position, data type, index
                    // mode and address type. Example: 'FNC_VALUES 1 SWORD COLUMN_DIR DIRECT' gives
                    // position 1 and passes if the three words are members of DATATYPE, INDEX_MODE
                    // and ADDRESS_TYPE. A missing or extra token fails the length test before any
                    // parsing. This Enum.TryParse overload is case-sensitive, so 'sword' would
                    // fail.
                    if (tokens == null || tokens.Length != 5 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !Enum.TryParse(tokens[3].Trim(), out INDEX_MODE indexmode) || !Enum.TryParse(tokens[4].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid FNC_VALUES in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.FNC_VALUES, "ParseRecordLayout");

                    // The checks above are chained with ||, so execution only gets here when every
                    // parse succeeded and every out variable used in this call holds a parsed
                    // value.
                    stateRecordLayout.FunctionValues = new FunctionValues(position, datatype, indexmode, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.IDENTIFICATION)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // IDENTIFICATION carries only a position and a data type, three tokens in all.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid IDENTIFICATION in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.IDENTIFICATION, "ParseRecordLayout");

                    // Create the actual object
                    stateRecordLayout.Identification = new Identification(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_PTS_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Axis point settings parse INDEX_ORDER in the fourth slot, where FNC_VALUES
                    // parses INDEX_MODE. The X, Y and Z forms share this five-token shape and
                    // differ only in the property they fill.
                    if (tokens == null || tokens.Length != 5 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !Enum.TryParse(tokens[3].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[4].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_PTS_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_PTS_X, "ParseRecordLayout");

                    // A plain assignment, so an AXIS_PTS_X appearing twice in one layout keeps
                    // only its last occurrence; the same holds for every other setting in this
                    // loop.
                    stateRecordLayout.AxisPointsX = new AxisPointsX(position, datatype, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_PTS_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Same five-token shape as AXIS_PTS_X, kept in a separate property for the Y
                    // axis.
                    if (tokens == null || tokens.Length != 5 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !Enum.TryParse(tokens[3].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[4].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_PTS_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_PTS_Y, "ParseRecordLayout");

                    stateRecordLayout.AxisPointsY = new AxisPointsY(position, datatype, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_PTS_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Z axis form of the five-token axis point setting, validated the same way as
                    // X and Y.
                    if (tokens == null || tokens.Length != 5 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !Enum.TryParse(tokens[3].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[4].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_PTS_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_PTS_Z, "ParseRecordLayout");

                    stateRecordLayout.AxisPointsZ = new AxisPointsZ(position, datatype, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_RESCALE_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Rescale settings carry six tokens. The extra one at tokens[3] is the maximum
                    // number of rescale pairs, parsed with TryParseIntHexDec like the position,
                    // which moves index order and address type to tokens[4] and tokens[5].
                    // Example: 'AXIS_RESCALE_X 3 UBYTE 5 INDEX_INCR DIRECT' has six tokens and
                    // yields position 3 and pair count 5, provided the words are enum members.
                    if (tokens == null || tokens.Length != 6 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !TryParseIntHexDec(tokens[3].Trim(), out var maxnumberrescalepair) || !Enum.TryParse(tokens[4].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[5].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_RESCALE_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_X, "ParseRecordLayout");

                    // Constructor arguments follow the token order, with the pair count placed
                    // between the data type and the index order.
                    stateRecordLayout.AxisRescalePointsX = new AxisRescalePointsX(position, datatype, maxnumberrescalepair, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_RESCALE_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Y form of the six-token rescale setting; the token positions are identical
                    // to X.
                    if (tokens == null || tokens.Length != 6 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !TryParseIntHexDec(tokens[3].Trim(), out var maxnumberrescalepair) || !Enum.TryParse(tokens[4].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[5].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_RESCALE_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_Y, "ParseRecordLayout");

                    stateRecordLayout.AxisRescalePointsY = new AxisRescalePointsY(position, datatype, maxnumberrescalepair, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.AXIS_RESCALE_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // Z form. Leaving out the pair count gives five tokens, which fails the length
                    // test before any value is parsed.
                    if (tokens == null || tokens.Length != 6 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype) || !TryParseIntHexDec(tokens[3].Trim(), out var maxnumberrescalepair) || !Enum.TryParse(tokens[4].Trim(), out INDEX_ORDER indexorder) || !Enum.TryParse(tokens[5].Trim(), out ADDRESS_TYPE address))
                        throw new XCPException("Invalid AXIS_RESCALE_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.AXIS_RESCALE_Z, "ParseRecordLayout");

                    stateRecordLayout.AxisRescalePointsZ = new AxisRescalePointsZ(position, datatype, maxnumberrescalepair, indexorder, address);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_AXIS_PTS_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // The NO_AXIS_PTS keywords carry a position and a data type, so exactly three
                    // tokens are accepted. 'NO_AXIS_PTS_X 2 UWORD' passes if UWORD is a DATATYPE
                    // member.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_AXIS_PTS_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_X, "ParseRecordLayout");

                    stateRecordLayout.NumberAxisPointsX = new NumberAxisPointsX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_AXIS_PTS_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_AXIS_PTS_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_Y, "ParseRecordLayout");

                    // Same three-token shape as the X form, stored for the Y axis.
                    stateRecordLayout.NumberAxisPointsY = new NumberAxisPointsY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_AXIS_PTS_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_AXIS_PTS_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_AXIS_PTS_Z, "ParseRecordLayout");

                    stateRecordLayout.NumberAxisPointsZ = new NumberAxisPointsZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_RESCALE_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // NO_RESCALE settings use the same position-and-data-type shape as NO_AXIS_PTS
                    // and are checked the same way.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_RESCALE_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_RESCALE_X, "ParseRecordLayout");

                    stateRecordLayout.NumberRescaleX = new NumberRescaleX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_RESCALE_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_RESCALE_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_RESCALE_Y, "ParseRecordLayout");

                    stateRecordLayout.NumberRescaleY = new NumberRescaleY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.NO_RESCALE_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid NO_RESCALE_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.NO_RESCALE_Z, "ParseRecordLayout");

                    stateRecordLayout.NumberRescaleZ = new NumberRescaleZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // FIX_NO_AXIS_PTS carries a single count and no data type, so exactly two
                    // tokens are expected. 'FIX_NO_AXIS_PTS_X 8' yields 8, while adding a data
                    // type word makes three tokens and throws.
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var numberofaxispoints))
                        throw new XCPException("Invalid FIX_NO_AXIS_PTS_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_X, "ParseRecordLayout");

                    // Only the parsed count is passed on; unlike the other axis settings, no
                    // position or data type is recorded.
                    stateRecordLayout.FixNumberAxisPointsX = new FixNumberAxisPointsX(numberofaxispoints);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var numberofaxispoints))
                        throw new XCPException("Invalid FIX_NO_AXIS_PTS_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Y, "ParseRecordLayout");

                    stateRecordLayout.FixNumberAxisPointsY = new FixNumberAxisPointsY(numberofaxispoints);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var numberofaxispoints))
                        throw new XCPException("Invalid FIX_NO_AXIS_PTS_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.FIX_NO_AXIS_PTS_Z, "ParseRecordLayout");

                    stateRecordLayout.FixNumberAxisPointsZ = new FixNumberAxisPointsZ(numberofaxispoints);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SRC_ADDR_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // SRC_ADDR, RIP_ADDR, SHIFT_OP, OFFSET and DIST_OP all apply the same
                    // three-token check as NO_AXIS_PTS and differ only in the property they set.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SRC_ADDR_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SRC_ADDR_X, "ParseRecordLayout");

                    stateRecordLayout.SourceAddressX = new SourceAddressX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SRC_ADDR_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SRC_ADDR_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SRC_ADDR_Y, "ParseRecordLayout");

                    stateRecordLayout.SourceAddressY = new SourceAddressY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SRC_ADDR_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SRC_ADDR_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SRC_ADDR_Z, "ParseRecordLayout");

                    stateRecordLayout.SourceAddressZ = new SourceAddressZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.RIP_ADDR_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid RIP_ADDR_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RIP_ADDR_X, "ParseRecordLayout");

                    // Each RIP_ADDR axis gets its own property, so all of them may be present in
                    // one layout without overwriting each other.
                    stateRecordLayout.RIPAddressX = new RIPAddressX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.RIP_ADDR_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid RIP_ADDR_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RIP_ADDR_Y, "ParseRecordLayout");

                    stateRecordLayout.RIPAddressY = new RIPAddressY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.RIP_ADDR_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid RIP_ADDR_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RIP_ADDR_Z, "ParseRecordLayout");

                    stateRecordLayout.RIPAddressZ = new RIPAddressZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.RIP_ADDR_W)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // RIP_ADDR is the only group in this method with a W form alongside X, Y and
                    // Z.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid RIP_ADDR_W in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RIP_ADDR_W, "ParseRecordLayout");

                    stateRecordLayout.RIPAddressW = new RIPAddressW(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SHIFT_OP_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SHIFT_OP_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SHIFT_OP_X, "ParseRecordLayout");

                    // SHIFT_OP values are stored per axis in the same position-and-data-type form
                    // as the address settings above.
                    stateRecordLayout.ShiftOperationX = new ShiftOperationX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SHIFT_OP_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SHIFT_OP_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SHIFT_OP_Y, "ParseRecordLayout");

                    stateRecordLayout.ShiftOperationY = new ShiftOperationY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.SHIFT_OP_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid SHIFT_OP_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.SHIFT_OP_Z, "ParseRecordLayout");

                    stateRecordLayout.ShiftOperationZ = new ShiftOperationZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.OFFSET_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid OFFSET_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.OFFSET_X, "ParseRecordLayout");

                    // OFFSET_X is stored on OffsetOperationX; the keyword and property names
                    // differ, which matters when searching for where the value comes from.
                    stateRecordLayout.OffsetOperationX = new OffsetOperationX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.OFFSET_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid OFFSET_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.OFFSET_Y, "ParseRecordLayout");

                    stateRecordLayout.OffsetOperationY = new OffsetOperationY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.OFFSET_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid OFFSET_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.OFFSET_Z, "ParseRecordLayout");

                    stateRecordLayout.OffsetOperationZ = new OffsetOperationZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.DIST_OP_X)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid DIST_OP_X in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.DIST_OP_X, "ParseRecordLayout");

                    // DIST_OP follows the same rule: position at tokens[1], data type at
                    // tokens[2], and nothing after them.
                    stateRecordLayout.DistanceOperationX = new DistanceOperationX(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.DIST_OP_Y)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid DIST_OP_Y in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.DIST_OP_Y, "ParseRecordLayout");

                    stateRecordLayout.DistanceOperationY = new DistanceOperationY(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.DIST_OP_Z)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATATYPE datatype))
                        throw new XCPException("Invalid DIST_OP_Z in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.DIST_OP_Z, "ParseRecordLayout");

                    stateRecordLayout.DistanceOperationZ = new DistanceOperationZ(position, datatype);
                }
                else if (nextKeyword == ASAP2_KEYWORDS.ALIGNMENT_BYTE)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // The alignment settings take one number and store it directly on the layout
                    // instead of wrapping it in a setting object. 'ALIGNMENT_BYTE 1' passes, and
                    // any extra token throws.
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var alignmentbyte))
                        throw new XCPException("Invalid ALIGNMENT_BYTE in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.ALIGNMENT_BYTE, "ParseRecordLayout");

                    stateRecordLayout.AlignmentByte = alignmentbyte;
                }
                else if (nextKeyword == ASAP2_KEYWORDS.ALIGNMENT_WORD)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var alignmentword))
                        throw new XCPException("Invalid ALIGNMENT_WORD in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.ALIGNMENT_WORD, "ParseRecordLayout");

                    // Same two-token rule as ALIGNMENT_BYTE, stored on AlignmentWord.
                    stateRecordLayout.AlignmentWord = alignmentword;
                }
                else if (nextKeyword == ASAP2_KEYWORDS.ALIGNMENT_LONG)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var alignmentlong))
                        throw new XCPException("Invalid ALIGNMENT_LONG in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.ALIGNMENT_LONG, "ParseRecordLayout");

                    stateRecordLayout.AlignmentLong = alignmentlong;
                }
                else if (nextKeyword == ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // The float alignment keywords follow the same two-token rule as the integer
                    // ones.
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var alignmentfloat32ieee))
                        throw new XCPException("Invalid ALIGNMENT_FLOAT32_IEEE in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.ALIGNMENT_FLOAT32_IEEE, "ParseRecordLayout");

                    stateRecordLayout.AlignmentFloat32IEEE = alignmentfloat32ieee;
                }
                else if (nextKeyword == ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null || tokens.Length != 2 || !TryParseIntHexDec(tokens[1].Trim(), out var alignmentfloat64ieee))
                        throw new XCPException("Invalid ALIGNMENT_FLOAT64_IEEE in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.ALIGNMENT_FLOAT64_IEEE, "ParseRecordLayout");

                    stateRecordLayout.AlignmentFloat64IEEE = alignmentfloat64ieee;
                }
                else if (nextKeyword == ASAP2_KEYWORDS.RESERVED)
                {
                    // Check values
                    String[] tokens = settingText.Split(WHITESPACE_DELIMITERS, System.StringSplitOptions.RemoveEmptyEntries);
                    // RESERVED matches its third token against DATASIZE members rather than
                    // DATATYPE, so it expects a different set of words than the other
                    // position-based settings.
                    if (tokens == null || tokens.Length != 3 || !TryParseIntHexDec(tokens[1].Trim(), out var position) || !Enum.TryParse(tokens[2].Trim(), out DATASIZE datasize))
                        throw new XCPException("Invalid RESERVED in RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RESERVED, "ParseRecordLayout");

                    // After any branch, the loop repeats while lines remain and tests the next
                    // setting line now held in value. It stops only on a line whose keyword is
                    // RECORD_LAYOUT. If input runs out first, the end-of-stream check below
                    // throws, so the layout is only added to asapdevice when a following line
                    // exists.
                    stateRecordLayout.Reserved = new Reserved(position, datasize);
                }
            }
            while (!reader.EndOfStream);

            // WARNING: Just a check for the illegal A2L layout definition or design mistake
            if (reader.EndOfStream)
                throw new XCPException("Invalid RECORD_LAYOUT: " + stateRecordLayout.Name, ASAP2_KEYWORDS.RECORD_LAYOUT, "ParseRecordLayout");

            // Lastly, add the record layout into the asap2 device
            asapdevice.AddRecordLayout(stateRecordLayout);
        }

        #endregion

        #endregion
    }
}
