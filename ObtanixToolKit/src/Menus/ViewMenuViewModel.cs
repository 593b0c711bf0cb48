/*
 * Backs the view menu: the tool properties dialog, the design-mode toggle, and flags that bindings
 * read. It listens for tool documents opening and closing and raises ToolOpen and CanDesign each
 * time, since both are derived from the current document. It also forwards Designing changes from
 * the application state service. Services are resolved from the service provider on every read, so
 * the flags always reflect the current document.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Menus
{
	public class ViewMenuViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly Window _owner;
		private readonly IServiceProvider _serviceProvider;

		public ViewMenuViewModel(Window owner, IServiceProvider serviceProvider)
		{
			_owner = owner;
			_serviceProvider = serviceProvider;

			ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
		    ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
		}

        public void ShowToolProperties()
        {
            ToolPropertiesViewModel toolPropertiesView;
            // For a sealed tool document the properties dialog also receives its SID file
            // properties; any other document gets the plain dialog.
            if (SidDocumentProvider is SealedToolDocument) 
                toolPropertiesView = new ToolPropertiesViewModel((Window)new ToolPropertiesView(), _owner, ToolDocumentProvider.ToolDocument, ((SidDocumentProvider as SealedToolDocument).GetSidFileProperties()));
            else
                toolPropertiesView = new ToolPropertiesViewModel((Window)new ToolPropertiesView(), _owner, ToolDocumentProvider.ToolDocument);
            
            toolPropertiesView.ShowDialog();
        }

        /// <summary>
        /// The dialog needs an open tool document, because the view model is given
        /// ToolDocumentProvider.ToolDocument.
        /// </summary>
        public bool CanShowToolProperties() { return ToolOpen; }

	    public bool Designing
	    {
	        get { return ApplicationStateService.Designing; }
            set
            {
                // The setter writes to the shared service first and then notifies, so bindings
                // read back the stored value.
                ApplicationStateService.Designing = value;
                SignalPropertyChanged("Designing");
            }
	    }

	    /// <summary>
	    /// Design mode needs an open tool that is not a sealed tool document.
	    /// </summary>
	    public bool CanDesign { get { return ToolOpen && !(SidDocumentProvider is SealedToolDocument); } }

		public bool ToolOpen { get { return ToolDocumentProvider.ToolDocument != null; } }

		public bool DeveloperLicenseAuthorized { get { return LicenseProvider.IsDeveloperLicenseAuthorized; } }

	    private Sid.ISidDocumentProvider SidDocumentProvider { get { return (Sid.ISidDocumentProvider)_serviceProvider.GetService(typeof(Sid.ISidDocumentProvider)); } }
		private IToolDocumentProvider ToolDocumentProvider { get { return (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider)); } }
		private IApplicationStateService ApplicationStateService { get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); } }
		private ILicenseProvider LicenseProvider { get { return (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider)); } }

		private void ToolDocumentClosed()
		{
			// The same two notifications are raised on open and on close, because both flags are
			// recomputed from the current document.
			SignalPropertyChanged("ToolOpen");
			SignalPropertyChanged("CanDesign");
		}

		private void ToolDocumentOpened(object obj)
		{
			SignalPropertyChanged("ToolOpen");
			SignalPropertyChanged("CanDesign");
		}

		private void ApplicationStateServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only Designing is forwarded; other property changes on the service are ignored here.
			if(e.PropertyName.Equals("Designing")) SignalPropertyChanged("Designing");
		}

		private void SignalPropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}
	}
}
