/*
 * Feeds each symbol to its current TypeBuilderState and keeps whatever state that returns,
 * starting by waiting for an enum tag.
 */
namespace Obtanix.ObjectFile.Coff
{
	class EnumDefinitionBuilder:Builder
	{
		
		private TypeBuilderState _currentState;

        public EnumDefinitionBuilder(EnumInstanceBuilder builder)
		{
			_currentState = new WaitingForEnumTag(builder);
		}

        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			_currentState = _currentState.Build(entry, listener);
		}
	}
}
