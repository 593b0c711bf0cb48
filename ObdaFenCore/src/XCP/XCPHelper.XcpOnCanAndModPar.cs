/*
 * Parses three kinds of block from an A2L/A2ML description read line by line from a shared
 * StreamReader: an XCP_ON_CAN transport block with its nested DAQ_LIST_CAN_ID entries, a MOD_PAR
 * block of module parameters, and a MEMORY_LAYOUT block. Each parser is given the block's begin
 * line in value. It first gathers header lines until an end marker or another keyword, and turns
 * that header into the result object. It then walks the following lines and dispatches on each
 * keyword until it reaches a line carrying the block's own keyword or the end of the stream.
 * Nested blocks go to other parsers that receive the same reader, and CheckCancellation runs on
 * every iteration so a BackgroundWorker can stop a long parse.
 */
using ObdaFen.Protocols.Xcp;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Core.XCP
{
	public abstract partial class XCPHelper
	{
		#region XCP ON CAN
		/// <summary>
		/// Builds an XCPOnCAN from a block whose begin line is passed in value, with the reader
		/// positioned just after that line. A malformed header or entry throws XCPException instead
		/// of returning a partial object, and so does reaching the end of the stream, even right
		/// after the closing line.
		/// </summary>
		private static void ParseXCPOnCAN(string value, ref StreamReader reader, out XCPOnCAN xcponcan, ref BackgroundWorker worker)
		{
			ClearComments(ref value);

			// The begin line must be non-empty and must not itself be an end tag, because it
			// supplies the start of the header.
			if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
				throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, @"ParseXcpOnTcpIp");

			xcponcan = null;
			string[] words;

			var sb = new StringBuilder(value);

			// Main body -> /begin XCP_ON_CAN <Ver>
			do
			{
				// Reading before the check means the begin line already in the buffer is never
				// itself tested as a trigger.
				value = reader.ReadLine();
				ClearComments(ref value);

				CheckCancellation(ref worker);

				A2ML_KEYWORDS keyword;
				// The header ends at this block's end marker or at the first line naming any other
				// keyword. That triggering line stays in value, so the body loop below handles it
				// first and does not lose it. Earlier lines are joined with spaces, so a header
				// broken over several lines still splits into the same tokens.
				if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.XCP_ON_CAN) ||
					(GetA2MLKeyword(ref value, out keyword) && keyword != A2ML_KEYWORDS.XCP_ON_CAN))
				{
					// Tags and the keyword are stripped so that only the version token remains.
					// For example, "/begin XCP_ON_CAN 0x0100" leaves "0x0100", one word, and any
					// extra or missing token throws.
					var headerText = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
					RemoveKeyword(A2ML_KEYWORDS.XCP_ON_CAN, ref headerText);
					words = headerText.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
					RemoveEmptyEntries(ref words);
					if (words == null || words.Length != 1)
						throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, @"ParseXCPOnCAN");

					ushort ver;
					if (!TryParseUShortHexDec(words[0], out ver))
						throw new XCPException("Invalid XCP_ON_CAN version!", A2ML_KEYWORDS.XCP_ON_CAN, @"ParseXCPOnCAN");

					xcponcan = new XCPOnCAN(ver);
					break;
				}
				else
					sb.Append(" " + value);
			}
			while (!reader.EndOfStream);

			// When the trigger line is the last line of the stream, no body is left to read, so
			// that case is rejected too.
			if (reader.EndOfStream)
				throw new XCPException("Invalid XCP_ON_CAN!", A2ML_KEYWORDS.XCP_ON_CAN, @"ParseXCPOnCAN");

			// Keywords -> Read over the body of the datafile
			// -> CAN_ID_BROADCAST <Id>
			// -> CAN_ID_MASTER <Id>
			// -> CAN_ID_SLAVE <Id>
			// -> BAUDRATE <Baudrate>
			do
			{
				A2ML_KEYWORDS keyword;
				if (GetA2MLKeyword(ref value, out keyword))
				{
					// A line whose keyword is XCP_ON_CAN again ends the body.
					if (keyword == A2ML_KEYWORDS.XCP_ON_CAN)
						break;

					switch (keyword)
					{
						case A2ML_KEYWORDS.CAN_ID_BROADCAST:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								uint idbroadcast;
								// Each single-value entry must split into exactly the keyword and
								// one value. "CAN_ID_SLAVE 0x7E1 0" fails on the token count
								// before any number is parsed.
								if (!(words != null && words.Length == 2) || !TryParseUIntHexDec(words[1].Trim(), out idbroadcast))
									throw new XCPException("Invalid XCP_ON_CAN CAN_ID_BROADCAST!", A2ML_KEYWORDS.CAN_ID_BROADCAST, @"ParseXCPOnCAN");

								// Only the bits inside EXTENDED_CAN_IDENTIFIER_MASK are kept as
								// the identifier, so any bits outside it are dropped.
								xcponcan.CANIDBroadcast = idbroadcast & EXTENDED_CAN_IDENTIFIER_MASK;
								break;
							}
						case A2ML_KEYWORDS.CAN_ID_MASTER:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								uint idmaster;
								if (!(words != null && words.Length == 2) || !TryParseUIntHexDec(words[1].Trim(), out idmaster))
									throw new XCPException("Invalid XCP_ON_CAN CAN_ID_MASTER!", A2ML_KEYWORDS.CAN_ID_MASTER, @"ParseXCPOnCAN");

								xcponcan.MasterID = idmaster & EXTENDED_CAN_IDENTIFIER_MASK;
								// The flag is read from the unmasked value, so only the master
								// ID's extended-identifier bit sets IsExtendedIdentifiers. The
								// same bit on the broadcast or slave ID is simply discarded by the
								// mask.
								xcponcan.IsExtendedIdentifiers = (idmaster & USES_EXTENDED_IDENTIFIERS_MASK) != 0;

								break;
							}
						case A2ML_KEYWORDS.CAN_ID_SLAVE:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								uint idslave;
								if (!(words != null && words.Length == 2) || !TryParseUIntHexDec(words[1].Trim(), out idslave))
									throw new XCPException("Invalid XCP_ON_CAN CAN_ID_SLAVE!", A2ML_KEYWORDS.CAN_ID_SLAVE, @"ParseXCPOnCAN");

								xcponcan.SlaveID = idslave & EXTENDED_CAN_IDENTIFIER_MASK;
								break;
							}
						case A2ML_KEYWORDS.BAUDRATE:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								uint baud;
								if (!(words != null && words.Length == 2) || !TryParseUIntHexDec(words[1].Trim(), out baud))
									throw new XCPException("Invalid XCP_ON_CAN BAUDRATE!", A2ML_KEYWORDS.BAUDRATE, @"ParseXCPOnCAN");

								xcponcan.BaudRate = baud;
								break;
							}
						case A2ML_KEYWORDS.SAMPLE_RATE:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								CAN_SAMPLE_RATE sample;
								// Enum.TryParse without the ignoreCase argument matches member
								// names case-sensitively, and it also accepts a numeric string.
								if (!(words != null && words.Length == 2) || !Enum.TryParse(words[1].Trim(), out sample))
									throw new XCPException("Invalid XCP_ON_CAN SAMPLE_RATE!", A2ML_KEYWORDS.SAMPLE_RATE, @"ParseXCPOnCAN");

								xcponcan.SampleRate = sample;
								break;
							}
						case A2ML_KEYWORDS.SAMPLE_POINT:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								byte point;
								if (!(words != null && words.Length == 2) || !TryParseByteHexDec(words[1].Trim(), out point))
									throw new XCPException("Invalid XCP_ON_CAN SAMPLE_POINT!", A2ML_KEYWORDS.SAMPLE_POINT, @"ParseXCPOnCAN");

								xcponcan.SamplePoint = point;
								break;
							}
						case A2ML_KEYWORDS.BTL_CYCLES:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								byte cycles;
								if (!(words != null && words.Length == 2) || !TryParseByteHexDec(words[1].Trim(), out cycles))
									throw new XCPException("Invalid XCP_ON_CAN BTL_CYCLES!", A2ML_KEYWORDS.BTL_CYCLES, @"ParseXCPOnCAN");

								xcponcan.BTLCycles = cycles;
								break;
							}
						case A2ML_KEYWORDS.SJW:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								byte sjw;
								if (!(words != null && words.Length == 2) || !TryParseByteHexDec(words[1].Trim(), out sjw))
									throw new XCPException("Invalid XCP_ON_CAN SJW!", A2ML_KEYWORDS.SJW, @"ParseXCPOnCAN");

								xcponcan.SJW = sjw;
								break;
							}
						case A2ML_KEYWORDS.SYNC_EDGE:
							{
								words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
								CAN_SYNC_EDGE sync;
								if (!(words != null && words.Length == 2) || !Enum.TryParse(words[1].Trim(), out sync))
									throw new XCPException("Invalid XCP_ON_CAN SYNC_EDGE!", A2ML_KEYWORDS.SYNC_EDGE, @"ParseXCPOnCAN");

								xcponcan.SyncEdge = sync;
								break;
							}
						case A2ML_KEYWORDS.MAX_DLC_REQUIRED:
							{
								// This keyword is a bare flag: its presence alone sets the
								// property, and any text after it is not examined.
								xcponcan.IsMaxDLCRequired = true;
								break;
							}
						case A2ML_KEYWORDS.DAQ_LIST_CAN_ID:
							{
								DAQListCANID? listIDs;
								// On normal return ParseDAQListCANID has always set listIDs,
								// because every path in it that would leave the value unset throws
								// instead, so reading .Value here does not fail.
								ParseDAQListCANID(value, ref reader, out listIDs, ref worker);

								xcponcan.DAQListCANID.Add(listIDs.Value);
								break;
							}
						case A2ML_KEYWORDS.DAQ:
							{
								DAQ daq;
								// Like DAQ_LIST_CAN_ID, these nested blocks receive the shared
								// reader, and this loop continues with the line that follows
								// whatever they read.
								ParseDAQ(value, ref reader, out daq, ref worker);

								xcponcan.Daq = daq;
								break;
							}
						case A2ML_KEYWORDS.PROTOCOL_LAYER:
							{
								ProtocolLayer proto;
								ParseProtocolLayer(value, ref reader, out proto, ref worker);

								xcponcan.ProtocolLayer = proto;
								break;
							}
						case A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE:
							{
								RemoveKeyword(A2ML_KEYWORDS.TRANSPORT_LAYER_INSTANCE, ref value);

								// After the keyword is removed, whitespace and then every leading
								// and trailing double quote are trimmed, so a quoted instance name
								// is stored without its quotes.
								xcponcan.TransportLayerInstance = value.Trim().Trim('"');
								break;
							}
					}
				}

				value = reader.ReadLine();
				ClearComments(ref value);
			}
			while (!reader.EndOfStream);

			if (reader.EndOfStream)
				throw new XCPException(@"Invalid XCPOnCAN", A2ML_KEYWORDS.XCP_ON_CAN, @"ParseXCPOnCAN");
		}
		#endregion

		#region DAQ_LIST_CAN_ID
		/// <summary>
		/// Builds one DAQ_LIST_CAN_ID entry. Unlike the other header loops, this one tests the
		/// current line before reading the next one, and it appends every line it reads to the
		/// buffer, including the closing one.
		/// </summary>
		private static void ParseDAQListCANID(string value, ref StreamReader reader, out DAQListCANID? daqlistcanid, ref BackgroundWorker worker)
		{
			ClearComments(ref value);

			if (string.IsNullOrEmpty(value) || IsEndTag(ref value))
				throw new XCPException(@"Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");

			daqlistcanid = null;
			string[] words;

			var sb = new StringBuilder(value);

			// Main body -> /begin DAQ_LIST_CAN_ID <list_number> [VARIABLE] [FIXED <CAN_ID> ]
			do
			{
				CheckCancellation(ref worker);

				if (IsEndA2MLKeyword(ref value, A2ML_KEYWORDS.DAQ_LIST_CAN_ID))
				{
					value = sb.ToString().Replace(A2L_BEGIN_TAG, string.Empty).Replace(A2L_END_TAG, string.Empty).Trim();
					RemoveKeyword(A2ML_KEYWORDS.DAQ_LIST_CAN_ID, ref value);
					words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
					RemoveEmptyEntries(ref words);
					// Once tags and the keyword are stripped, two or three tokens must remain: the
					// list number, a mode word and, for FIXED, the identifier. For a header such
					// as "0x0001 FIXED 0x310" these are the three tokens in that order.
					if (words == null || words.Length < 2 || words.Length > 3)
						throw new XCPException("Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");

					ushort listnumber;
					if (!TryParseUShortHexDec(words[0].Trim(), out listnumber))
						throw new XCPException("Invalid DAQ_LIST_CAN_ID list number", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");

					// The mode word is compared in upper case, so "variable" and "Fixed" are both
					// accepted. VARIABLE stores a zero identifier and ignores any third token,
					// while FIXED without an identifier falls through to the error below.
					if (words[1].Trim().ToUpper().Equals("VARIABLE"))
						daqlistcanid = new DAQListCANID(listnumber, false, 0);
					else if (words.Length == 3 && words[1].Trim().ToUpper().Equals("FIXED"))
					{
						uint canid;
						if (!TryParseUIntHexDec(words[2].Trim(), out canid))
							throw new XCPException("Invalid DAQ_LIST_CAN_ID CAN message ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");

						// Unlike the XCP_ON_CAN identifiers, this CAN ID is stored without
						// applying EXTENDED_CAN_IDENTIFIER_MASK.
						daqlistcanid = new DAQListCANID(listnumber, true, canid);
					}
					else
						throw new XCPException("Invalid DAQ_LIST_CAN_ID CAN message ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");

					break;
				}

				value = reader.ReadLine();
				ClearComments(ref value);

				sb.Append(" " + value);
			}
			while (!reader.EndOfStream);

			// Reaching the end of the stream throws, whether it happens before the closing line or
			// right after it.
			if (reader.EndOfStream)
				throw new XCPException("Invalid DAQ_LIST_CAN_ID", A2ML_KEYWORDS.DAQ_LIST_CAN_ID, @"ParseDAQListCANID");
		}
		#endregion

		#region MOD_PAR
		/// <summary>
		/// This method parses the module parameters from the datafile.
		/// </summary>
		public static void ParseModPar(string value, ref StreamReader reader, ref ASAPDevice asapdevice, ref BackgroundWorker worker)
		{
			// Blank input or a bare end tag returns without touching asapdevice, so no exception
			// is raised for an absent section.
			if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
				return;

			ModPar modpar = null;
			
			ClearComments(ref value);

			// Main body -> /begin MOD_PAR <Version String>
			string version;
			string[] words;

			var sb = new StringBuilder(value);

			do
			{
				value = reader.ReadLine();
				ClearComments(ref value);

				CheckCancellation(ref worker);

				ASAP2_KEYWORDS keyword;
				if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MOD_PAR) ||
					(GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MOD_PAR))
				{
					// Splitting on newlines must leave exactly one non-empty entry. The version is
					// what remains once the begin tag and every "MOD_PAR" substring are removed,
					// so a begin line carrying a quoted comment yields that comment with its quote
					// characters still included.
					words = sb.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

					if (words == null || words.Length != 1)
						throw new XCPException("Invalid mod par!", ASAP2_KEYWORDS.MOD_PAR, @"ParseModPar");

					version = words[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace(@"MOD_PAR", string.Empty).Trim();

					if (string.IsNullOrWhiteSpace(version))
						throw new XCPException("Invalid mod par comment!", ASAP2_KEYWORDS.MOD_PAR, @"ParseModPar");

					modpar = new ModPar(version);
					break;
				}
				else
					sb.AppendLine(value);
			}
			while (!reader.EndOfStream);

			// When the trigger line is the last line of the stream, no body is left, so the block
			// is rejected.
			if (reader.EndOfStream)
				throw new XCPException("Invalid Mod Par!", ASAP2_KEYWORDS.MOD_PAR, @"ParseModPar");

			if (modpar == null)
				throw new XCPException("Invalid Mod Par!", ASAP2_KEYWORDS.MOD_PAR, @"ParseModPar");

			// Read over the body of the datafile
			do
			{
				CheckCancellation(ref worker);

				ASAP2_KEYWORDS keyword;
				// The body ends at the next line whose keyword is MOD_PAR. If the stream runs out
				// first, the loop simply stops, and the partly filled modpar is still stored at
				// the end.
				if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.MOD_PAR)
					break;

				switch (keyword)
				{
					case ASAP2_KEYWORDS.VERSION:
						{
							// Text-valued entries are split with
							// SplitDelimitersIgnoreBetweenQuotes and must give exactly two tokens.
							// Every leading and trailing quote is then trimmed, so ECU "Engine"
							// stores Engine.
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid VERSION in MOD_PAR.", ASAP2_KEYWORDS.VERSION, @"ParseModPar");

							modpar.Version = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.EPK:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid EPK in MOD_PAR.", ASAP2_KEYWORDS.EPK, @"ParseModPar");

							modpar.EPK = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.SUPPLIER:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid SUPPLIER in MOD_PAR.", ASAP2_KEYWORDS.SUPPLIER, @"ParseModPar");

							modpar.Supplier = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.CUSTOMER:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid CUSTOMER in MOD_PAR.", ASAP2_KEYWORDS.CUSTOMER, @"ParseModPar");

							modpar.Customer = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.CUSTOMER_NO:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid CUSTOMER_NO in MOD_PAR.", ASAP2_KEYWORDS.CUSTOMER_NO, @"ParseModPar");

							modpar.CustomerNumber = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.USER:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid USER in MOD_PAR.", ASAP2_KEYWORDS.USER, @"ParseModPar");

							modpar.User = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.PHONE_NO:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid PHONE_NO in MOD_PAR.", ASAP2_KEYWORDS.PHONE_NO, @"ParseModPar");

							modpar.PhoneNumber = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.ECU:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid ECU in MOD_PAR.", ASAP2_KEYWORDS.ECU, @"ParseModPar");

							modpar.ECU = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.CPU_TYPE:
						{
							words = SplitDelimitersIgnoreBetweenQuotes(value, WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							if (words == null || words.Length != 2)
								throw new XCPException("Invalid CPU_TYPE in MOD_PAR.", ASAP2_KEYWORDS.CPU_TYPE, @"ParseModPar");

							modpar.CPU = words[1].TrimStart('"').TrimEnd('"');
							break;
						}
					case ASAP2_KEYWORDS.ADDR_EPK:
						{
							// Hex address
							words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							int address;
							// Numeric entries use a plain whitespace split, so the value must be a
							// single token that TryParseIntHexDec turns into an int.
							if (!(words != null && words.Length == 2) || !TryParseIntHexDec(words[1], out address))
								throw new XCPException("Invalid ADDR_EPK in MOD_PAR.", ASAP2_KEYWORDS.ADDR_EPK, @"ParseModPar");

							modpar.AddressEPK = address;
							break;
						}
					case ASAP2_KEYWORDS.NO_OF_INTERFACES:
						{
							words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							int nooint;
							if (!(words != null && words.Length == 2) || !TryParseIntHexDec(words[1], out nooint))
								throw new XCPException("Invalid NO_OF_INTERFACES in MOD_PAR.", ASAP2_KEYWORDS.NO_OF_INTERFACES, @"ParseModPar");

							modpar.NumberOfInterfaces = nooint;
							break;
						}
					case ASAP2_KEYWORDS.ECU_CALIBRATION_OFFSET:
						{
							words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							int calibrationoffset;
							if (!(words != null && words.Length == 2) || !TryParseIntHexDec(words[1], out calibrationoffset))
								throw new XCPException("Invalid ECU_CALIBRATION_OFFSET in MOD_PAR.", ASAP2_KEYWORDS.ECU_CALIBRATION_OFFSET, @"ParseModPar");

							modpar.ECUCalibrationOffset = calibrationoffset;
							break;
						}
					// CALIBRATION_METHOD and MEMORY_LAYOUT are accepted without reading anything.
					// Their inner lines come back to this loop one by one and are dispatched like
					// any other line.
					case ASAP2_KEYWORDS.CALIBRATION_METHOD:
						{
							break;
						}
					case ASAP2_KEYWORDS.MEMORY_LAYOUT:
						{
							break;
						}
					case ASAP2_KEYWORDS.MEMORY_SEGMENT:
						{
							MemorySegment memsegment;
							// ParseMemorySegment receives the shared reader and the begin line,
							// and each result is appended, so repeated MEMORY_SEGMENT blocks
							// accumulate in file order.
							ParseMemorySegment(value, ref reader, out memsegment, ref worker);

							modpar.MemorySegments.Add(memsegment);
							break;
						}
					case ASAP2_KEYWORDS.SYSTEM_CONSTANT:
						{
							words = value.Split(WHITESPACE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
							// A system constant needs exactly three whitespace-separated tokens:
							// keyword, name and value. A quoted name or value containing spaces
							// therefore splits into more tokens and is rejected. After quote
							// trimming both parts must be non-blank, so SYSTEM_CONSTANT "N" "4"
							// gives N and 4.
							if (words == null || words.Length != 3)
								throw new XCPException("Invalid SYSTEM_CONSTANT in MOD_PAR.", ASAP2_KEYWORDS.SYSTEM_CONSTANT, @"ParseModPar");

							var name = words[1].TrimStart('"').TrimEnd('"');
							var constant = words[2].TrimStart('"').TrimEnd('"');

							if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(constant))
								throw new XCPException("Invalid SYSTEM_CONSTANT in MOD_PAR.", ASAP2_KEYWORDS.SYSTEM_CONSTANT, @"ParseModPar");

							modpar.SystemConstants.Add(new SystemConstant(name, constant));
							break;
						}
				}

				value = reader.ReadLine();
				ClearComments(ref value);
			}
			while (!reader.EndOfStream);

			// The result is attached only after the body loop ends, so an exception anywhere above
			// leaves asapdevice.ModParameters unchanged.
			asapdevice.ModParameters = modpar;
		}

		/// <summary>
		/// This method parses a memory layout from the datafile.
		/// </summary>
		public static void ParseMemoryLayout(string value, ref StreamReader reader, out MemoryLayout? memLayout, ref BackgroundWorker worker)
		{
			// memLayout is cleared first so the out parameter is assigned even on the early
			// return. Blank input or a bare end tag reports no layout rather than throwing.
			memLayout = null;
			if (string.IsNullOrWhiteSpace(value) || IsEndTag(ref value))
				return;

			ClearComments(ref value);
			
			// Main body -> /begin MEMORY_LAYOUT << PrgType >> << mem_type >> ADDRESS addr SIZE m OFFSET o0 o1 o2 o3 o4
			string[] words;
			int address;
			int size;
			int off0, off1, off2, off3, off4;
			PROGRAM_TYPE pgm_type;

			// Seeding the buffer with a newline keeps the begin line as its own entry when the
			// collected text is later split on newlines.
			var sb = new StringBuilder(value + Environment.NewLine);

			do
			{
				value = reader.ReadLine();
				ClearComments(ref value);

				CheckCancellation(ref worker);

				ASAP2_KEYWORDS keyword;
				if (IsEndASAP2Keyword(ref value, ASAP2_KEYWORDS.MEMORY_LAYOUT) ||
					(GetASAP2Keyword(ref value, out keyword) && keyword != ASAP2_KEYWORDS.MEMORY_LAYOUT))
				{
					// Exactly eight lines are required. Line 0 holds the program type after the tag
					// and keyword, followed by the address, the size and five offsets.
					words = sb.ToString().Split(NEWLINE_DELIMITERS, StringSplitOptions.RemoveEmptyEntries);

					if (words == null || words.Length != 8)
						throw new XCPException("Invalid memory layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					// The program type is whatever follows the begin tag and keyword on the first
					// line. It must match a PROGRAM_TYPE member through Enum.TryParse, which is
					// case-sensitive here.
					value = words[0].Replace(A2L_BEGIN_TAG, string.Empty).Replace(@"MEMORY_LAYOUT", string.Empty).Trim();

					if (!Enum.TryParse(value, out pgm_type))
						throw new XCPException("Invalid memory layout program type!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[1].Trim(), out address))
						throw new XCPException("Invalid memory layout address!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[2].Trim(), out size))
						throw new XCPException("Invalid memory layout size!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[3].Trim(), out off0))
						throw new XCPException("Invalid memory layout offset (1)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[4].Trim(), out off1))
						throw new XCPException("Invalid memory layout offset (2)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[5].Trim(), out off2))
						throw new XCPException("Invalid memory layout offset (3)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[6].Trim(), out off3))
						throw new XCPException("Invalid memory layout offset (4)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					if (!TryParseIntHexDec(words[7].Trim(), out off4))
						throw new XCPException("Invalid memory layout offset (5)!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

					// Offsets are stored in file order, with the first parsed offset at index 0.
					memLayout = new MemoryLayout(pgm_type, address, size, new[] { off0,off1,off2,off3,off4 });
					break;
				}
				else
					sb.AppendLine(value);
			}
			while (!reader.EndOfStream);

			// As in the other parsers, a trigger line that is the last line of the stream leaves
			// nothing after it, so it throws.
			if (reader.EndOfStream)
				throw new XCPException("Invalid Memory Layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

			if (!memLayout.HasValue)
				throw new XCPException("Invalid Memory Layout!", ASAP2_KEYWORDS.MEMORY_LAYOUT, @"ParseMemoryLayout");

			// The remaining body only skips lines until one whose keyword is MEMORY_LAYOUT.
			// IF_DATA is recognized but its lines pass through as plain lines, so nothing read
			// here changes memLayout.
			do
			{
				CheckCancellation(ref worker);

				ASAP2_KEYWORDS keyword;
				if (GetASAP2Keyword(ref value, out keyword) && keyword == ASAP2_KEYWORDS.MEMORY_LAYOUT)
					break;

				switch (keyword)
				{
					case ASAP2_KEYWORDS.IF_DATA:
						{
							break;
						}
				}

				value = reader.ReadLine();
				ClearComments(ref value);
			}
			while (!reader.EndOfStream);
		}
		#endregion
	}
}
