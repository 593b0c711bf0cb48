/*
 * Sends the save command without arguments; the reply carries only a result code.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class SaveValues : Request
    {
        public SaveValues(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return SaveValuesId; } }
    }
}
