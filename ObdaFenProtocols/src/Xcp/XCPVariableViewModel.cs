using ObdaFen.Common.Commands;
using ObdaFen.Protocols.Xcp.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Defines an object containing an <see cref="IXCPVariable"/> object, and displays the variable's value on the screen.
    /// </summary>
    [Serializable]
    public class XCPVariableViewModel : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Shown whenever no value is set; DisplayValue turns null into this text.
        /// </summary>
        private static string DEFAULT_DISPLAY_VALUE = "N/A";

        private string mDisplayValue;
        private bool mIsUserVisible;
        private bool mIsFilteredFromView;
        private ICommand mDragCommand;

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
        /// Gets the folder which contains this variable.
        /// </summary>
        /// <value>
        /// The folder.
        /// </value>
        public XCPVariableFolderViewModel Folder
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the associated variable's value.
        /// </summary>
        public string DisplayValue
        {
            // Setting null, as UpdateDisplayValue does by default, makes the display read "N/A"
            // again.
            get { return mDisplayValue ?? DEFAULT_DISPLAY_VALUE; }
            private set
            {
                mDisplayValue = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayValue"));
                }
            }
        }

        /// <summary>
        /// Gets the associated variable.
        /// </summary>
        public IXCPVariable Variable
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets a value indicating whether this variable is accessible (either read or write).
        /// </summary>
        public bool IsAccessible
        {
            get { return (this.Variable.IsReadAccessible || this.Variable.IsWriteAccessible); }
        }

        /// <summary>
        /// Gets a value indicating whether this variable is read accessible.
        /// </summary>
        public bool IsReadAccessible
        {
            get { return (this.Variable.IsReadAccessible); }
        }

        /// <summary>
        /// Gets a value indicating whether this variable is write accessible.
        /// </summary>
        public bool IsWriteAccessible
        {
            get { return (this.Variable.IsWriteAccessible); }
        }
        /// <summary>
        /// Gets the name of this variable.
        /// </summary>
        /// <value>
        /// The name of this variable.
        /// </value>
        public string Name
        {
            get { return (this.Variable.Name); }
        }

        /// <summary>
        /// Gets a string containing the variable name, with proper matrix dimensions
        /// if the variable is a matrix.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.IsScalar)
                {
                    return this.Name;
                }
                else if (!this.Variable.MatrixDim.IsScalar)
                {
                    // Non-scalar variables show their dimensions in brackets, using MatrixDim's
                    // string form.
                    return string.Format("{0}[{1}]", this.Name, this.Variable.MatrixDim);
                }

                return string.Format("{0}[]", this.Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expanded. 
        /// This value takes into account the parent folder's status.
        /// </summary>
        public bool IsUserVisible
        {
            get { return mIsUserVisible; }
            private set
            {
                mIsUserVisible = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUserVisible"));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance will be hidden in the parent folder because it does not match the filter.
        /// </summary>
        public bool IsFilteredFromView
        {
            get { return mIsFilteredFromView; }
            set
            {
                mIsFilteredFromView = value;

                // A variable is user-visible only when its folder is expanded and it is not
                // filtered out.
                IsUserVisible = Folder.IsExpanded && !value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUserVisible"));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this variable is a scalar variable (i.e. not an array, or matrix).
        /// </summary>
        public bool IsScalar
        {
            get { return this.Variable.MatrixDim.IsScalar; }
        }

        /// <summary>
        /// Gets the device address of this variable.
        /// </summary>
        /// <value>
        /// The device address of this variable.
        /// </value>
        public int Address
        {
            // A missing ECU address reads as 0. AddressExtension below does the same.
            get { return (this.Variable.ECUAddress.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets the device address extension of this variable.
        /// </summary>
        /// <value>
        /// The device address extension of this variable.
        /// </value>
        public int AddressExtension
        {
            get { return (this.Variable.ECUAddressExtension.GetValueOrDefault()); }
        }

        /// <summary>
        /// Gets the session value converter.
        /// </summary>
        /// <value>
        /// The session value converter.
        /// </value>
        public IXCPValueConverter Converter
        {
            get { return (this.Variable.Converter); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPVariableViewModel"/> class.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="folder">The folder.</param>
        public XCPVariableViewModel(IXCPVariable variable, XCPVariableFolderViewModel folder)
        {
            this.Folder = folder;
            this.Variable = variable;

            // The folder holds these handlers, so this view model stays reachable for as long as
            // the folder does.
            folder.Expanded += new EventHandler<EventArgs>(OnParentFolderExpanded);
            folder.Collapsed += new EventHandler<EventArgs>(OnParentFolderCollapsed);
            mDragCommand = new RelayCommand(ExecuteDrag, CanExecuteDrag);
        }

        #endregion

        #region Private Methods

        private void OnParentFolderCollapsed(object sender, EventArgs e)
        {
            // Collapsing hides the variable regardless of the filter.
            IsUserVisible = false;
        }

        private void OnParentFolderExpanded (object sender, EventArgs e)
        {
            // Expanding restores visibility only to variables that pass the current filter.
            IsUserVisible = !this.IsFilteredFromView;
        }

        private void ExecuteDrag(object parameter)
        {
            // The drag payload is this view model. The command parameter must be a
            // DependencyObject or the cast throws.
            DragDrop.DoDragDrop((DependencyObject)parameter, this, DragDropEffects.All);
        }

        private bool CanExecuteDrag(object parameter)
        {
            // A variable that is neither readable nor writable cannot be dragged.
            return this.IsAccessible;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the <see cref="DisplayValue"/>, and updates the PropertyChanged event so the UI can update. Use this when changed are made to the
        /// interal session metadata, and a thread-safe mechanism is needed to update the UI.
        /// </summary>
        /// <param name="value"></param>
        public void UpdateDisplayValue(string value = null)
        {
            // Passing null resets the display to "N/A".
            this.DisplayValue = value;
        }

        #endregion

        #region Object Method Overrides
        
        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
