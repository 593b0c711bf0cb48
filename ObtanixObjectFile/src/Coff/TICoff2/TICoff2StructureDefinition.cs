/*
 * Structure definition variant that forwards members, tag index and builders to the base and gives
 * BitsInChar as 16.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.TICoff2
{
	/// <summary>
	/// Summary description for TICoff2StructureDefinition.
	/// </summary>
	internal class TICoff2StructureDefinition : StructureDefinition
	{
		public TICoff2StructureDefinition(ArrayList members, int tagIndex, Builder[] builders) : base(members, tagIndex, builders)
		{
		}

        public override int BitsInChar => 16;
    }
}
