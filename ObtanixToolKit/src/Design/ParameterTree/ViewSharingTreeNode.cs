/*
 * Top-level sharing-tree node for a view, labelled with the view's name. Its AllowShare asks the
 * view whether the shared node may be shared into it.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class ViewSharingTreeNode : SharingTreeNode
    {
        private BaseView _view;
        public ViewSharingTreeNode(BaseView view, Node sharedNode) :
            base(view.Name.ToString(), view, sharedNode)
        {
            _view = view;
        }
        
        public override bool AllowShare
        {
            get { return _view.AllowShare(SharedNode); }
        }
    }
}
