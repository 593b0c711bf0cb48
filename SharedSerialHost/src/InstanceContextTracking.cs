/*
 * Counts service instance contexts that are open and reports each new count through a callback.
 * Initialize subscribes to a context's Opened and Closed events; Opened raises the count and
 * Closed lowers it and unsubscribes both handlers, so each context is counted once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Obtanix.Servlink.Serial;

#region Using Directives

#endregion


namespace Obtanix.Servlink.Serial
{
    internal class InstanceContextTracking : IInstanceContextInitializer
    {
        private readonly Action<int> _instanceContextCountChanged;
        /// <summary>
        /// Starts at zero and moves by one per event; for example, two opens then one close report
        /// 1, then 2, then 1.
        /// </summary>
        private int _openInstCtxtCount;

        public InstanceContextTracking(Action<int> instanceContextCountChanged)
        {
            _instanceContextCountChanged = instanceContextCountChanged;
        }

        public void Initialize(InstanceContext instanceContext, System.ServiceModel.Channels.Message message)
        {
            // after this, the service instance is opened
            instanceContext.Closed += instanceContext_Closed;
            instanceContext.Opened += instanceContext_Opened;
        }

        private void instanceContext_Opened(object sender, EventArgs e)
        {
            // a service instance is opened
            _openInstCtxtCount++;
            _instanceContextCountChanged(_openInstCtxtCount);
        }

        private void instanceContext_Closed(object sender, EventArgs e)
        {
            // a service instance is closed
            var instanceContext = (InstanceContext)sender;
            instanceContext.Closed -= instanceContext_Closed;
            instanceContext.Opened -= instanceContext_Opened;
            _openInstCtxtCount--;
            _instanceContextCountChanged(_openInstCtxtCount);
        }
    }
}
