using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
	public class ServiceProviderPanel : UserControl, IServiceProvider
	{
		private System.ComponentModel.Container components = null;
		private readonly IServiceProvider _serviceProvider;

		public ServiceProviderPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Specify to show scroll bars if there is not enough room
			// to display the children within the panel.  These scroll
			// bars will both show if necessary or disappear automatically
			// when once again there is enough room.
			AutoScroll = true;
		}
		/// <summary>
		/// An injected provider takes precedence over the parent chain in GetService.
		/// </summary>
		public ServiceProviderPanel(IServiceProvider serviceProvider) : this()
		{
			_serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		#region IServiceProvider Members
		/// <summary>
		/// Gets a requested service.  (An IServiceProvider implementation)
		/// </summary>
		/// <param name="serviceType">The type of service requested.</param>
		/// <returns>The requested service or null it is unavailable.</returns>
		public object GetService(Type serviceType)
		{
			// With a provider injected, the parent is never consulted, even when the provider
			// returns null.
			if (_serviceProvider != null)
				return _serviceProvider.GetService(serviceType);
			var toolDocumentProvider = this.Parent as IServiceProvider;
			if (toolDocumentProvider == null)
				return null;
			return toolDocumentProvider.GetService(serviceType);
		}
		#endregion
	}
}
