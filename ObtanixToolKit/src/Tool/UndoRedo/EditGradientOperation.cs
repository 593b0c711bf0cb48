/*
 * Edit operation for a gradient property whose history label says whether colours, type or both
 * changed.
 */
using System;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditGradientOperation : EditOperation<SerializableGradient>
    {
        /// <summary>
        /// Own copy of the old gradient, since the base keeps its old value private.
        /// </summary>
        private SerializableGradient _oldValue;
        public EditGradientOperation(Node node, string propertyName, SerializableGradient oldValue, SerializableGradient newValue)
            : base(node, propertyName, oldValue, newValue)
        {
            _oldValue = oldValue;
        }

        public override string ToString()
        {
            // The label starts as a type change. A differing primary or secondary colour makes it
            // a colour change, with " and type" appended when the runtime class also differs. The
            // old gradient appears through its ToString.
            string message = string.Format("Change {0} {1} type", PropertyName, _oldValue);
            if (!_oldValue.PrimaryColor.Equals(NewValue.PrimaryColor) ||
                !_oldValue.SecondaryColor.Equals(NewValue.SecondaryColor))
            {
                message = string.Format("Change {0} {1} color", PropertyName, _oldValue);
                if (_oldValue.GetType() != NewValue.GetType())
                {
                    message = message + " and type";
                }
            }
            return message;
        }
    }
}
