using System.Collections.Generic;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// This class represents a node in a tree of the controls and their parameters that will be displayed to the user when they open the Settings Editor Implementation in a container.
    /// </summary>
    public class GenericSettingsTreeNode : FolderTreeNode
    {
        private IList<IParameterDescriptor> _parameterDescriptors = new List<IParameterDescriptor>();

        public GenericSettingsTreeNode(string rootName, TreeNode parent) : base(rootName, parent)
        {
        }
        
        public IList<IParameterDescriptor> ParameterDescriptors 
        {
            get
            {
                return _parameterDescriptors;
            }
            private set
            {
                _parameterDescriptors = value;
                SignalPropertyChanged(() => ParameterDescriptors);
            }
        }

        /// <summary>
        /// Determines the type of the IParameter passed in and extracts it's IParameterDescriptor from it to later be displayed in the view
        /// </summary>
        /// <param name="parameter">The IParameter from which you want to extract an IParameterDescriptor</param>
        public void AddParameterDescriptor(IParameter parameter)
        {
            // The first four types are checked in order. Anything else is cast to
            // StructureParameter, so another type throws InvalidCastException, and a null
            // parameter throws when Descriptor is read.
            IParameterDescriptor parameterDescriptor;
            if (parameter is IBasicParameter)
            {
                parameterDescriptor = ((IBasicParameter)parameter).Descriptor;
            }
            else if (parameter is IArrayParameter)
            {
                parameterDescriptor = ((IArrayParameter)parameter).Descriptor;
            }
            else if (parameter is LookupTableParameter)
            {
                parameterDescriptor = ((LookupTableParameter)parameter).Descriptor;
            }
            else if (parameter is LogicManagerParameter)
            {
                parameterDescriptor = ((LogicManagerParameter)parameter).Descriptor;
            }
            else
            {
                parameterDescriptor = ((StructureParameter)parameter).Descriptor;
            }

            // The list is a plain List, so adding to it raises no change notification. Only
            // replacing the whole list through the setter does.
            ParameterDescriptors.Add(parameterDescriptor);
        }
    }
}
