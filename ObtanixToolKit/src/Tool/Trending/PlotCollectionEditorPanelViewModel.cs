/*
 * Backs the plot collection editor panel. It holds the plot collection and the current selection,
 * and exposes enable flags derived from that selection. The selection setter moves a
 * PropertyChanged subscription to the newly selected plot, so AutoScale changes refresh
 * IsManualScalingEnabled. ChangeColor opens a modal Windows Forms color dialog over the owner
 * window, and RemoveItem deletes the selected plot from the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Forms;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending
{
    public class PlotCollectionEditorPanelViewModel : INotifyPropertyChanged
    {
        private Plot _selectedPlot;
        /// <summary>
        /// Parent window for the modal color dialog.
        /// </summary>
        private IWin32Window _owner;

        public PlotCollectionEditorPanelViewModel(ObservableCollection<Plot> plots, IWin32Window owner)
        {
            Plots = plots;

            _owner = owner;
        }

        public ObservableCollection<Plot> Plots { get; set; }

        public Plot SelectedPlot
        {
            get { return _selectedPlot; }
            // Unhooks the previous plot before switching, so only the selected plot is watched.
            // Both derived flags are re-signalled because they depend on the selection.
            set
            {
                if (_selectedPlot != null)
                {
                    _selectedPlot.PropertyChanged -= SelectedPlot_PropertyChanged;
                }

                _selectedPlot = value;

                if (_selectedPlot != null)
                {
                    _selectedPlot.PropertyChanged += SelectedPlot_PropertyChanged;
                }

                SignalPropertyChanged(() => SelectedPlot);

                SignalPropertyChanged(() => IsInterfaceEnabled);
                SignalPropertyChanged(() => IsManualScalingEnabled);
            }
        }

        public bool IsInterfaceEnabled
        {
            // False with no selection, or when the selected plot's log is in the Error state.
            get { return SelectedPlot != null && SelectedPlot.State != ParameterValueLog.ParameterValueLogState.Error; }
        }

        public bool IsManualScalingEnabled
        {
            get { return IsInterfaceEnabled && ! SelectedPlot.AutoScale; }
        }

        public bool CanChangePlotProperty()
        {
           return IsInterfaceEnabled;
        }

        /// <summary>
        /// Dereferences SelectedPlot, so it needs a selection; CanChangePlotProperty reports
        /// whether one exists. The plot's color changes only when the dialog returns OK.
        /// </summary>
        public void ChangeColor()
        {
            var colorDialog = new ColorDialog();

            colorDialog.SolidColorOnly = true;
            colorDialog.Color = SelectedPlot.Color.DrawingColor;

            if (colorDialog.ShowDialog(_owner) == DialogResult.OK)
            {
                SelectedPlot.Color = new SerializableColor(colorDialog.Color);
            }
        }

        /// <summary>
        /// Clearing SelectedPlot afterwards also unhooks the removed plot's PropertyChanged
        /// handler. With no selection, Remove(null) removes nothing.
        /// </summary>
        public void RemoveItem()
        {
            Plots.Remove(SelectedPlot);

            SelectedPlot = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        /// <summary>
        /// Only AutoScale matters here, because it alone feeds IsManualScalingEnabled apart from
        /// the selection itself.
        /// </summary>
        private void SelectedPlot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AutoScale")
            {
                SignalPropertyChanged(() => IsManualScalingEnabled);
            }
        }
    }
}
