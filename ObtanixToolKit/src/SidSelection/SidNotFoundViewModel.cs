namespace Obtanix.ToolKit.SidSelection {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Interop;
    using Obtanix.Sid;
    using Obtanix.ToolKit.WpfUtility;


    /// <summary>
    /// This dialog is displayed when a tool cannot find a SID File for the application based
    /// on the hash code of the application.  Therefore this tool needs to bring up a dialog
    /// to allow the user to select a different SID File.  If the tool decides to auto launch
    /// (must be specified in the xml stub file for the tool) then this dialog is brought up
    /// automatically.
    /// </summary>
    internal class SidNotFoundViewModel {
        /// <summary>
        /// This dialog is dispalyed when a tool cannot find a SID File for the application based
        /// on the hash code of the application.  
        /// </summary>
        /// <param name="view">A WPF window to be brought up and displays a give SID Identifier and gives the user the ability to select the correct SID File.</param>
        /// <param name="owner">A Win32 owner handle for the window so the dialog is modal to it's parent</param>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services</param>
        public SidNotFoundViewModel(Window view, System.Windows.Forms.IWin32Window owner, ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
            : this(view, sidIdentifier, serviceProvider) {
            // Setting the Win32 owner makes the WPF dialog modal to a window that is not part of
            // WPF.
            WindowInteropHelper helper = new WindowInteropHelper(view);
            helper.Owner = owner.Handle;
        }

        /// <summary>
        /// This dialog is dispalyed when a tool cannot find a SID File for the application based
        /// on the hash code of the application.  
        /// </summary>
        /// <param name="view">A WPF window to be brought up and displays a give SID Identifier and gives the user the ability to select the correct SID File.</param>
        /// <param name="owner">A WPF Window owner so the dialog is modal to it's parent.  Therefore it will pop to the front whenever the parent can be clicked on.</param>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services.  The minimum required services are the ISidDocumentProvider for SID File creation.</param>
        public SidNotFoundViewModel(Window view, Window owner, ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
            : this(view, sidIdentifier, serviceProvider) {
            view.Owner = owner;
        }

        /// <summary>
        /// This dialog is dispalyed when a tool cannot find a SID File for the application based
        /// on the hash code of the application.  
        /// </summary>
        /// <param name="view">A WPF window to be brought up and displays a give SID Identifier and gives the user the ability to select the correct SID File.</param>
        /// <param name="userInteraction">A user interaction object so the dialog can be made modal to either a WPF or Win32 owner</param>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services.  The minimum required services are the ISidDocumentProvider for SID File creation.</param>
        public SidNotFoundViewModel(Window view, IUserInteraction userInteraction, ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
            : this(view, sidIdentifier, serviceProvider) {
            // The owner is left to the interaction object, which can choose a WPF or Win32 parent.
            userInteraction.SetOwner(view);
        }

        /// <summary>
        /// This constructor is useful if one that the SID is to be opened up as a no-view model.
        /// </summary>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services.  The minimum required services are the ISidDocumentProvider for SID File creation.</param>
        /// <param name="sidSelected">Called when the SID is selected by the user.</param>
        public SidNotFoundViewModel(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider, Action sidSelected)
            : this(sidIdentifier, serviceProvider) {
            // When this callback is set, a successful browse calls it instead of setting
            // DialogResult, which suits the use without a view.
            this._sidSelected = sidSelected;
        }

        /// <summary>
        /// This constructor is useful if one that the SID is to be opened up as a no-view model.
        /// </summary>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services.  The minimum required services are the ISidDocumentProvider for SID File creation.</param>
        public SidNotFoundViewModel(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider) {
            // Constructors without a view leave _view null, so ShowDialog, and Browse without a
            // callback, need one of the view constructors.
            this._sidIdentifier = sidIdentifier;
            this._serviceProvider = serviceProvider;
            this.Title = "ToolKit";
        }

        /// <summary>
        /// Sets up the view to bind to this view model.
        /// </summary>
        /// <param name="view">The WPF window displaying this view model.</param>
        /// <param name="sidIdentifier">Identifier to find a SID File for.</param>
        /// <param name="serviceProvider">A service provider to get lower level services.</param>
        private SidNotFoundViewModel(Window view, ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
            : this(sidIdentifier, serviceProvider) {
            // The view binds to this object, and Browse uses the same window as the parent of the
            // file dialog.
            view.DataContext = this;
            this._parentWindow = view;
            this._view = view;
        }

        /// <summary>
        /// The SID Document that has been selected
        /// </summary>
        public ISidDocument SidDocument {
            get {
                if (null == this._sidBrowseViewModel) {
                    return null;
                }

                // Each read opens the document again from the browsed path.
                return this._sidBrowseViewModel.SidDocument;
            }
        }

        /// <summary>
        /// Title of the dialog displayed, defaults to "ToolKit"
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Application Identifier being displayed
        /// </summary>
        public string SidIdentifier {
            get {
                return this._sidIdentifier.ToString();
            }
        }

        /// <summary>
        /// Browse brings up a dialog for the user to browse an SID File.  Upon successful
        /// browse then the dialog is considered to have result = true.
        /// </summary>
        public void Browse() {
            this._sidBrowseViewModel = new SidBrowseDialogViewModel(this._sidIdentifier, this._serviceProvider);
            bool result;
            try {
                // Exceptions from the file dialog are shown to the user and the dialog stays open.
                result = this._sidBrowseViewModel.ShowDialog(this._view);
            } catch (Exception ex) {
                Trace.WriteLine("SidNotFoundForm:  Sid Creation Error\n" + ex.ToString());
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // SidDocument is read here, which opens the file; if it comes back null the dialog
            // stays open and nothing is reported.
            if (this.SidDocument != null) {
                if (this._sidSelected != null) {
                    this._sidSelected();
                } else {
                    this._view.DialogResult = result;
                }
            }
        }
        
        /// <summary>
        /// Shows the dialog
        /// </summary>
        /// <returns>Result of dialog</returns>
        public DialogViewModel.Result ShowDialog() {
            this._view.ShowDialog();
            // A DialogResult of null, as when the window is closed, counts as not approved.
            return new DialogViewModel.Result(this._view.DialogResult == true);
        }

        /// <summary>
        /// The browse dialog view model
        /// </summary>
        private SidBrowseDialogViewModel _sidBrowseViewModel;

        /// <summary>
        /// Sid Identifier to find a Sid File for
        /// </summary>
        private readonly ApplicationIdentifier _sidIdentifier;

        /// <summary>
        /// The owner of the dialog
        /// </summary>
        private readonly Window _parentWindow;

        /// <summary>
        /// A WPF service provider interface.  This allows access to lower level services.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Holds the view
        /// </summary>
        private readonly Window _view;

        /// <summary>
        /// Action allows simple closure.
        /// </summary>
        private readonly Action _sidSelected;
    }
}
