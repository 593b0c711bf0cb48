/*
 * Converts a raw storage class byte from the symbol table into the compact code held in
 * StorageClass.
 */
namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Summary description for PicSymbolStorageClass.
	/// </summary>
	public class PicSymbolStorageClass : SymbolStorageClass
	{
		public PicSymbolStorageClass(byte rawValue) : base(rawValue)
		{
            char enumValue;
            // Recognised raw values get codes 0 to 9 in the order listed: 0 gives 0, 15 gives 1,
            // 102 gives 2, 2 gives 3, and 18 gives 9.
            switch (rawValue)
            {
                case 0:
                    enumValue = '\0';
                    break;
                case 15:
                    enumValue = '\u0001';
                    break;
                case 102:
                    enumValue = '\u0002';
                    break;
                case 2:
                    enumValue = '\u0003';
                    break;
                case 103:
                    enumValue = '\u0004';
                    break;
                case 16:
                    enumValue = '\u0005';
                    break;
                case 8:
                    enumValue = '\u0006';
                    break;
                case 3:
                    enumValue = '\u0007';
                    break;
                case 10:
                    enumValue = '\u0008';
                    break;
                case 18:
                    enumValue = '\t';
                    break;
                default:
                    // Every byte not listed above maps to the character 'd', so unknown classes do
                    // not throw.
                    enumValue = 'd';
                    break;
            }
            StorageClass = enumValue;
        }
    }
}
