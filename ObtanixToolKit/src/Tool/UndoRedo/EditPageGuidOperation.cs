/*
 * Page identifier edit whose history label is just "Change Page", without the Guid values.
 */
using System;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditPageGuidOperation : EditOperation<Guid>
    {
        public EditPageGuidOperation(Node node, string propertyName, Guid oldValue, Guid newValue) :
            base(node, propertyName, oldValue, newValue) { }

        public override string ToString()
        {
            return "Change Page";
        }
    }
}
