/*
 * Backs a dialog that edits an ordered list of directory paths for one kind of file, exposing
 * title, description, list and selection as bindable properties. Add opens a folder browser over
 * the view and appends the chosen path, while Delete, MoveUp and MoveDown trim or reorder the list
 * around the current selection. CanDelete, CanMoveUp and CanMoveDown report whether those three
 * may run. Directories must be assigned before any handler runs, since none checks it for null.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

using FormsWindow = System.Windows.Forms;

namespace Obtanix.ToolKit
{
    class FoldersViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region Fields

        private Window _parentWindow;
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// One folder browser is created per view model and reused, so each Add call resets its
        /// starting path and description before showing it.
        /// </summary>
        private FormsWindow.FolderBrowserDialog _folderBrowserDialog = new FormsWindow.FolderBrowserDialog();

        private string _fileType;
        private string _title;
        private string _descriptionText;
        private string _selectedDirectory;
        private ObservableCollection<string> _directories;

        #endregion Fields

        #region Constructor

        public FoldersViewModel(Window view, Window owner, IServiceProvider serviceProvider, string fileType)
            : base(view, owner)
        {
            // _parentWindow is set to the view, not to the owner given to the base class, so the
            // browser opens over this dialog.
            InitializeViewModel(view, serviceProvider, fileType);
        }
        #endregion Constructor

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                SignalPropertyChanged(() => Title);
            }
        }

        public string DescriptionText
        {
            get
            {
                return _descriptionText;
            }
            set
            {
                _descriptionText = value;
                SignalPropertyChanged(() => DescriptionText);
            }
        }

        public ObservableCollection<string> Directories
        {
            get
            {
                return _directories;
            }
            set
            {
                _directories = value;
                SignalPropertyChanged(() => Directories);
            }
        }

        public string SelectedDirectory
        {
            get
            {
                return _selectedDirectory;
            }
            set
            {
                _selectedDirectory = value;
                SignalPropertyChanged(() => SelectedDirectory);
            }
        }

        #region CommandHandlers

        public bool CanDelete()
        {
            // Keeps at least one entry, because Delete reads index 0 afterwards and would throw on
            // an emptied list.
            return Directories.Count > 1;
        }

        public void Delete()
        {
            // Remove changes nothing if SelectedDirectory is null or not in the list; either way
            // the first entry becomes selected.
            Directories.Remove(SelectedDirectory);
            SelectedDirectory = Directories[0];  // Force the selected index
                                                 // to first one
        }

        public void Add()
        {
            _folderBrowserDialog.SelectedPath = ApplicationProperties.DefaultFilePath;
            _folderBrowserDialog.Description = "Select the folder path that will be used to store " + _fileType + ".";
            // WindowWrapper is passed as the Windows Forms owner of the browser; only an OK result
            // changes the list.
            if (_folderBrowserDialog.ShowDialog(new WindowWrapper(_parentWindow)) == FormsWindow.DialogResult.OK)
            {
                // Contains uses exact string equality, so a path already listed is ignored and the
                // selection is left as it was, while "C:\Data" and "c:\data" would both be kept.
                if (Directories.Contains(_folderBrowserDialog.SelectedPath))
                {
                    return;
                }

                Directories.Add(_folderBrowserDialog.SelectedPath);
                SelectedDirectory = _folderBrowserDialog.SelectedPath;  // Force the selected index to
                                                                        // this path
            }
        }

        public bool CanMoveUp()
        {
            // True only for a selection below the top: with three entries and the second selected,
            // IndexOf gives 1, so it may move up.
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) > 0;
        }

        public void MoveUp()
        {
            int currentInd = Directories.IndexOf(SelectedDirectory);
            // Move shifts the item without removing it, so SelectedDirectory still names it;
            // moving index 1 to 0 swaps the first two entries.
            Directories.Move(currentInd, currentInd - 1);
        }

        public bool CanMoveDown()
        {
            // For three entries the last index is Count - 1 = 2, so only selections at 0 and 1 may
            // move down.
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) < Directories.Count - 1;
        }

        public void MoveDown()
        {
            int currentInd = Directories.IndexOf(SelectedDirectory);
            Directories.Move(currentInd, currentInd + 1);
        }
        #endregion CommandHandlers

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass a lambda such as () =&gt; Title instead of a string, so the property name
        /// is carried by the expression.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion INotifyPropertyChanged

        #region Private Functions

        private void InitializeViewModel(Window view, IServiceProvider serviceProvider, string fileType)
        {
            _parentWindow = view;
            _serviceProvider = serviceProvider;
            _fileType = fileType;
        }
        #endregion
    }
}
