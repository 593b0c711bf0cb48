using ObdaFen.Common.Commands;
using ObdaFen.Protocols.Xcp.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Defines an object containing a list of variable view models.
    /// </summary>
    [Serializable]
    public sealed class XCPVariableFolderViewModel : ObservableCollection<object>, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Children live in this observable collection itself. mFolders and mVariables are typed
        /// mirrors that OnCollectionChanged keeps in step, so add and remove children through the
        /// collection, never through the lists.
        /// </summary>
        private bool mIsExpanded;
        private Visibility mVisibility;
        private List<XCPVariableFolderViewModel> mFolders;
        private List<XCPVariableViewModel> mVariables;
        private ICollectionView mCollectionView;
        private string mRegexFilterExpression;
        private ICommand mDragCommand;

        #endregion

        #region Static Methods

        /// <summary>
        /// Builds a root named after the device with two fixed folders. Measurements go under
        /// "Measurements"; characteristics and axis points both go under "Characteristics". Every
        /// path element except the last becomes a nested folder, and a folder that already exists
        /// is reused. For example, the path Engine/Fuel/Rate files the variable in
        /// Characteristics/Engine/Fuel. If GetPath returns false, the variable goes directly into
        /// the top folder.
        /// </summary>
        public static XCPVariableFolderViewModel GenerateFolderStructureFromDevice(ASAPDevice device)
        {
            string[] paths;
            XCPVariableFolderViewModel viewModel = new XCPVariableFolderViewModel(device.Name, null);
            XCPVariableFolderViewModel measurementFolder = viewModel.AddFolder("Measurements");
            XCPVariableFolderViewModel characteristicFolder = viewModel.AddFolder("Characteristics");

            XCPVariableFolderViewModel folder;
            XCPVariableFolderViewModel subFolder;

            foreach (KeyValuePair<string, Measurement> pair in device.Measurements)
            {
                folder = measurementFolder;

                if (pair.Value.GetPath(out paths))
                {
                    // The last path element is never turned into a folder. Folder lookup compares
                    // names exactly and case-sensitively.
                    for (int i = 0; i < paths.Length - 1; ++i)
                    {
                        if (folder.TryGetFolder(paths[i], out subFolder))
                        {
                            folder = subFolder;
                        }
                        else
                        {
                            folder = folder.AddFolder(paths[i]);
                        }
                    }
                }

                folder.AddVariable(pair.Value);
            }

            foreach (KeyValuePair<string, Characteristic> pair in device.Characteristics)
            {
                folder = characteristicFolder;

                if (pair.Value.GetPath(out paths))
                {
                    for (int i = 0; i < paths.Length - 1; ++i)
                    {
                        if (folder.TryGetFolder(paths[i], out subFolder))
                        {
                            folder = subFolder;
                        }
                        else
                        {
                            folder = folder.AddFolder(paths[i]);
                        }
                    }
                }

                folder.AddVariable(pair.Value);
            }

            // Axis points share the Characteristics tree, so they can end up in the same folders
            // as characteristics.
            foreach (KeyValuePair<string, AxisPoints> pair in device.AxisPoints)
            {
                folder = characteristicFolder;

                if (pair.Value.GetPath(out paths))
                {
                    for (int i = 0; i < paths.Length - 1; ++i)
                    {
                        if (folder.TryGetFolder(paths[i], out subFolder))
                        {
                            folder = subFolder;
                        }
                        else
                        {
                            folder = folder.AddFolder(paths[i]);
                        }
                    }
                }

                folder.AddVariable(pair.Value);
            }

            return viewModel;
        }

        private static bool RegularExpressionFilter(string value, string pattern)
        {
            // The whole pattern is used as a case-insensitive regular expression. A malformed
            // pattern matches nothing.
            try
            {
                return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static bool SimpleStringComparisonFilter(string value, string pattern)
        {
            // Case-insensitive substring match. An empty pattern matches every name.
            return value.ToLowerInvariant().Contains(pattern.ToLowerInvariant());
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when folder is expanded.
        /// </summary>
        public event EventHandler<EventArgs> Expanded;

        /// <summary>
        /// Occurs when folder is collapsed.
        /// </summary>
        public event EventHandler<EventArgs> Collapsed;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the drag command.
        /// </summary>
        /// <value>
        /// The drag command.
        /// </value>
        public ICommand DragCommand { get { return mDragCommand; } }

        /// <summary>
        /// Gets a value indicating whether this folder has a parent folder to which it is a child of.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this folder has a parent; otherwise, <c>false</c>.
        /// </value>
        public bool HasParent
        {
            get { return this.Parent != null; }
        }

        /// <summary>
        /// Gets the parent folder of this folder, or null if this folder is the root of all folders.
        /// </summary>
        /// <value>
        /// The folder which holds this folder; otherwise, null.
        /// </value>
        public XCPVariableFolderViewModel Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return mIsExpanded; }

            set
            {
                // Collapsing clears the display values of this folder's own variables only;
                // subfolders keep theirs. Expanded and Collapsed are raised before
                // PropertyChanged, and each variable listens to them to recompute IsUserVisible.
                mIsExpanded = value;

                if (!value)
                {
                    foreach (XCPVariableViewModel variable in mVariables)
                    {
                        variable.UpdateDisplayValue(null);
                    }

                    if (this.Collapsed != null)
                    {
                        this.Collapsed(this, EventArgs.Empty);
                    }
                }
                else
                {
                    if (this.Expanded != null)
                    {
                        this.Expanded(this, EventArgs.Empty);
                    }
                }

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node will be displayed in the tree view.
        /// </summary>
        public Visibility Visibility
        {
            get { return mVisibility; }
            set
            {
                mVisibility = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Visibility"));
                }
            }
        }

        /// <summary>
        /// Gets the folders.
        /// </summary>
        public IEnumerable<XCPVariableFolderViewModel> Folders
        {
            get { return mFolders; }
        }

        /// <summary>
        /// Gets the variables.
        /// </summary>
        public IEnumerable<XCPVariableViewModel> Variables
        {
            get { return mVariables; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPVariableFolderViewModel"/> class.
        /// </summary>
        /// <param name="name">The name of this folder.</param>
        /// <param name="parent">The folder containing this folder.</param>
        public XCPVariableFolderViewModel(string name, XCPVariableFolderViewModel parent)
        {
            this.Parent = parent;
            this.Name = name;
            mFolders = new List<XCPVariableFolderViewModel>();
            mVariables = new List<XCPVariableViewModel>();
            // This is the view WPF binds to for this collection, so the filter set on it decides
            // which children the tree shows.
            mCollectionView = CollectionViewSource.GetDefaultView(this);
            // Starts visible because the parent's filter only evaluates folders whose Visibility
            // is Visible.
            this.Visibility = System.Windows.Visibility.Visible;
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCollectionChanged);
            mDragCommand = new RelayCommand(ExecuteDrag, CanExecuteDrag);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPVariableFolderViewModel"/> class.
        /// </summary>
        /// <param name="name">The name of this folder.</param>
        /// <param name="parent">The folder containing this folder.</param>
        /// <param name="variables">The variables contained within this folder.</param>
        public XCPVariableFolderViewModel(string name, XCPVariableFolderViewModel parent, IEnumerable<IXCPVariable> variables)
            : this(name, parent)
        {
            if (variables != null)
            {
                foreach (IXCPVariable variable in variables)
                {
                    AddVariable(variable);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a folder to the end of this folder.
        /// </summary>
        /// <param name="name">The name of the folder.</param>
        /// <returns>
        /// The folder view model which is being added.
        /// </returns>
        public XCPVariableFolderViewModel AddFolder(string name)
        {
            XCPVariableFolderViewModel folder = new XCPVariableFolderViewModel(name, this);
            // Adding to the collection raises CollectionChanged, which records the new folder in
            // mFolders.
            this.Add(folder);
            return folder;
        }

        /// <summary>
        /// Gets the folder with the specified name if it is contained within this folder.
        /// </summary>
        /// <param name="name">The name of the folder to retrieve.</param>
        /// <param name="folder">The folder which is found.</param>
        /// <returns>
        /// True if the folder is found. Otherwise false.
        /// </returns>
        public bool TryGetFolder(string name, out XCPVariableFolderViewModel folder)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                // Scans the collection in order and returns the first folder whose name matches
                // exactly.
                XCPVariableFolderViewModel f = this[i] as XCPVariableFolderViewModel;

                if (f != null && f.Name.Equals(name))
                {
                    folder = f;
                    return true;
                }
            }

            folder = null;
            return false;
        }

        /// <summary>
        /// Adds a variable to the end of this folder.
        /// </summary>
        /// <param name="variable">The variable to add to this folder.</param>
        public void AddVariable(IXCPVariable variable)
        {
            // The new view model subscribes to this folder's Expanded and Collapsed events in its
            // constructor.
            XCPVariableViewModel viewModel = new XCPVariableViewModel(variable, this);
            this.Add(viewModel);
        }

        /// <summary>
        /// Gets the variable with the specified name if it is contained within this folder.
        /// </summary>
        /// <param name="name">The name of the variable to retrieve.</param>
        /// <param name="variable">The variable which is found.</param>
        /// <returns>
        /// True if the variable is found. Otherwise false.
        /// </returns>
        public bool TryGetVariable(string name, out XCPVariableViewModel variable)
        {
            // Exact, case-sensitive name match against direct variables only; the first match
            // wins.
            variable = mVariables.Find(x => x.Name == name);
            return variable != null;
        }

        /// <summary>
        /// Determine if this folder or any of its children contain a variable which matched the specified filter.
        /// </summary>
        /// <param name="match">The method to filter by.</param>
        /// <param name="pattern">The pattern passed to the filter method.</param>
        /// <param name="includeSubFolders">Determines whether or not to search child folders.</param>
        /// <returns>
        /// True if a match was found. Otherwise false.
        /// </returns>
        public bool IsChildVariable(Func<string, string, bool> match, string pattern, bool includeSubFolders = true)
        {
            // Checks this folder's variables first, then recurses depth-first, stopping at the
            // first match.
            bool isChildVariable = false;

            // check all of the child variables first
            foreach (XCPVariableViewModel variable in mVariables)
            {
                if (match(variable.Name, pattern))
                {
                    isChildVariable = true;
                    break;
                }
            }

            // then check all of the child folders
            if (includeSubFolders)
            {
                foreach (object child in this)
                {
                    XCPVariableFolderViewModel folder = child as XCPVariableFolderViewModel;

                    if (folder != null && folder.IsChildVariable(match, pattern, includeSubFolders))
                    {
                        isChildVariable = true;
                        break;
                    }
                }
            }

            return isChildVariable;
        }

        /// <summary>
        /// Gets a list of all viewable child variables, and their current value if available.
        /// </summary>
        /// <param name="variables">The list which receives the variables in this folder, and all its subfolders.</param>
        /// <param name="stopSearchingAfter">Stop searching if the maximum number of variables exceeds this value.</param>
        public void GetVisibleChildVariables(ref List<XCPVariableViewModel> variables, int stopSearchingAfter = int.MaxValue)
        {
            // A collapsed folder adds nothing, even if its subfolders are expanded. This folder's
            // unfiltered variables come first, then each subfolder in order, so the list follows
            // tree order.
            if (this.IsExpanded)
            {
                // only continue adding to the list if its not exceeded the max number of desired variables.
                if (variables.Count < stopSearchingAfter)
                {
                    List<XCPVariableViewModel> myVariables = mVariables.FindAll(x => !x.IsFilteredFromView);

                    // Worked example: with a cap of 10, 7 already collected and 5 visible here,
                    // only the first 3 are added.
                    if ((variables.Count + myVariables.Count) > stopSearchingAfter)
                    {
                        // determine how much the list has room for
                        int room = stopSearchingAfter - variables.Count;
                        for (int i = 0; i < room; ++i)
                        {
                            variables.Add(myVariables[i]);
                        }
                    }
                    else
                    {
                        variables.AddRange(myVariables);
                    }
                }
                else
                {
                    // no need to continue searching because we have more than we need
                    return;
                }

                // get a list of variables of all the expanded folders
                foreach (XCPVariableFolderViewModel folder in mFolders)
                {
                    // Recursion continues even when the cap was just reached, but each subfolder
                    // then returns at once.
                    folder.GetVisibleChildVariables(ref variables, stopSearchingAfter);
                }
            }
        }

        /// <summary>
        /// This method will clear the DisplayValue of all variables of this folder, and all its subfolders.
        /// </summary>
        public void ClearAllDisplayValues()
        {
            foreach (XCPVariableViewModel variable in mVariables)
            {
                variable.UpdateDisplayValue(null);
            }

            foreach (XCPVariableFolderViewModel folder in mFolders)
            {
                folder.ClearAllDisplayValues();
            }
        }

        /// <summary>
        /// This method will expand this folder, and all its subfolders.
        /// </summary>
        public void ExpandAll()
        {
            // The parent expands before its children, so Expanded events fire top-down.
            this.IsExpanded = true;

            for (int i = 0; i < this.Count; ++i)
            {
                XCPVariableFolderViewModel folder = this[i] as XCPVariableFolderViewModel;

                if (folder != null)
                {
                    folder.ExpandAll();
                }
            }
        }

        /// <summary>
        /// This method will collapse this folder, and all of its subfolders.
        /// </summary>
        public void CollapseAll()
        {
            this.IsExpanded = false;

            for (int i = 0; i < this.Count; ++i)
            {
                XCPVariableFolderViewModel folder = this[i] as XCPVariableFolderViewModel;

                if (folder != null)
                {
                    folder.CollapseAll();
                }
            }
        }

        /// <summary>
        /// This method will set the filter expression, such that all variables in all visible folders match the expression.
        /// </summary>
        /// <param name="regex">The expression used to filter the variable names by.</param>
        public void FilterByRegularExpression(string regex)
        {
            // Children are filtered first so each variable's IsFilteredFromView is current before
            // this folder's filter expands a matching subfolder. The Expanded handler reads that
            // flag to set IsUserVisible.
            mRegexFilterExpression = regex;

            // make sure all of the children folders update their filter first
            for (int i = 0; i < this.Count; ++i)
            {
                XCPVariableFolderViewModel folder = this[i] as XCPVariableFolderViewModel;

                if (folder != null)
                {
                    folder.FilterByRegularExpression(regex);
                }
            }

            // update this collection's filter after updating all of its childrens filter.
            mCollectionView.Filter = new Predicate<object>(InternalRegexFilter);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps the typed mirrors in step with the collection. Items of any other type stay only
        /// in the collection.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            XCPVariableFolderViewModel folder;
            XCPVariableViewModel variable;

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    folder = item as XCPVariableFolderViewModel;

                    if (folder != null)
                    {
                        mFolders.Remove(folder);
                    }
                    else
                    {
                        variable = item as XCPVariableViewModel;

                        if (variable != null)
                        {
                            mVariables.Remove(variable);
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    folder = item as XCPVariableFolderViewModel;

                    if (folder != null)
                    {
                        mFolders.Add(folder);
                    }
                    else
                    {
                        variable = item as XCPVariableViewModel;

                        if (variable != null)
                        {
                            mVariables.Add(variable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filter predicate for this folder's view. A leading '^' selects regex mode; anything else
        /// is a case-insensitive substring. For example, "^eng" matches names starting with "eng",
        /// while "eng" matches it anywhere. It has side effects: it flags variables as filtered,
        /// and it expands folders that contain a match.
        /// </summary>
        private bool InternalRegexFilter (object item)
        {
            // check to see if the item is a variable (an evaluate it using standard method on its name)
            XCPVariableViewModel variable = item as XCPVariableViewModel;

            if (variable != null)
            {
                // determine if we set this to true or false
                bool setVisibilityToTrue;

                if (string.IsNullOrEmpty(mRegexFilterExpression))
                {
                    setVisibilityToTrue = true;
                }
                else if (mRegexFilterExpression[0] == '^')
                {
                    setVisibilityToTrue = RegularExpressionFilter(variable.Name, mRegexFilterExpression);
                }
                else
                {
                    setVisibilityToTrue = SimpleStringComparisonFilter(variable.Name, mRegexFilterExpression);
                }

                // Recording the result on the variable lets GetVisibleChildVariables and
                // IsUserVisible follow the filter.
                variable.IsFilteredFromView = !setVisibilityToTrue;

                return setVisibilityToTrue;
            }

            // if the regex filter is empty, make the folder visible
            if (string.IsNullOrEmpty(mRegexFilterExpression))
            {
                return true;
            }

            // check to see if the item is a folder, and evaluate it using the children variables
            XCPVariableFolderViewModel folder = item as XCPVariableFolderViewModel;

            // A folder is hidden only if it is visible and no variable anywhere below it matches.
            // A matching folder is expanded but never collapsed again when the filter changes.
            // Hidden folders and other items pass.
            if (folder != null && folder.Visibility == System.Windows.Visibility.Visible)
            {
                if (mRegexFilterExpression[0] == '^')
                {
                    if (folder.IsChildVariable(RegularExpressionFilter, mRegexFilterExpression))
                    {
                        // Expanding raises Expanded, which makes the folder's unfiltered variables
                        // user-visible.
                        folder.IsExpanded = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (folder.IsChildVariable(SimpleStringComparisonFilter, mRegexFilterExpression))
                    {
                        folder.IsExpanded = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void ExecuteDrag(object parameter)
        {
            // The drag payload is this folder. The command parameter must be a DependencyObject or
            // the cast throws.
            DragDrop.DoDragDrop((DependencyObject)parameter, this, DragDropEffects.All);
        }

        private bool CanExecuteDrag(object parameter)
        {
            // Only folders that directly hold variables can be dragged; a folder with only
            // subfolders cannot.
            return (mVariables.Count > 0);
        }

        #endregion

        #region Object Method Overrides

        public override string ToString()
        {
            // Counts direct variables only, e.g. "Fuel (4)".
            return string.Format("{0} ({1})", this.Name, mVariables.Count);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
