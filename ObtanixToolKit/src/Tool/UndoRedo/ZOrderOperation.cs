/*
 * Records moving a child node to another position among its siblings. Undo and Redo move it to the
 * old or new index. ToString names the move, treating a higher index as further back.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class ZOrderOperation : IChangeOperation
    {
        private readonly Node _parentNode;
        private readonly Node _node;
        private readonly int _oldIndex;
        private readonly int _newIndex;

        public ZOrderOperation(Node parentNode, Node node, int oldIndex, int newIndex)
        {
            _parentNode = parentNode;
            _node = node;
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        public void Undo()
        {
            _parentNode.MoveChild(_node, _oldIndex);
        }

        public void Redo()
        {
            _parentNode.MoveChild(_node, _newIndex);
        }

        /// <summary>
        /// For example, 2 to 3 gives "Send Backwards", 0 to 4 "Send to Back", 3 to 2 "Bring
        /// Forward" and 5 to 0 "Bring to Front"; equal indices also give "Bring to Front".
        /// </summary>
        public override string ToString()
        {
            string message = "Send to Back";
            if (_oldIndex < _newIndex && (_newIndex - _oldIndex) == 1)
            {
                message = "Send Backwards";
            }
            else if (_newIndex <= _oldIndex)
            {
                if (_oldIndex - _newIndex == 1)
                {
                    message = "Bring Forward";
                }
                else
                {
                    message = "Bring to Front";
                }
            }
            return message;
        }
    }
}
