using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// This class represents a parameter node in a tree.
    /// </summary>
    internal class ParameterDescriptorTreeNode : TreeNode
    {
        public ParameterDescriptorTreeNode(string name, TreeNode parent, IParameterDescriptor parameterDescriptor) :
            base(name, parent)
        {
            ParameterDescriptor = parameterDescriptor;
        }

        #region Public Members

        /// <summary>
        /// Determines if the given criteria is a match to a parameter node and if so this node is selected and true is returned. If the critera was not a match false is returned.
        /// </summary>
        public override bool FilterUsingCriteria(string[] searchCriteria, int index)
        {
            // The search terms joined with "." must equal the full parameter name exactly, with
            // case counted. For example, {"A","B"} matches "A.B". The index does not affect this
            // match and is only passed on to the base class.
            String fullName = ParameterDescriptor.Name.ToString();
            if (fullName.Equals(String.Join(".", searchCriteria)))
            {
                // A match selects this node.
                IsSelected = true;
                return true;
            }
            else
            {
                return base.FilterUsingCriteria(searchCriteria, index);
            }
        }

        public IParameterDescriptor ParameterDescriptor { get; private set; }

        /// <summary>
        /// The icon is worked out again on each read, so it follows the descriptor's current data
        /// type.
        /// </summary>
        public override string ImageSource
        {
            get
            {
                return ParameterImageSource();
            }
        }

        #endregion

        #region Private Methods

        private string ParameterImageSource()
        {
            // The data type is checked only for ParameterDescriptor. Other descriptors are matched
            // by their own type, and anything not matched, including an unlisted data type, falls
            // back to the blue square.
            if (ParameterDescriptor is ParameterDescriptor)
            {
                ParameterDescriptor parameterDescriptor = (ParameterDescriptor)ParameterDescriptor;
                IDataTypeDescriptor dataTypeDescriptor = parameterDescriptor.DataTypeDescriptor;
                if (dataTypeDescriptor is BooleanDescriptor)
                {
                    return "/ToolKit;component/Images/Boolean.png";
                }
                else if (dataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    return "/ToolKit;component/Images/Enum.png";
                }
                else if (dataTypeDescriptor is ArrayDescriptor)
                {
                    return "/ToolKit;component/Images/Array1D.png";
                }
                else if (dataTypeDescriptor is StringDescriptor)
                {
                    return "/ToolKit;component/Images/String.png";
                }
                else if(dataTypeDescriptor is IntegerDescriptor || dataTypeDescriptor is FloatDescriptor || dataTypeDescriptor is FixedRealDescriptor)
                {
                    return "/ToolKit;component/Images/Number.png";
                }
                else if(dataTypeDescriptor is WgTimeDescriptor)
                {
                    // Every WgTime type other than DateTime gets the time span icon.
                    if(((WgTimeDescriptor)dataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
                    {
                        return "/ToolKit;component/Images/DateTime.png";
                    }
                    else
                    {
                        return "/ToolKit;component/Images/TimeSpan.png";
                    }
                }
            }
            else if (ParameterDescriptor is EventStatusDescriptor)
            {
                return "/ToolKit;component/Images/Bell.png";
            }
            else if (ParameterDescriptor is LogicManagerDescriptor)
            {
                return "/ToolKit;component/Images/LogicMgr.png";
            }
            else if (ParameterDescriptor is StructureParameterDescriptor)
            {
                return "/ToolKit;component/Images/Structure.png";
            }
            else if (ParameterDescriptor is FunctionDescriptor || ParameterDescriptor is MomentaryFunctionDescriptor)
            {
                return "/ToolKit;component/Images/Function.png";
            }
            else if (ParameterDescriptor is LookupTableDescriptor)
            {
                // Only an index count of exactly 2 gets the 2D table icon. Any other count gets
                // the 3D icon.
                if(((LookupTableDescriptor)ParameterDescriptor).IndexCount != 2)
                {
                    return "/ToolKit;component/Images/Table3D.png";
                }
                else
                {
                    return "/ToolKit;component/Images/Table2D.png";
                }
            }

            return "/ToolKit;component/Images/BlueSquare.png";
        }
        #endregion
    }

    /// <summary>
    /// This class create a parameter node from a descriptor and a name.
    /// </summary>
    internal class ParameterDescriptorTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        /// <summary>
        /// Every node this factory builds shares the one descriptor passed in here.
        /// </summary>
        public ParameterDescriptorTreeNodeFactory(IParameterDescriptor parameterDescriptor)
        {
            _parameterDescriptor = parameterDescriptor;
        }

        #region Implementation of IParameterTreeNodeFactory

        public TreeNode Build(string name, TreeNode parent)
        {
            return new ParameterDescriptorTreeNode(name, parent, _parameterDescriptor);
        }

        #endregion

        #region Member Variables
        private IParameterDescriptor _parameterDescriptor;
        #endregion
    }
}
