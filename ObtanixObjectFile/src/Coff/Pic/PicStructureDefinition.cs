/*
 * Structure definition variant that hands members, tag index and builders to the base and sets
 * BitsInChar to 1.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Summary description for PicStructureDefinition.
	/// </summary>
	internal class PicStructureDefinition : StructureDefinition
	{
		public PicStructureDefinition(ArrayList members, int tagIndex, Builder[] builders) : base(members, tagIndex, builders)
		{
		}

        public override int BitsInChar => 1;
    }
}
