namespace Obtanix.ToolKit.SidSelection {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Tool;


    /// <summary>
    /// SID Selection View Model
    /// </summary>
    public class SidSpecSelectorPropertiesViewModel : INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// Property Changed Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Current Selection Changed Event
        /// </summary>
        public event Action<bool> CurrentSelectionChanged;

        /// <summary>
        /// SID Creation Error
        /// </summary>
        public event Action<string> SidCreationError;

        /// <summary>
        /// SID Selected
        /// </summary>
        public event Action<ISidDocument> SidSelected;

        /// <summary>
        /// Current Selection to bind to the UI
        /// </summary>
        private SidFileProperties _currentSelection;

        /// <summary>
        /// List of SID Properties to bind to the UI
        /// </summary>
        private readonly ObservableCollection<SidFileProperties> _sidProperties = new ObservableCollection<SidFileProperties>();

        /// <summary>
        /// Backgraound worker thread for loading items into the view
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// A message to the user to help them determine what this dialog is for.
        /// </summary>
        private string _message = "Select an application Service Interface Definition (SID) to associate with your tool.";

        /// <summary>
        /// Sid Provider
        /// </summary>
        private readonly ISidDocumentProvider _sidProvider;

        /// <summary>
        /// Service Provider
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Owning Window (The parent window of the view window)
        /// </summary>
        private readonly Window _owner;

