namespace Obtanix.ToolKit.SidSelection {
    using System;
    using System.IO;
    using System.Windows;
    using Microsoft.Win32;
    using Obtanix.Sid;


    /// <summary>
    /// This class wraps a file open dialog
    /// </summary>
    public class SidBrowseDialogViewModel {
        /// <summary>
        /// Constructor sets up the file open dialog
        /// </summary>
        /// <param name="sidIdentifier">The identifier to search for SID Files by</param>
        /// <param name="serviceProvider">A service provider for creating the Sid Document</param>
        public SidBrowseDialogViewModel(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider) {
            this._sidIdentifier = sidIdentifier;
            this._serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Sid Document for the current file name.  Null if no file has been selected.
        /// </summary>
        public ISidDocument SidDocument {
            get {
                // A null or whitespace path means no file has been chosen yet.
                if (!string.IsNullOrWhiteSpace(this._sidFilePath)) {
                    var sidDocumentProvider = (ISidDocumentProvider)this._serviceProvider.GetService(typeof(ISidDocumentProvider));
                    return sidDocumentProvider.OpenSidDocument(this._sidFilePath);
                }
                return null;
            }
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        /// <param name="window">A parent window.  Can be null if this is to be a top level window.</param>
        /// <returns>True if the user selected a SID File with the expected file name and pressed OK</returns>
        public bool ShowDialog(Window window) {
            string specification = this._sidIdentifier.AsFilename;
            // Indexing [0] assumes at least one SID directory is configured; an empty list throws
            // here.
            this._openFileDialog.InitialDirectory = ApplicationProperties.Singleton.SidFileDirectories[0];
            // The filter pattern is the expected file name itself, so only that file is listed.
            this._openFileDialog.Filter = "Service Interface Definitions (*.sid)|" + specification;
            bool result;
            do {
                this._openFileDialog.FileName = specification;
                result = this._openFileDialog.ShowDialog(window) == true;
                if (!result) {
                    return false;
                }

                // After the first try the initial directory is cleared, so the dialog can stay
                // where the user last browsed.
                this._openFileDialog.InitialDirectory = string.Empty;
            } while (!Path.GetFileName(this._openFileDialog.FileName).Equals(specification, StringComparison.InvariantCultureIgnoreCase));


            this._sidFilePath = this._openFileDialog.FileName;

            var directories = ApplicationProperties.Singleton.SidFileDirectories;
            // The folder of the chosen file is added to the search list every time, even if it is
            // already there, and then saved.
            directories.Add(Path.GetDirectoryName(this._sidFilePath));
            ApplicationProperties.Singleton.SidFileDirectories = directories;
            return true;
        }

        /// <summary>
        /// The open file dialog window
        /// </summary>
        private OpenFileDialog _openFileDialog = new OpenFileDialog();

        /// <summary>
        /// The sid file name the user selected
        /// </summary>
        private string _sidFilePath;

        /// <summary>
        /// The SID Identifier to search directories for
        /// </summary>
        private readonly ApplicationIdentifier _sidIdentifier;

        /// <summary>
        /// A service provider reference to use in the creation of the Sid Document.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
    }
}
