/*
 * Backs the tools menu commands: the options dialog, the SID builder, license authorization,
 * search and localization. Services are resolved from the service provider each time one of the
 * private properties is read. The constructor subscribes to license, application-state and
 * document-closed events and turns them into PropertyChanged notifications for
 * DeveloperLicenseAuthorized and Designing. The options and SID builder methods pair Wait with
 * StopWaiting in finally, so the wait state is cleared even when opening the dialog throws.
 */
using System;
using System.Drawing;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using SystemIcons = System.Drawing.SystemIcons;


namespace Obtanix.ToolKit.Menus
{
	public class ToolsMenuViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The argument names the action the user attempted; a Cancel result makes the caller
		/// abandon it.
		/// </summary>
		public delegate MessageBoxResult EnsureToolSavedDelegate(string action);

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private readonly IServiceProvider _serviceProvider;
		private readonly IUserInteraction _userInteraction;

		private readonly Window _owner;

		private readonly EnsureToolSavedDelegate _ensureToolSaved;

		private SearchViewFactory _searchViewFactory;
        public ToolsMenuViewModel(Window owner, IServiceProvider serviceProvider, IUserInteraction userInteraction, EnsureToolSavedDelegate ensureToolSaved)
		{
			_serviceProvider = serviceProvider;
			_userInteraction = userInteraction;

			_owner = owner;

			_ensureToolSaved = ensureToolSaved;

			// _serviceProvider must already be assigned here, because these properties resolve
			// their services through it.
			LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
			ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;

			((IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider))).ToolDocumentClosed += OnToolDocumentClosed;

			_searchViewFactory = new SearchViewFactory(owner);
            
        }

		public bool Designing { get { return ApplicationStateService.Designing; } }
		
		public void ShowOptions()
		{
			try
			{
				// Wait starts before the options view is built, so creating the view and showing
				// the modal dialog both happen in the wait state.
				_userInteraction.Wait();

				var optionsView = new OptionsView();
					
				var optionsViewModel = new OptionsViewModel(optionsView, _owner, _serviceProvider);
				optionsViewModel.ShowDialog();
			}
			finally
			{
				_userInteraction.StopWaiting();
			}
		}

		public void ShowSidBuilder()
		{
			// A non-null Network means a device connection exists, and the SID builder is refused
			// until it is gone.
			if (NetworkProvider.Network != null)
			{
				_userInteraction.InformUser(null,"Sid Builder cannot be opened when ToolKit is connected to a device.");
				return;
			}

			try
			{
				_userInteraction.Wait();
				var sidBuilderForm = new SidBuilder.SidBuilderForm(_serviceProvider, ApplicationProperties.Singleton.SidSpecFileDirectory, ApplicationProperties.Singleton.LastUsedObjectFile);
				// The window position is restored and saved under the key
				// "SidBuilderWindowPosition".
				WindowPositioner.Singleton.SetWindowPosition(sidBuilderForm, "SidBuilderWindowPosition");

				sidBuilderForm.ParametersExplorerWindowCreated += itemsExplorer => WindowPositioner.Singleton.SetWindowPosition(itemsExplorer, "SidBuilderExplorerPosition");
				// These handlers write the directory and the last-used object file back to
				// ApplicationProperties, so the next SID builder session starts from them.
				sidBuilderForm.SidSpecFileDirectoryChanged += sidSpecFileDirectory => ApplicationProperties.Singleton.SidSpecFileDirectory = sidSpecFileDirectory;
				sidBuilderForm.LastUsedObjectFileChanged += lastUsedObjectFile => ApplicationProperties.Singleton.LastUsedObjectFile = lastUsedObjectFile;

				// The form is disposed once its modal ShowDialog returns.
				using (sidBuilderForm)
					sidBuilderForm.ShowDialog(new WindowWrapper(_owner));
			}
			finally
			{
				_userInteraction.StopWaiting();
			}
		}

		public void AuthorizeLicense()
		{
			try
			{
				LicenseProvider.AuthorizeLicense();
			}
			catch (Exception exception)
			{
				// A failed authorization shows the exception message as details instead of letting
				// the exception propagate to the menu.
				DetailsMessageView.ShowDialog("ToolKit", "Unable to authorize the license. Make sure the license key is correct and try again.", exception.Message, SystemIcons.Information, _owner);
			}
		}

		/// <summary>
		/// Authorization is offered only while no developer license is authorized.
		/// </summary>
		public bool CanAuthorizeLicense() { return !DeveloperLicenseAuthorized; }

		public bool DeveloperLicenseAuthorized { get { return LicenseProvider.IsDeveloperLicenseAuthorized; } }

		public void Search()
		{
			// Search starts from the pages view model with a NullParameterDocument and false as
			// the last argument.
			_searchViewFactory.BuildPageBasedSearchView((PagesViewModel)_serviceProvider.GetService(typeof(PagesViewModel)), new NullParameterDocument(), false);
		}

		/// <summary>
		/// Search needs both an open tool document and a current online view on it.
		/// </summary>
		public bool CanSearch() { return ToolDocument != null && ToolDocument.CurrentOnlineView != null; }

		public void ConfigureLocalization()
		{
			// Only a Cancel result stops the command; any other answer goes on to open the
			// localization dialog.
			if (_ensureToolSaved(@"edit localizations") == MessageBoxResult.Cancel) return;

			var localizationView = new LocalizationView();

			var localizationViewModel = new LocalizationViewModel(localizationView, _owner, ToolDocument, _userInteraction);

			localizationViewModel.ShowDialog();
		}

		private void LicenseAuthorizationChanged()
		{
			SignalPropertyChanged("DeveloperLicenseAuthorized");
		}

		private ILicenseProvider LicenseProvider { get { return (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider)); } }

		private ToolDocument ToolDocument { get { return ((IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider))).ToolDocument; } }

		private INetworkProvider NetworkProvider { get { return (INetworkProvider)_serviceProvider.GetService(typeof(INetworkProvider)); } }

		private IApplicationStateService ApplicationStateService { get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); } }
		private void ApplicationStateServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Of the service's property changes, only Designing is forwarded.
			if (e.PropertyName.Equals("Designing"))
				SignalPropertyChanged("Designing");
		}

		private void SignalPropertyChanged(string property)
		{
			// PropertyChanged is null when nothing has subscribed, so the event is raised only if
			// a handler exists.
			if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
		}

		private void OnToolDocumentClosed()
		{
			
		}
	}


}
