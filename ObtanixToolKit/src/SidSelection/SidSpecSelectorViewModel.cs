namespace Obtanix.ToolKit.SidSelection {
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.WpfUtility;


    /// <summary>
    /// SID Selection View Model
    /// </summary>
    public class SidSpecSelectorViewModel : DialogViewModel, INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// This model is the view's DataContext, so the window binds to its members rather than to
        /// this wrapper.
        /// </summary>
        private SidSpecSelectorPropertiesViewModel _sidSpecSelectorPropertiesViewModel;

        /// <summary>
        /// Constructor creates a SidSpecSelectorPropertiesViewModel
        /// </summary>
        /// <param name="view">View reference</param>
        /// <param name="serviceProvider">Service Provider</param>
        /// <param name="owner">Owning Window Reference</param>
        public SidSpecSelectorViewModel(Window view, IServiceProvider serviceProvider, Window owner)
            : base(view, owner) {
            this._sidSpecSelectorPropertiesViewModel = new SidSpecSelectorPropertiesViewModel(serviceProvider, view, owner);
            // The view gets the properties model as its DataContext, and this class keeps a
            // reference to it.
            view.DataContext = this._sidSpecSelectorPropertiesViewModel;
            this._sidSpecSelectorPropertiesViewModel.CurrentSelectionChanged += this.CurrentSelectionChange;
        }

        /// <summary>
        /// Constructor takes a SidSpecSelectorPropertiesViewModel
        /// </summary>
        /// <param name="view">View reference</param>
        /// <param name="sidSpecSelectorPropertiesViewModel">SidSpecSelectPropertiesViewModel to use in construction</param>
        /// <param name="serviceProvider">Service Provider</param>
        /// <param name="owner">Owning Window Reference</param>
        public SidSpecSelectorViewModel(Window view, SidSpecSelectorPropertiesViewModel sidSpecSelectorPropertiesViewModel, IServiceProvider serviceProvider, Window owner)
            : base(view, owner) {
            this._sidSpecSelectorPropertiesViewModel = sidSpecSelectorPropertiesViewModel;
            view.DataContext = this._sidSpecSelectorPropertiesViewModel;
            this._sidSpecSelectorPropertiesViewModel.CurrentSelectionChanged += this.CurrentSelectionChange;
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose() {
            // Unhooking here drops the properties model's reference to this object; the properties
            // model itself is not disposed.
            this._sidSpecSelectorPropertiesViewModel.CurrentSelectionChanged -= this.CurrentSelectionChange;
        }

        /// <summary>
        /// Determines the current selection of the SID in the list
        /// </summary>
        public SidFileProperties CurrentSelection {
            get { return this._sidSpecSelectorPropertiesViewModel.CurrentSelection; }
        }

        /// <summary>
        /// A message to the user to help them determine what this dialog is for.
        /// </summary>
        public string Message {
            get { return this._sidSpecSelectorPropertiesViewModel.Message; }
            set {
                this._sidSpecSelectorPropertiesViewModel.Message = value;
            }
        }

        /// <summary>
        /// Sid Document for the current selection.  Null if nothing is selected.
        /// </summary>
        public ISidDocument SidDocument {
            get { return this._sidSpecSelectorPropertiesViewModel.SidDocument; }
        }

        /// <summary>
        /// Current Selection Changed Event Handler for when the selected SID changes
        /// </summary>
        /// <param name="isSidSelected"></param>
        private void CurrentSelectionChange(bool isSidSelected) {
            // Only notifies; CurrentSelection reads the properties model's selection.
            this.SignalPropertyChanged(() => this.CurrentSelection);
        }

        /// <summary>
        /// Property Changed Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Signals the view a property was changed
        /// </summary>
        /// <param name="property"></param>
        protected void SignalPropertyChanged(Expression<Func<object>> property) {
            this.PropertyChanged.Notify(property);
        }
    }
}
