/*
 * Groups several change operations into one history entry under a given name. Redo replays them in
 * the order they were aggregated, and Undo reverts them in reverse order.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class AggregateOperation : IChangeOperation
    {
        private readonly string _name;
        private List<IChangeOperation> _operations = new List<IChangeOperation>();
        public AggregateOperation(string name)
        {
            _name = name;
        }
        /// <summary>
        /// Linq Last throws on an empty list, so at least one operation must have been aggregated;
        /// ChangeHistory adds one right after creating an aggregate.
        /// </summary>
        public IChangeOperation LastOperation { get { return _operations.Last(); } }

        public void Aggregate(IChangeOperation operation)
        {
            _operations.Add(operation);
        }

        public void Redo()
        {
            foreach (IChangeOperation operation in _operations)
            {
                operation.Redo();
            }
        }

        public void Undo()
        {
            // ToArray makes Reverse bind to Enumerable.Reverse, which yields a reversed sequence
            // without reordering the list; operations A, B, C are undone as C, B, A.
            foreach (IChangeOperation operation in _operations.ToArray().Reverse())
            {
                operation.Undo();
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
