/*
 * Records the insertion of a child node. Undo removes the child from its parent, and Redo inserts
 * it again at the stored index. ToString gives the history label, "Add component" unless a message
 * is passed.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class AddOperation : IChangeOperation
    {
        private readonly Node _parentNode;
        private readonly Node _nodeAdded;
        private readonly int _index;
        private readonly string _message = "Add component";

        public AddOperation(Node parentNode, Node nodeAdded, int index)
        {
            _parentNode = parentNode;
            _nodeAdded = nodeAdded;
            _index = index;
        }

        public AddOperation(string message, Node parentNode, Node nodeAdded, int index) :
            this(parentNode, nodeAdded, index)
        {
            _message = message;
        }

        public void Undo()
        {
            _parentNode.RemoveChild(_nodeAdded);
        }

        public void Redo()
        {
            // Reinserts at the original index, so redo depends on the siblings being as they were
            // when the node was first added.
            _parentNode.InsertChild(_nodeAdded, _index);
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
