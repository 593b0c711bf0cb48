/*
 * Supplies the checkable folder and parameter nodes, and the factories that DelimitedNameTree
 * calls to create them. Checking a folder pushes the same state down through every checkable
 * descendant. Unchecking any checkable descendant clears the folder's own flag, and the folder
 * then reports the change upward. Parameter leaves keep the IParameter that their factory was
 * given.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class CheckableFolderTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        TreeNode DelimitedNameTree.IParameterTreeNodeFactory.Build(string name, TreeNode parent)
        {
            return new CheckableFolderTreeNode(name, parent);
        }
    }

    internal class CheckableFolderTreeNode : FolderTreeNode, ICheckableTreeNode
    {
        private bool _isSelected;

        public CheckableFolderTreeNode(string name, TreeNode parent) : base(name, parent)
        {

        }

        public bool IsChecked
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Each child's setter repeats this step, so the new state reaches every nested
                // level. Each child also raises its own change, which returns to this node through
                // DescendantPropertyChanged.
                Nodes.Where(child => child is ICheckableTreeNode).ToList().ForEach(child => ((ICheckableTreeNode)child).IsChecked = value);
                SignalPropertyChanged(() => IsChecked);
            }
        }

        protected override void DescendantPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.DescendantPropertyChanged(sender, e);

            // Only an uncheck from below clears this folder. Checking children one by one never
            // sets it, so the folder stays unchecked even when all its children are checked.
            if (sender is ICheckableTreeNode && e.PropertyName.Equals("IsChecked") && ((ICheckableTreeNode)sender).IsChecked == false)
            {
                // Writes the field rather than the property so the uncheck is not pushed back down
                // to the siblings. The signal still travels upward, so outer folders clear as
                // well.
                _isSelected = false;
                SignalPropertyChanged(() => IsChecked);
            }
        }
    }

    internal class CheckableParameterTreeNode : TreeNode, ICheckableTreeNode
    {
        private bool _isSelected;

        public CheckableParameterTreeNode(String name, IParameter parameter, TreeNode parent) :
            base(name, parent)
        {
            Parameter = parameter;
        }

        public IParameter Parameter { get; private set; }

        public bool IsChecked
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SignalPropertyChanged(() => IsChecked);
            }
        }

        public override string ImageSource
        {
            get { return "/ToolKit;component/Images/BlueSquare.png"; }
        }
    }

    /// <summary>
    /// Every node this factory builds shares the one IParameter passed to the constructor, so
    /// callers create one factory per parameter.
    /// </summary>
    public class CheckableParameterTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        private readonly IParameter _parameter;

        public CheckableParameterTreeNodeFactory(IParameter parameter)
        {
            _parameter = parameter;
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            return new CheckableParameterTreeNode(name, _parameter, parent);
        }
    }
}
