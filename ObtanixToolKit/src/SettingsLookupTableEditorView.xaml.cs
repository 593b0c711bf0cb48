/*
 * Window that serves services by forwarding GetService to its DataContext when that is an
 * IServiceProvider. It returns null when there is no DataContext or it is not a provider.
 */
namespace Obtanix.ToolKit
{
    using System;
    using Obtanix.ToolKit.WpfUtility;

    public partial class SettingsLookupTableEditorView : CustomWindow, IServiceProvider
    {
        public SettingsLookupTableEditorView()
        {
            this.InitializeComponent();
        }

        public object GetService(Type serviceType)
        {
            if (this.DataContext != null && this.DataContext is IServiceProvider)
            {
                return ((IServiceProvider)this.DataContext).GetService(serviceType);
            }

            return null;
        }
    }
}
