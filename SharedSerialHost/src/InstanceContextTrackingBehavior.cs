using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Puts an InstanceContextTracking on the endpoint's dispatch runtime, so the host hears each
    /// change in the number of open sessions.
    /// </summary>
    internal class InstanceContextTrackingBehavior : IEndpointBehavior
    {
        private readonly Action<int> _instanceContextCountChanged;

        public InstanceContextTrackingBehavior(Action<int> instanceContextCountChanged)
        {
            _instanceContextCountChanged = instanceContextCountChanged;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.InstanceContextInitializers.Add(new InstanceContextTracking(_instanceContextCountChanged));
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
