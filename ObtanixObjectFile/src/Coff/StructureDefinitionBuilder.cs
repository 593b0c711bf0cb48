/*
 * Runs the struct-definition state machine: each symbol goes to the current TypeBuilderState,
 * whose return value becomes the next state, starting by waiting for a struct tag.
 */
using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;
using Obtanix.ObjectFile.Coff.Pic;

namespace Obtanix.ObjectFile.Coff
{
	class StructureDefinitionBuilder:Builder
	{
		
        private TypeBuilderState _currentState;

        public StructureDefinitionBuilder(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
		{
            _currentState = new WaitingForStructTag(header, builder, builders);
        }

        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			_currentState = _currentState.Build(entry, listener);
		}
	}
}
