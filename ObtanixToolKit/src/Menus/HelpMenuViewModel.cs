using System;
using System.ComponentModel;
using System.Windows;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Provides logic for the HelpMenu
    /// </summary>
    public class HelpMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for UserInteraction
        /// </summary>
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Backing field for Parent
        /// </summary>
        private readonly Window _parent;

        /// <summary>
        /// Backing field for ServiceProvider
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Event indicating a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the HelpMenuViewModel class.
        /// </summary>
        /// <param name="parent">toolkit form</param>
        /// <param name="userInteraction">IUserInteraction</param>
        /// <param name="serviceProvider">service provider</param>
        public HelpMenuViewModel( Window parent, IUserInteraction userInteraction,
            IServiceProvider serviceProvider )
        {
            _parent = parent;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;

            // The tool document provider must exist at construction; both events refresh the same
            // two bindable properties.
            ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
        }

        /// <summary>
        /// Shows the about view.
        /// </summary>
        public void ShowAbout()
        {
            // Wait is inside the try so that StopWaiting runs even if the dialog fails to build or
            // show, leaving no stuck wait state.
            try
            {
                _userInteraction.Wait();
                var viewModel = new AboutViewModel( new AboutView(), _parent, _serviceProvider );
                // ShowDialog blocks until the about screen is closed, so the wait state covers its
                // whole lifetime.
                viewModel.ShowDialog();
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Shows the diagnostics view.
        /// </summary>
        public void ShowDiagnostics()
        {
            try
            {
                // Same wait-and-release pattern as ShowAbout, so the wait state always ends.
                _userInteraction.Wait();
                var viewModel = new DiagnosticsViewModel( new DiagnosticsView(), _parent );
                viewModel.ShowDialog();
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Shows the Tool Kit help contents file.
        /// </summary>
        public void ShowHelpContents()
        {
            try
            {
                _userInteraction.Wait();
                // The help table of contents is shown inside the same wait bracket.
                WpfUtility.HelpProvider.ShowHelpTableOfContents();
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Opens the help file of the currently loaded tool.
        /// </summary>
        public void OpenToolHelp()
        {
            // No parent control is given, and the help opens at its table of contents. This does
            // not enter the wait state used by the other help actions.
            System.Windows.Forms.Help.ShowHelp( null, ToolDocumentProvider.ToolHelpFilePath, System.Windows.Forms.HelpNavigator.TableOfContents );
        }

        /// <summary>
        /// Gets a value indicating if tool help is available.
        /// </summary>
        public bool IsToolHelpAvailable
        {
            get
            {
                return ToolDocumentProvider.IsToolHelpAvailable;
            }
        }

        /// <summary>
        /// Gets the text description of the option to access the currently running tool help.
        /// </summary>
        public String ToolHelpText
        {
            get
            {
                // With no tool document loaded, the text is empty; for example, a tool named Pump
                // gives "Pump Help...".
                if( ToolDocumentProvider.ToolDocument != null )
                    return ToolDocumentProvider.ToolDocument.ToolName + " Help...";

                return String.Empty;
            }
        }

        /// <summary>
        /// Provides access to the IToolDocumentProvider service.
        /// </summary>
        private IToolDocumentProvider ToolDocumentProvider
        {
            get
            {
                return (IToolDocumentProvider)_serviceProvider.GetService( typeof( IToolDocumentProvider ) );
            }
        }

        /// <summary>
        /// Provides access to the IApplicationStateService.
        /// </summary>
        private IApplicationStateService ApplicationStateService
        {
            get
            {
                return (IApplicationStateService)_serviceProvider.GetService( typeof( IApplicationStateService ) );
            }
        }

        /// <summary>
        /// Event handler for IToolDocumentProvider.ToolDocumentClosed.
        /// </summary>
        private void ToolDocumentClosed()
        {
            // Both properties depend on the current tool document, so closing one must refresh
            // both.
            SignalPropertyChanged( "IsToolHelpAvailable" );
            SignalPropertyChanged( "ToolHelpText" );
        }

        /// <summary>
        /// Event handler for IToolDocumentProvider.ToolDocumentOpened.
        /// </summary>
        /// <param name="toolFile">IToolFile</param>
        private void ToolDocumentOpened( Object toolFile )
        {
            // The opened file argument is not used; the properties are re-read from the provider
            // instead.
            SignalPropertyChanged( "IsToolHelpAvailable" );
            SignalPropertyChanged( "ToolHelpText" );
        }

        /// <summary>
        /// Method used to signal a <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">The name of the property that has changed.</param>
        private void SignalPropertyChanged( String property )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
    }
}
