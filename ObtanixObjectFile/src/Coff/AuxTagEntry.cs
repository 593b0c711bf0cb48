namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
    /// A COFF class representing an auxillary entry that contains "tag" information.
	/// </summary>
    public class AuxTagEntry : SymbolAuxEntry
    {
        /// <summary>
        /// Unused constructor for streams.
        /// </summary>
        public AuxTagEntry() { }
        /// <summary>
        /// Construct the class from an auxillary entry.
        /// </summary>
        /// <param name="auxEntryStream">The stream to build the class from.</param>
        public AuxTagEntry(byte[] auxEntryStream): base(auxEntryStream) { }
        
        #region Properties
        /// <summary>
        /// An index referring to the tag.
        /// </summary>
        public int TagIndex
        {
            get
            {
                // The tag index is the 32-bit value at the start of the auxiliary entry.
                return SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 0);
            }
        }
        #endregion
    }
}
