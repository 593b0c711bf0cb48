using System;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    /// <summary>
    /// View model for one parameter group. The title and right separator are read from the
    /// descriptor on every access, so they always reflect the descriptor's current values.
    /// </summary>
    public class ParameterGroupViewModel : ContainerViewModel
    {
        /// <summary>
        /// Contains the relevant information for the group. The <see cref="Nodes"/> of this descriptor 
        /// becomes the shared children for each of the instances of this descriptor.
        /// </summary>
        private readonly ParameterGroupDescriptor _descriptor;

        public ParameterGroupViewModel(ParameterGroupDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
        }

        public LocalizedString Title
        {
            get { return _descriptor.Title; }
        }

        public bool ShowRightSeparator
        {
            get { return _descriptor.ShowRightSeparator; }
        }

        /// <summary>
        /// This is always true and does not depend on the descriptor.
        /// </summary>
        public bool ShowTitle
        {
            get { return true; }
        }
    }
}
