/*
 * Packs and unpacks 29-bit extended CAN identifiers into J1939 fields: a 3-bit priority in bits
 * 26–28, the extended data page bit 25, the data page bit 24, the PDU format byte in bits 16–23,
 * the PDU specific byte in bits 8–15 and the source address in bits 0–7. Static helpers do the bit
 * work on raw ints. The constructors call them once and cache priority, PGN and both addresses, so
 * those properties just read fields. The page bits and PDU format are decoded again from the
 * stored identifier on each read.
 */
namespace ObdaFen.Protocols.J1939
{
	public struct J1939Identifier
	{
		#region Members
		public const int PRIORITY_MASK = 0x1C000000;
		public const int EXT_DATA_PAGE_MASK = 0x02000000;
		public const int DATA_PAGE_MASK = 0x01000000;
		/// <summary>
		/// Covers bits 8–25, so a decoded PGN includes both page bits and the PDU specific byte.
		/// </summary>
		public const int PGN_MASK = 0x03FFFF00;
		public const int PDU_FORMAT_MASK = 0x00FF0000;
		public const int PDU_SPECIFIC_MASK = 0x0000FF00;
		/// <summary>
		/// Same bits as PDU_SPECIFIC_MASK: in PDU1 identifiers that byte holds the destination
		/// address, in PDU2 a group extension.
		/// </summary>
		public const int DESTINATION_ADDR_MASK = 0x0000FF00;
		public const int SOURCE_ADDR_MASK = 0x000000FF;

		private int mIdentifier;
		private int mPriority;
		private int mPgn;
		private int mSourceAddress;
		private int mDestinationAddress;
		#endregion

		#region Static Methods
		public static bool IsPduFormat(int identifier, J1939PduFormat format)
		{
			int pduFormat = (identifier & PDU_FORMAT_MASK) >> 16;
			// The bounds come from the format's own min and max methods, and the test is inclusive
			// at both ends.
			return pduFormat <= format.PduFormatMaxValue() && pduFormat >= format.PduFormatMinValue();
		}

		public static J1939PduFormat GetPduFormat(int identifier)
		{
			// Any PDU format value outside the PDU1 range is reported as PDU2.
			if (IsPduFormat(identifier, J1939PduFormat.PDU1))
				return J1939PduFormat.PDU1;
			else
				return J1939PduFormat.PDU2;
		}

		public static int GetPgn(int identifier)
		{
			// There is no branch on PDU format, so for 0x18EA21F9 this returns 0xEA21, with the
			// destination byte included.
			return (identifier & PGN_MASK) >> 8;
		}

		public static int GetPriority(int identifier)
		{
			return (identifier & PRIORITY_MASK) >> 26;
		}

		public static int GetSourceAddress(int identifier)
		{
			return identifier & SOURCE_ADDR_MASK;
		}

		public static int GetDestinationAddress(int identifier)
		{
			return (identifier & PDU_SPECIFIC_MASK) >> 8;
		}

		public static bool GetExtendedDataPageBit(int identifier)
		{
			return (identifier & EXT_DATA_PAGE_MASK) != 0;
		}

		public static bool GetDataPageBit(int identifier)
		{
			return (identifier & DATA_PAGE_MASK) != 0;
		}

		public static int GetPduFormatValue(int identifier)
		{
			return (identifier & PDU_FORMAT_MASK) >> 16;
		}

		public static int CreateIdentifier(int priority, int pgn, int sourceAddress, bool extDataPage = false, bool dataPage = false)
		{
			// Only the low 16 bits of pgn are used; the page bits come from the two flags.
			// Priority 6, PGN 0xF004 and source 0x00 give 0x18000000 + 0xF00400 = 0x18F00400.
			return ((priority & 0x7) << 26) +
				(extDataPage ? EXT_DATA_PAGE_MASK : 0) + (dataPage ? DATA_PAGE_MASK : 0) +
				((pgn & 0xFFFF) << 8) + (sourceAddress & SOURCE_ADDR_MASK);
		}

		public static int CreateIdentifier(int priority, int pgn, int sourceAddress, int destinationAddress, bool extDataPage = false, bool dataPage = false)
		{
			// Keeps only the PDU format byte of pgn and puts the destination in bits 8–15:
			// priority 6, PGN 0xEA00, destination 0x21 and source 0xF9 give 0x18EA21F9.
			return ((priority & 0x7) << 26) +
				(extDataPage ? EXT_DATA_PAGE_MASK : 0) + (dataPage ? DATA_PAGE_MASK : 0) +
				((pgn & 0xFF00) << 8) + ((destinationAddress & SOURCE_ADDR_MASK) << 8) + (sourceAddress & SOURCE_ADDR_MASK);
		}

		public static bool IsPgnMatch(int pgn, int identifier)
		{
			// pgn must be in the form GetPgn returns, with page bits and bits 8–15 included, or
			// the comparison fails.
			return pgn == GetPgn(identifier);
		}
		#endregion

		#region Properties
		public int Identifier
		{ get { return mIdentifier; } }

		public int Priority
		{ get { return mPriority; } }

		public int Pgn
		{ get { return mPgn; } }

		public int SourceAddress
		{ get { return mSourceAddress; } }

		public int DestinationAddress
		{ get { return mDestinationAddress; } }
		#endregion

		#region Properties (Computed)
		public bool ExtendedDataPageBit
		{ get { return GetExtendedDataPageBit(mIdentifier); } }

		public bool DataPageBit
		{ get { return GetDataPageBit(mIdentifier); } }

		/// <summary>
		/// GroupExtension, PduSpecificValue and DestinationAddress all return the same cached bits
		/// 8–15 value; which meaning applies depends on PduFormat.
		/// </summary>
		public int GroupExtension
		{ get { return mDestinationAddress; } }

		public int PduFormatValue
		{ get { return GetPduFormatValue(mIdentifier); } }

		public int PduSpecificValue
		{ get { return mDestinationAddress; } }

		public J1939PduFormat PduFormat
		{ get { return GetPduFormat(mIdentifier); } }
		#endregion

		#region Methods
		/// <summary>
		/// Decodes each cached field once; a default-constructed struct holds zero in every field.
		/// </summary>
		public J1939Identifier(int identifier)
		{
			mIdentifier = identifier;
			mPriority = GetPriority(identifier);
			mPgn = GetPgn(identifier);
			mSourceAddress = GetSourceAddress(identifier);
			mDestinationAddress = GetDestinationAddress(identifier);
		}

		public J1939Identifier(int priority, int pgn, int sourceAddress, bool extDataPage = false, bool dataPage = false)
			: this(CreateIdentifier(priority, pgn, sourceAddress, extDataPage, dataPage)) { }

		public J1939Identifier(int priority, int pgn, int sourceAddress, int destinationAddress, bool extDataPage = false, bool dataPage = false)
			: this(CreateIdentifier(priority, pgn, sourceAddress, destinationAddress, extDataPage, dataPage)) { }

		public override string ToString()
		{
			// X5 fits the 18-bit PGN, and the last field is labelled GE for PDU2 and DA otherwise.
			if (IsPduFormat(Identifier, J1939PduFormat.PDU2))
				return $"0x{mIdentifier:X8}, P: {mPriority}, PGN: 0x{mPgn:X5}, SA: 0x{mSourceAddress:X2}, GE: 0x{mDestinationAddress:X2}";
			else
				return $"0x{mIdentifier:X8}, P: {mPriority}, PGN: 0x{mPgn:X5}, SA: 0x{mSourceAddress:X2}, DA: 0x{mDestinationAddress:X2}";
		}
		#endregion
	}
}
