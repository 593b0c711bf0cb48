/*
 * Structure definition variant that hands its members, tag index and builders to the base
 * unchanged and sets BitsInChar to 16.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.TICoff1
{
    /// <summary>
	/// Summary description for TICoff1StructureDefinition.
	/// </summary>
	internal class TICoff1StructureDefinition : StructureDefinition
	{
		public TICoff1StructureDefinition(ArrayList members, int tagIndex, Builder[] builders) : base(members, tagIndex, builders)
		{
		}

        public override int BitsInChar => 16;
    }
}
