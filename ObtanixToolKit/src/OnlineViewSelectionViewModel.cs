/*
 * View model for the online view selection dialog. It holds the candidate views passed to its
 * constructor and the view the user picks. It raises PropertyChanged when SelectedView changes so
 * bindings can follow it. Views is a plain auto-property and raises no notification when
 * reassigned.
 */
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit
{
    using System.ComponentModel;
    using System.Windows;

    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.WpfUtility;

    internal class OnlineViewSelectionViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region Fields

        private OnlineView _selectedView;

        #endregion

        #region Constructors

        public OnlineViewSelectionViewModel(Window view, Window owner, OnlineView[] views)
            : base(view, owner)
        {
            Views = views;
        }

        #endregion

        #region Properties

        public OnlineView SelectedView
        {
            get
            {
                return _selectedView;
            }

            set
            {
                _selectedView = value;
                // The string must match the property name exactly, or bindings on SelectedView
                // will not refresh.
                SignalPropertyChanged("SelectedView");
            }
        }

        public OnlineView[] Views { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        private void SignalPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
