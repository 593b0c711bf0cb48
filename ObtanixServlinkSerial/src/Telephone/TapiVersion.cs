namespace Obtanix.Servlink.Telephone
{
	// ReSharper disable once InconsistentNaming
    public enum TapiVersion
    {
        /// <summary>
        /// Each version packs major.minor as 0xMMMMmmmm. For example, 0x00020001 is 2.1.
        /// </summary>
        V20 = 0x00020000, // TAPIVERSION 2.0 
        V21 = 0x00020001, // TAPIVERSION 2.1 
		V30 = 0x00030000, // TAPIVERSION 3.0
		V31 = 0x00030001, // TAPIVERSION 3.1
    }
}
