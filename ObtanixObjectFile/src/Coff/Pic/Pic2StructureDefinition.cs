/*
 * Structure definition variant that passes members, tag index and builders to the base unchanged
 * and reports BitsInChar as 1.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Summary description for Pic2StructureDefinition.
	/// </summary>
	internal class Pic2StructureDefinition : StructureDefinition
	{
		public Pic2StructureDefinition(ArrayList members, int tagIndex, Builder[] builders) : base(members, tagIndex, builders)
		{
		}

        public override int BitsInChar => 1;
    }
}
