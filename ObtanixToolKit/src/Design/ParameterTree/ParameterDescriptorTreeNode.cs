/*
 * A tree node that stands for one parameter descriptor. It picks an icon from the descriptor's
 * data type or kind, and it is selected when a search names its full dotted parameter name. It
 * also builds toolbox items: it takes the first of the view's device applications whose visible
 * parameters include the descriptor, and makes one item for each control that can display the
 * parameter, with the default control first. Structures are handled recursively: the default row
 * control of each field is collected into a structure panel. A factory creates these nodes for the
 * name tree, and every node it builds shares the one descriptor it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.Structure;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// This class represents a parameter node in a tree.
    /// </summary>
    internal class ParameterDescriptorTreeNode : TreeNode, ITreeNode
    {
        /// <summary>
        /// The base node receives the name and parent it is given; the descriptor is stored
        /// unchanged for the icon, search and toolbox logic.
        /// </summary>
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
            // The whole criteria array is joined, whatever the index is. For example,
            // ["Motor","Speed"] becomes "Motor.Speed" and selects this node only if the
            // descriptor's name string is exactly that. Any other criteria fall through to the
            // base matching with the same index.
            String fullName = ParameterDescriptor.Name.ToString();
            if (fullName.Equals(String.Join(".", searchCriteria)))
            {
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
        /// Recomputed on each read from the fixed descriptor, using the type tests in
        /// ParameterImageSource.
        /// </summary>
        public override string ImageSource
        {
            get
            {
                return ParameterImageSource();
            }
        }

        public ToolKitToolboxItem CreateDefaultToolboxItem(ToolDocument toolDocument, BaseView view, IServiceProvider serviceProvider)
        {
            // The default is the first control ControlDescriptors yields, so the order of the
            // yield statements decides it; the result is null when no control can show the
            // parameter.
            return CreateToolboxItems(view, serviceProvider).FirstOrDefault();
        }

        public ToolKitToolboxItem[] CreateToolboxItems(ToolDocument toolDocument, BaseView view, IServiceProvider serviceProvider)
        {
            // The lazy sequence is turned into an array; the array is empty for a descriptor that
            // no control shows.
            return CreateToolboxItems(view, serviceProvider).ToArray();
        }

        /// <summary>
        /// The controls that can show a parameter, its default control first; none for a descriptor no control shows.
        /// </summary>
        private static IEnumerable<IControlDescriptor> ControlDescriptors(IParameterDescriptor descriptor, ToolParameterName name, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            // A descriptor that is not a ParameterDescriptor has a null data type, so it fails
            // every data-type test and reaches the descriptor-kind tests below. A
            // ParameterDescriptor whose data type matches never reaches them.
            var parameterDescriptor = descriptor as ParameterDescriptor;
            IDataTypeDescriptor dataType = parameterDescriptor == null ? null : parameterDescriptor.DataTypeDescriptor;
            if (dataType is BooleanDescriptor)
            {
                // For a Boolean the check box comes first, so it is the default control; the other
                // four follow as alternatives.
                yield return new CheckBoxViewDescriptor(name);
                yield return new LedViewDescriptor(name);
                yield return new ToggleButtonDescriptor(name);
                yield return new SwitchableImageDescriptor(name, parameterDescriptor);
                yield return new SwitchablePanelViewDescriptor(name, parameterDescriptor);
            }
            else if (dataType is EnumeratedIntegerDescriptor)
            {
                yield return new EnumerationRowDescriptor(name, parameterDescriptor);
                yield return new EnumerationViewDescriptor(name, parameterDescriptor);
                yield return new SwitchableImageDescriptor(name, parameterDescriptor);
                yield return new SwitchablePanelViewDescriptor(name, parameterDescriptor);
            }
            else if (dataType is IntegerDescriptor || dataType is FloatDescriptor || dataType is FixedRealDescriptor)
            {
                yield return new TextRowDescriptor(name, parameterDescriptor, descriptorProvider);
                yield return new NumericViewDescriptor(name, parameterDescriptor, descriptorProvider);
                yield return new RoundGaugePanelDescriptor(name, parameterDescriptor, descriptorProvider);
                yield return new BarChartDescriptor(name, parameterDescriptor, descriptorProvider);
                // The trend chart takes its data log provider from the service provider by type,
                // cast directly to that type.
                yield return new TrendChartDescriptor(name, parameterDescriptor, (Tool.Trending.DataLogging.DataLogProvider)serviceProvider.GetService(typeof(Tool.Trending.DataLogging.DataLogProvider)), descriptorProvider);
            }
            else if (dataType is StringDescriptor)
                yield return new StringViewDescriptor(name);
            else if (dataType is WgTimeDescriptor)
                yield return new DateTimeViewDescriptor(name, parameterDescriptor);
            else if (dataType is ArrayDescriptor)
                yield return new Array1DDescriptor(name, parameterDescriptor);
            else if (descriptor is LookupTableDescriptor)
                yield return ((LookupTableDescriptor)descriptor).IndexCount == 1
                    ? (IControlDescriptor)new LookupTable2DDescriptor(name, (LookupTableDescriptor)descriptor)
                    : new LookupTable3DDescriptor(name, (LookupTableDescriptor)descriptor);
            else if (descriptor is EventStatusDescriptor)
                yield return new EventStatusControlDescriptor(name, (EventStatusDescriptor)descriptor);
            else if (descriptor is LogicManagerDescriptor)
                yield return new LogicManagerControlDescriptor(name, (LogicManagerDescriptor)descriptor);
            else if (descriptor is MomentaryFunctionDescriptor)
                yield return new MomentaryButtonDescriptor(name);
            else if (descriptor is FunctionDescriptor)
                yield return new FunctionButtonDescriptor(name, (FunctionDescriptor)descriptor);
            else if (descriptor is StructureParameterDescriptor)
                // A structure is a panel of its fields' rows.
                yield return new StructureControlDescriptor(name, ((StructureParameterDescriptor)descriptor).FieldParameterDescriptors
                    .Select(field => ControlDescriptors(field, new ToolParameterName(name.DeviceName, field.Name), descriptorProvider, serviceProvider).FirstOrDefault())
                    .Where(ToolDocument.IsRowDescriptor).ToArray());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One toolbox item per control of ControlDescriptors, for the parameter of the view's device whose SID holds it.
        /// </summary>
        private IEnumerable<ToolKitToolboxItem> CreateToolboxItems(BaseView view, IServiceProvider serviceProvider)
        {
            // The parameter belongs to the first device application whose visible parameters
            // contain this exact descriptor; when none contains it, the device name is left null.
            DesignedDeviceApplication device = view.DeviceApplications.FirstOrDefault(d => d.VisibleParameters.Contains(ParameterDescriptor));
            var name = new ToolParameterName(device == null ? null : device.Name, ParameterDescriptor.Name);
            // A single map entry from the composed name to the descriptor, shared by every item
            // created below.
            var parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor> { { name, ParameterDescriptor } };
            var presentationFactory = (PresentationFactory)serviceProvider.GetService(typeof(PresentationFactory));
            // The sequence is lazy and is rebuilt on each enumeration. Each toolbox item wraps
            // exactly one control descriptor, in the order ControlDescriptors yields them.
            return ControlDescriptors(ParameterDescriptor, name, view.DeviceApplications, serviceProvider)
                .Select(controlDescriptor => new ToolKitToolboxItem(new[] { controlDescriptor }, parameterDescriptors, view.DeviceApplications, presentationFactory));
        }

        /// <summary>
        /// Data-type tests apply only to ParameterDescriptor; other kinds are tested by type. A
        /// WgTime of type DateTime gets the DateTime icon and any other WgTime type gets TimeSpan.
        /// A lookup table with an IndexCount of 2 gets Table2D and any other count gets Table3D.
        /// Function and momentary function share an icon.
        /// </summary>
        private string ParameterImageSource()
        {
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
                if(((LookupTableDescriptor)ParameterDescriptor).IndexCount != 2)
                {
                    return "/ToolKit;component/Images/Table3D.png";
                }
                else
                {
                    return "/ToolKit;component/Images/Table2D.png";
                }
            }

            // Fallback for a ParameterDescriptor whose data type matched none of the tests above,
            // or for a descriptor of any other kind.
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
        /// Holds one descriptor; each Build call wraps that same descriptor in a new node.
        /// </summary>
        public ParameterDescriptorTreeNodeFactory(IParameterDescriptor parameterDescriptor)
        {
            _parameterDescriptor = parameterDescriptor;
        }

        #region Implementation of IParameterTreeNodeFactory

        public TreeNode Build(string name, TreeNode parent)
        {
            // The name and parent come from the tree builder's call; only the descriptor is fixed
            // by this factory.
            return new ParameterDescriptorTreeNode(name, parent, _parameterDescriptor);
        }

        #endregion

        #region Member Variables
        private IParameterDescriptor _parameterDescriptor;
        #endregion
    }
}
