/*
 * Lets the user pick a tool file, lists its views as checkable items, and merges the checked ones
 * into the open tool document. Setting SelectedFileName reloads the list from disk. ImportAccepted
 * then prunes the unchecked views from the loaded document and hands the checked ones to the
 * target document. The target document's ConversionBinder and ContextProvider are reused to open
 * the file. The loaded document is kept in a field between these two steps, so an import always
 * uses the most recently opened file.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Dialog view model; CanImport gates the accept action and ImportAccepted performs it.
    /// </summary>
    public class ImportViewsViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private readonly ToolDocument _toolDocument;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private ObservableCollection<ViewSelectionViewModel> _viewSelectionViewModels = new ObservableCollection<ViewSelectionViewModel>();
        private string _selectedFileName;
        private ToolDocument _importingToolDocument;

        public ImportViewsViewModel(Window view, Window owner, ToolDocument toolDocument, IServiceProvider serviceProvider, IUserInteraction userInteraction) : base(view, owner)
        {
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
        }

        public ObservableCollection<ViewSelectionViewModel> ViewSelectionViewModels
        {
            get { return _viewSelectionViewModels; }
        }

        public string SelectedFileName
        {
            get { return _selectedFileName; }
            set
            {
                // The setter does not compare with the old value, so assigning the same path
                // reloads and rebuilds the list.
                _selectedFileName = value;

                UpdateViewsList();

                SignalPropertyChanged(() => SelectedFileName);
            }
        }

        public List<ViewSelectionViewModel> SelectedViews
        {
            // Builds a new list on every access, so callers that touch it repeatedly re-filter
            // each time.
            get { return ViewSelectionViewModels.Where(item => item.IsChecked).ToList(); }
        }

        public void FileSelectionRequested()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();

            openFileDialog.AddExtension = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.FileName = SelectedFileName;
            openFileDialog.Filter = "Tools (*.wtool; *.wstool)|*.wtool;*.wstool";
            // Starts in the application's default tool folder when nothing is chosen yet,
            // otherwise in the folder of the current file.
            openFileDialog.InitialDirectory = string.IsNullOrWhiteSpace(SelectedFileName) ? ApplicationProperties.Singleton.ToolDocumentFileDirectory :
                Path.GetDirectoryName(SelectedFileName);
            openFileDialog.Title = "Select tool file";
            
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (openFileDialog.ShowDialog() == true)
            {
                SelectedFileName = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Converts any import failure into an error message and a false result instead of letting
        /// the exception escape.
        /// </summary>
        public bool ImportAccepted()
        {
            try
            {
                ImportViews();
                return true;
            }
            catch (Exception ex)
            {
                _userInteraction.DisplayErrorWithStopSign("ToolKit", "Error importing views.\n\n" + ex.Message);
                return false;
            }
        }

        public bool CanImport()
        {
            return SelectedViews.Count > 0;
        }

        private void UpdateViewsList()
        {
            // Cleared first, so a file that fails to open leaves an empty list and CanImport
            // returns false.
            _viewSelectionViewModels.Clear();
            try
            {
                _userInteraction.Wait();
                ToolDocument document = null;
                // The file name without its extension is passed as the second open argument; for
                // "C:\tools\Pump.wtool" that is "Pump".
                string encryptedPath = Path.GetFileNameWithoutExtension(SelectedFileName);
                try
                {
                    // A sealed open is tried first; only an ArgumentException falls back to a
                    // plain open, and any other error goes to the outer catch.
                    document = SealedToolDocument.Open(SelectedFileName, encryptedPath, _toolDocument.ConversionBinder, _toolDocument.ContextProvider).ToolDocument;
                }
                catch (ArgumentException)
                {
                    document = ToolDocument.Open(SelectedFileName, encryptedPath, _toolDocument.ConversionBinder, _toolDocument.ContextProvider);
                }
                _importingToolDocument = document;
                foreach (var view in _importingToolDocument.AllViews)
                {
                    ViewSelectionViewModels.Add(new ViewSelectionViewModel(view));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Unable to open tool {0} : {1}", SelectedFileName, ex));
                _userInteraction.InformUser(null, "Unable to open file. " + ex.Message);
            }
            finally
            {
                // Runs even after a failed load, so the wait state set by Wait is always ended.
                _userInteraction.StopWaiting();
            }
        }

        private void ImportViews()
        {
            // Checks the first online view of the loaded document, which must exist whenever an
            // online view is selected.
            if (SelectedViews.Where(item => item.View is OnlineView).Count() > 0 && _importingToolDocument.OnlineViews[0].DeviceCount != 1)
            {
                throw new Exception("Only tools with one device can be merged.");
            }

            foreach (var viewSelectionViewModel in ViewSelectionViewModels)
            {
                // Contains relies on reference equality, since ViewSelectionViewModel does not
                // override Equals.
                if (!SelectedViews.Contains(viewSelectionViewModel))
                {
                    if (viewSelectionViewModel.View is OnlineView)
                    {
                        _importingToolDocument.RemoveOnlineView((OnlineView) viewSelectionViewModel.View);
                    }
                    else
                    {
                        // Any view that is not an OnlineView is cast to SettingsView, so another
                        // BaseView subtype would throw here.
                        _importingToolDocument.RemoveSettingsView((SettingsView) viewSelectionViewModel.View);
                    }
                }
            }

            var importViews = SelectedViews.ConvertAll(vm => vm.View);

            foreach (var baseView in importViews)
            {
                // Each imported view is detached from its parents before the target document
                // receives it.
                baseView.RemoveAllParents();
            }

            // The loaded document's ToolHomePage is passed along with the views.
            _toolDocument.ImportViews(importViews, _importingToolDocument.ToolHomePage);
        }

        /// <summary>
        /// Wraps one view of the loaded file with a check state bound to the dialog.
        /// </summary>
        public class ViewSelectionViewModel : INotifyPropertyChanged
        {
            private bool _isChecked;

            public ViewSelectionViewModel(BaseView view)
            {
                View = view;
            }

            public string ViewName
            {
                get { return View.Name.ToString(); }
            }

            public BaseView View { get; private set; }

            /// <summary>
            /// OnlineView maps to View and every other view type maps to SettingsEditor.
            /// </summary>
            public ViewTypes ViewType
            {
                get
                {
                    if (View is OnlineView)
                    {
                        return ViewTypes.View;
                    }
                    return ViewTypes.SettingsEditor;
                }
            }

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    SignalPropertyChanged(()=>IsChecked);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The lambda names the property whose change is reported.
            /// </summary>
            private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
            {
                NotificationExtensions.Notify(PropertyChanged, property);
            }

            public enum ViewTypes
            {
                View,
                SettingsEditor
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a lambda such as () =&gt; SelectedFileName to name the changed property.
        /// </summary>
        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            NotificationExtensions.Notify(PropertyChanged, property);
        }
    }
}