        /// <summary>
        /// The view window
        /// </summary>
        private readonly Window _parent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name = "serviceProvider"></param>
        /// <param name="view"></param>
        /// <param name="owner"></param>
        public SidSpecSelectorPropertiesViewModel(IServiceProvider serviceProvider, Window view, Window owner) {
            this._owner = owner;
            this._parent = view;
            this._serviceProvider = serviceProvider;
            // The provider must supply ISidDocumentProvider, because the background load and
            // SidDocument dereference it without a null check.
            this._sidProvider = (ISidDocumentProvider)this._serviceProvider.GetService(typeof(ISidDocumentProvider));
            // Handlers are attached before PopulateListView starts the worker, so the first load's
            // result is not lost.
            this._backgroundWorker.DoWork += this.BackgroundGetSidFileProperties;
            this._backgroundWorker.RunWorkerCompleted += this.UpdatePropertiesList;
            this.PopulateListView();
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose() {
            // Unhooking the worker events drops its references to this view model, but a load that
            // is already running is not cancelled.
            this._backgroundWorker.DoWork -= this.BackgroundGetSidFileProperties;
            this._backgroundWorker.RunWorkerCompleted -= this.UpdatePropertiesList;
        }

        /// <summary>
        /// Determines the current selection of the SID in the list
        /// A null value means no selection
        /// </summary>
        public SidFileProperties CurrentSelection {
            get {
                return this._currentSelection;
            }
            set {
                this._currentSelection = value;
                // Listeners get true for a selection and false when it is cleared, and
                // PropertyChanged is raised in both cases.
                if (this._currentSelection != null && null != this.CurrentSelectionChanged) {
                    this.CurrentSelectionChanged(true);
                } else if (this._currentSelection == null && null != this.CurrentSelectionChanged) {
                    this.CurrentSelectionChanged(false);
                }

                this.SignalPropertyChanged(() => this.CurrentSelection);
            }
        }

        /// <summary>
        /// List of SID Properties associated with this Error Code and ToolFile
        /// </summary>
        public ObservableCollection<SidFileProperties> PropertiesList {
            get {
                return this._sidProperties;
            }
        }

        /// <summary>
        /// A message to the user to help them determine what this dialog is for.
        /// </summary>
        public string Message {
            get { return this._message; }
            set {
                this._message = value;
                this.SignalPropertyChanged(() => this.Message);
            }
        }

        /// <summary>
        /// Sid Document for the current selection.  Null if nothing is selected.  Errors are
        /// reported through SidCreationError and exceptions are rethrown.
        /// </summary>
        public ISidDocument SidDocument {
            // Each read opens the file again and raises SidSelected or SidCreationError, so
            // reading this property has side effects.
            get {
                if (null == this.CurrentSelection) {
                    return null;
                }

                try {
                    ISidDocument sidDocument = this._sidProvider.OpenSidDocument(this.CurrentSelection.FileName);

                    // A null document from the provider counts as an error but is still returned
                    // to the caller.
                    if (null == sidDocument) {
                        this.NotifySidCreationError();
                    } else {
                        this.NotifySidSelected(sidDocument);
                    }

                    return sidDocument;
                } catch(Exception ex) {
                    Trace.WriteLine("SidSpecSelectorView:  Sid Creation Error\n" + ex.ToString());
                    this.NotifySidCreationError();
                    // The error event fires before the exception reaches the caller, so listeners
                    // can report it even when the caller does not catch it.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Browse brings up a dialog that browses for the SID File.
        /// </summary>
        public void Browse() {
            var viewModel = new FoldersViewModel(new FoldersView(), this._parent, this._serviceProvider, "SID Files");
            viewModel.Title = "SID File Directories";
            viewModel.DescriptionText = string.Format("Select the folder paths that will be used to store SID Files.  \n\n{0} is always searched first.", ToolKitApplication.SidFileCacheDirectory);
            // The dialog edits a copy, so the saved directory list changes only when the user
            // approves.
            viewModel.Directories = new ObservableCollection<string>(ApplicationProperties.Singleton.SidFileDirectories);

            if (viewModel.ShowDialog().Approved) {
                ApplicationProperties.Singleton.SidFileDirectories = new List<string>(viewModel.Directories);
                // Reloading after approval makes the list show files from the newly chosen
                // folders.
                this.PopulateListView();
            }
        }

        /// <summary>
        /// Goes through the list view and determines if an item to be added is already
        /// there.
        /// </summary>
        /// <param name="item">Item to check for Duplicate</param>
        /// <returns>True if the Item is already in the property list</returns>
        private bool CheckForDuplicateSpecification(string item) {
            foreach (SidFileProperties listItem in this._sidProperties) {
                // Entries are matched by Specification alone with a case-sensitive Equals, so a
                // second file with the same specification is left out.
                if (listItem.Specification.Equals(item)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Populates the list view the Sid files in the applications directory
        /// </summary>
        private void PopulateListView() {
            Cursor savedCursor = Cursors.Wait;
            // The list is cleared before the worker starts, so the new results replace the old
            // ones instead of adding to them.
            this._sidProperties.Clear();
            // RunWorkerAsync throws if the worker is still busy, so calling this again while a
            // load is running fails.
            this._backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Fires off the SidSelected Event if it exists
        /// </summary>
        /// <param name="sidDocument"></param>
        private void NotifySidSelected(ISidDocument sidDocument) {
            if (this.SidSelected != null) {
                this.SidSelected(sidDocument);
            }
        }

        /// <summary>
        /// Fires the SidCreationError if it exists
        /// </summary>
        private void NotifySidCreationError() {
            if (null != this.SidCreationError) {
                this.SidCreationError("Error reading SID file.");
            }
        }

        /// <summary>
        /// Method to call when the background thread completes to update the properties list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="evt"></param>
        private void UpdatePropertiesList(object sender, RunWorkerCompletedEventArgs evt) {
            // A null or non-array result, including one from a failed load, leaves the list empty
            // and nothing is selected.
            var applicationSidList = evt.Error == null ? evt.Result as SidFileProperties[] : null;
            if (applicationSidList != null) {
                foreach (SidFileProperties properties in applicationSidList) {
                    if (!this.CheckForDuplicateSpecification(properties.Specification)) {
                        this.PropertiesList.Add(properties);
                    }
                }
            }

            Cursor savedCursor = Cursors.Arrow;
            // After a load the first entry is selected, which notifies CurrentSelectionChanged.
            if (this.PropertiesList.Count > 0) {
                this.CurrentSelection = this.PropertiesList[0];
            }
        }

        /// <summary>
        /// Background method to get all the SID files into the properties object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="evt"></param>
        private void BackgroundGetSidFileProperties(object sender, DoWorkEventArgs evt) {
            // This runs on a worker thread and only sets the result; the list is filled in the
            // completed handler on the UI thread.
            evt.Result = this._sidProvider.GetSidFileProperties();
        }

        /// <summary>
        /// Signals the view a property was changed
        /// </summary>
        /// <param name="property"></param>
        protected void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property) {
            this.PropertyChanged.Notify(property);
        }
    }
}
