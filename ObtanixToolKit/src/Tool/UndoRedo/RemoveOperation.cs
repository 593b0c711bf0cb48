/*
 * Records the removal of a child node. Undo reinserts it into its parent at the stored index, and
 * Redo removes it again. ToString gives "Remove component" or the supplied message.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class RemoveOperation : IChangeOperation
    {
        private readonly Node _parentNode;
        private readonly Node _nodeRemoved;
        private readonly int _index;
        private readonly string _message = "Remove component";

        public RemoveOperation(Node parentNode, Node nodeRemoved, int index)
        {
            _parentNode = parentNode;
            _nodeRemoved = nodeRemoved;
            _index = index;
        }

        public RemoveOperation(string message, Node parentNode, Node nodeRemoved, int index)
            : this(parentNode, nodeRemoved, index)
        {
            _message = message;
        }

        public void Undo()
        {
            // The index must be the child's position before removal, so the node returns to its
            // old place among its siblings.
            _parentNode.InsertChild(_nodeRemoved, _index);
        }

        public void Redo()
        {
            _parentNode.RemoveChild(_nodeRemoved);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
