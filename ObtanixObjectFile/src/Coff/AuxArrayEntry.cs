namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
    /// A COFF class representing an auxillary entry that contains array information.
	/// </summary>
    public class AuxArrayEntry : SymbolAuxEntry
    {
        /// <summary>
        /// Unused constructor for streams.
        /// </summary>
        public AuxArrayEntry() { }
        /// <summary>
        /// Construct the class from an auxillary entry.
        /// </summary>
        /// <param name="auxEntryStream">The stream to build the class from.</param>
        public AuxArrayEntry(byte[] auxEntryStream): base(auxEntryStream) { }
 
        #region Properties
        /// <summary>
        /// The number of dimensions for the array defined by this auxillary entry.
        /// </summary>
        public int ArrayDimensionCount
        {
			get
			{
				// Counts dimensions until the first zero or negative value, up to 4. For example,
				// the values 3, 5, 0 give 2 dimensions.
				int arrayDims = 0, dimVal;
				do
				{
					dimVal = GetArrayDimension(arrayDims + 1);
					if (dimVal > 0)
					{
						++arrayDims;
					}
				} while (dimVal > 0);
				return arrayDims;
			}
        }
        /// <summary>
        /// A list of the dimensions for the array defined by this auxillary entry.
        /// </summary>
        public int[] ArrayDimensions
        {
			get
			{
				int[] dimList = new int[ArrayDimensionCount];
				for (int i = 0; i < dimList.Length; ++i)
				{
					dimList[i] = GetArrayDimension(i + 1);
				}
				return dimList;
			}
        }
        /// <summary>
		/// The total size of the array defined by this auxillary entry.
        /// </summary>
        public short ArraySize
        {
            get
            {
                // The total size is a 16-bit value at byte offset 6 of the auxiliary entry.
                return SymbolTableEntryInputStream.ExtractInt16(_auxEntryStream, 6);
            }
        }

		/// <summary>
		/// Get the dimension of the array defined by this auxillary entry.
		/// </summary>
		/// <param name="dimNum">The index of the dimension to get, from 1 to 4 inclusive.</param>
		/// <returns>The requested dimension.</returns>
        public short GetArrayDimension(int dimNum)
        {
			// Any index outside 1 to 4 returns 0, which ends the count in ArrayDimensionCount.
			if (dimNum <= 0 || dimNum > 4)
			{
				return 0;
			}
            // The dimensions are 16-bit values starting at byte 8, so dimension 3 is at offset 12.
            return SymbolTableEntryInputStream.ExtractInt16(_auxEntryStream, 8 + 2 * (dimNum - 1));
        }
        #endregion

    }
}
