/*
 * Generic edit operation labelled only "Change" plus the property name, without the old and new
 * values.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class NoValueMsgEditOperation<T> : EditOperation<T>
    {
        public NoValueMsgEditOperation(Node node, string propertyName, T oldValue, T newValue) :
            base(node, propertyName, oldValue, newValue) { }

        public override string ToString()
        {
            return string.Format("Change {0}", PropertyName);
        }
    }
}
