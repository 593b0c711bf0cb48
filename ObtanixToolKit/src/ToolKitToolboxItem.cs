/*
 * Provides a designer toolbox entry that builds controls from a fixed array of IControlDescriptor
 * objects through a PresentationFactory. The built controls are added to the host's container. Row
 * descriptors are gathered into a new ParameterGroup only when ControlDesigner was assigned before
 * creation, and CreateComponentsCore clears that assignment after every call. The copy constructor
 * deep-copies the descriptors and shares the factory and descriptor provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Landscape;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit
{
    [Serializable()]
    public class ToolKitToolboxItem : ToolboxItem
    {
        private ParentControlDesigner _controlDesigner;
        private readonly PresentationFactory _presentationFactory;
        private readonly IControlDescriptor[] _controlDescriptors;
        private readonly Dictionary<ToolParameterName, IParameterDescriptor> _parameterDescriptors;
        private IDescriptorProvider _descriptorProvider;

        public ToolKitToolboxItem(IControlDescriptor[] controlDescriptors, 
                                  Dictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, IDescriptorProvider descriptorProvider,
                                  PresentationFactory presentationFactory)
        {
            _controlDescriptors = controlDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _descriptorProvider = descriptorProvider;
            _presentationFactory = presentationFactory;

            SetTypeName();
        }

        public ToolKitToolboxItem(ToolKitToolboxItem other)
        {
            // Deep copies mean the two items never share descriptor objects; _controlDesigner is
            // not carried over.
            _controlDescriptors = new IControlDescriptor[other._controlDescriptors.Length];
            for (int i = 0; i < other._controlDescriptors.Length; i++)
            {
                _controlDescriptors[i] = other._controlDescriptors[i].DeepCopy();
            }
            
            if (other._parameterDescriptors != null)
            {
                // A new dictionary holding the same key and value references: entries are
                // independent, but the IParameterDescriptor objects are shared.
                _parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>(other._parameterDescriptors);
            }

            _descriptorProvider = other._descriptorProvider;
            _presentationFactory = other._presentationFactory;

            TypeName = other.TypeName;
        }

        /// <summary>
        /// With exactly one descriptor, TypeName becomes that descriptor's runtime type name;
        /// otherwise the base value is left unchanged.
        /// </summary>
        private void SetTypeName()
        {
            if (_controlDescriptors.Length == 1)
            {
                TypeName = _controlDescriptors[0].GetType().ToString();
            }
        }

        public ParentControlDesigner ControlDesigner
        {
            get { return _controlDesigner; }
            set { _controlDesigner = value; }
        }

        public Dictionary<ToolParameterName, IParameterDescriptor> ParameterDescriptors
        {
            get { return _parameterDescriptors; }
        }

        public IDescriptorProvider DescriptorProvider
        {
            get { return _descriptorProvider; }
        }

        /// <summary>
        /// True for an empty array, since no descriptor fails the row test.
        /// </summary>
        public bool ContainsOnlyRows
        {
            get
            {
                foreach (var controlDescriptor in _controlDescriptors)
                {
                    if (!ToolDocument.IsRowDescriptor(controlDescriptor))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        protected override IComponent[] CreateComponentsCore(IDesignerHost host)
        {
            var components = new List<IComponent>();

            // Both sequences are lazy and re-run the row test each time they are enumerated;
            // Contains compares with default equality.
            var rowControlDescriptors = _controlDescriptors.Where(controlDescriptor => ToolDocument.IsRowDescriptor(controlDescriptor));
            var controlDescriptors = _controlDescriptors.Where(controlDescriptor => !rowControlDescriptors.Contains(controlDescriptor));

            // Example: rows A and B plus label C, with host and designer set, give components
            // [group, C], with A and B placed in the group; without a designer the result is [A,
            // B, C].
            if (rowControlDescriptors.Count() > 0)
            {
                if (host == null || _controlDesigner == null)
                {
                    controlDescriptors = _controlDescriptors;
                }
                else
                {
                    var parameterGroup = CreateGroup(host);
                    components.Add(parameterGroup);

                    foreach (var controlDescriptor in rowControlDescriptors)
                    {
                        parameterGroup.AddControl(AddControl(host, controlDescriptor));
                    }
                }
            }

            foreach (var controlDescriptor in controlDescriptors)
            {
                components.Add(AddControl(host, controlDescriptor));
            }

            // Cleared here, so the next drop groups rows only if ControlDesigner is assigned
            // again.
            _controlDesigner = null;

            return components.ToArray();
        }

        /// <summary>
        /// Builds every descriptor as a separate control, with no row grouping and no use of
        /// ControlDesigner.
        /// </summary>
        public Control[] CreateControls(IDesignerHost host)
        {
            var controls = new List<Control>();

            foreach (var controlDescriptor in _controlDescriptors)
            {
                controls.Add(AddControl(host, controlDescriptor));
            }

            return controls.ToArray();
        }

        /// <summary>
        /// Passes the stored descriptor itself to BuildView, not a copy; the container must also be
        /// an IServiceProvider for the factory.
        /// </summary>
        private Control AddControl(IDesignerHost host, IControlDescriptor controlDescriptor)
        {
            if (!(host.Container is IServiceProvider))
            {
                throw new ApplicationException("Unable to add control to container that is not a ServiceProvider");
            }

            var serviceProvider = host.Container as IServiceProvider;

            var control = _presentationFactory.BuildView(controlDescriptor, serviceProvider, true);
            host.Container.Add(control);

            return control;
        }

        /// <summary>
        /// Builds a new empty ParameterGroupDescriptor per call and adds its view to the container
        /// before any rows are attached.
        /// </summary>
        private ParameterGroup CreateGroup(IDesignerHost host)
        {
            if (!(host.Container is IServiceProvider))
            {
                throw new ApplicationException("Unable to add parameter group to container that is not a ServiceProvider");
            }

            var serviceProvider = host.Container as IServiceProvider;

            var parameterGroupDescriptor = new ParameterGroupDescriptor();
            var parameterGroup = _presentationFactory.BuildView(parameterGroupDescriptor, serviceProvider, true) as ParameterGroup;
            host.Container.Add(parameterGroup);

            return parameterGroup;
        }
    }
}
