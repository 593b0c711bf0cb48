/*
 * Ties a round gauge panel's data registration to the lifetime of a component view model built
 * from its descriptor. The constructor registers the panel with the parameter registry using the
 * given polling group provider. Dispose undoes this, then disposes the panel.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides the global point for converting <see cref="RoundGaugePanelDescriptor"/>s to 
    /// <see cref="RoundGaugePanelViewModel"/>s.
    /// </summary>
    public class RoundGaugeVMAdapter : ComponentViewModelBase
    {
        private readonly RoundGaugePanel _roundGaugePanel;
        private readonly ParameterDocumentUserRegistry _registry;

        public RoundGaugeVMAdapter(RoundGaugePanelDescriptor descriptor, RoundGaugePanel roundGaugePanel,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider, false)
        {
            this._roundGaugePanel = roundGaugePanel;
            this._registry = registry;
            this._roundGaugePanel.Register(this._registry, pollingGroupProvider);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unregister uses the same registry kept from construction and runs before the panel
            // is disposed; the adapter disposes the panel, so the panel is not reused after this.
            this._roundGaugePanel.Unregister(this._registry);
            this._roundGaugePanel.Dispose();
        }
    }
}
