/*
 * Removes every table on the device; no arguments are sent and only the result code is read.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class DestroyAllTables : Request
    {
        public DestroyAllTables(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return DestroyAllTablesId; } }
    }
}
