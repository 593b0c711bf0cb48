using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// Designer for the LogicManager control: offers its parameter name and sharing as smart-tag actions.
    /// </summary>
    internal class LogicManagerDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new LogicManagerActionList(Component));
                }
                return _actionLists;
            }
        }

        private class LogicManagerActionList : ParameterNameShareableDesignerActionList
        {
            private readonly LogicManager _logicManager;

            public LogicManagerActionList(IComponent component) : base(component)
            {
                _logicManager = component as LogicManager;
            }

            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get { return _logicManager.ParameterName; }
                set { _logicManager.ParameterName = value; }
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                items.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
                return items;
            }
        }
    }
}
