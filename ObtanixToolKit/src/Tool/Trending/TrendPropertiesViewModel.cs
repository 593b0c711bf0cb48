/*
 * View model for the trend properties dialog, which writes each edit straight to the ITrendChart
 * it wraps. TimeSpan, SampleRate and DataLogFileName write to the chart and show any exception in
 * a message box. They then copy the chart's value back into their field, so after a rejected value
 * the chart's current setting is what stays shown. DataLoggingEnabled starts true and then follows
 * the inverse of the chart's trending state through its TrendingEnabledChanged event.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace Obtanix.ToolKit.Tool.Trending
{
    public class TrendPropertiesViewModel : Obtanix.ToolKit.WpfUtility.DialogViewModel, INotifyPropertyChanged
    {
        private ITrendChart _chart;
        private string _dataLogFileName;
        private bool _dataLoggingEnabled;
        private TimeSpan _timeSpan;
        private int _sampleRate;

        private const string OutOfMemoryErrorMessage = "There is not enough available memory to make the requested change.";

        public TrendPropertiesViewModel(Window view, IUserInteraction userInteraction, ITrendChart chart)
            : base(view, userInteraction, true)
        {
            _chart = chart;
            // The constructor assigns through the setters, so the chart's current values are
            // written back to the chart once and the fields are filled from it.
            TimeSpan = _chart.TimeSpan;
            PlottingStyle = _chart.PlottingStyle;
            SampleRate = _chart.SampleRate;
            DataLogFileName = _chart.DataLogFileName;
            DataLoggingEnabled = true;

            // The view is cast to IWin32Window, so it must implement that interface, as
            // TrendPropertiesView does, or the cast throws.
            ChildPanelViewModel = new PlotCollectionEditorPanelViewModel(_chart.Plots, (System.Windows.Forms.IWin32Window)view);

            // Subscribes so that DataLoggingEnabled follows later changes in the chart's trending
            // state.
            _chart.TrendingEnabledChanged += TrendingEnabledChanged;
        }

        public PlotCollectionEditorPanelViewModel ChildPanelViewModel
        {
            get;
            private set;
        }

        public TimeSpan TimeSpan
        {
            get
            {
                return _timeSpan;
            }

            set
            {
                try
                {
                    _chart.TimeSpan = value;
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory failures get a fixed message instead of the exception text.
                    MessageBox.Show(OutOfMemoryErrorMessage, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Reads back from the chart rather than from value, so a failed set leaves the old
                // span shown.
                _timeSpan = _chart.TimeSpan;
                SignalPropertyChanged(() => TimeSpan);
            }
        }

        public PlottingStyle PlottingStyle
        {
            get
            {
                return _chart.PlottingStyle;
            }

            set
            {
                // There is no try/catch here, so exceptions from the chart reach the caller.
                _chart.PlottingStyle = value;
                SignalPropertyChanged(() => PlottingStyle);
            }
        }

        public int SampleRate
        {
            get
            {
                return _sampleRate;
            }

            set
            {
                try
                {
                    _chart.SampleRate = value;
                }
                catch (OutOfMemoryException)
                {
                    MessageBox.Show(OutOfMemoryErrorMessage, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Same read-back as TimeSpan; no change notification is raised for SampleRate.
                _sampleRate = _chart.SampleRate;
            }
        }

        public string DataLogFileName
        {
            get
            {
                return _dataLogFileName;
            }

            set
            {
                // The chart is written only when the name differs; the field is refreshed and
                // notified either way.
                if (_chart.DataLogFileName != value)
                {
                    try
                    {
                        _chart.DataLogFileName = value;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Invalid File Name", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                _dataLogFileName = _chart.DataLogFileName;
                SignalPropertyChanged(() => DataLogFileName);
            }
        }

        public bool DataLoggingEnabled
        {
            get
            {
                return _dataLoggingEnabled;
            }

            set
            {
                _dataLoggingEnabled = value;
                SignalPropertyChanged(() => DataLoggingEnabled);
            }
        }

        public void ClearDataLogFileName()
        {
            // Goes through the setter, so the chart is asked to accept the empty name like any
            // other.
            DataLogFileName = string.Empty;
        }

        private void TrendingEnabledChanged(bool trendingEnabled)
        {
            // Disable logging during trending.
            DataLoggingEnabled = !trendingEnabled;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void SignalPropertyChanged(Expression<Func<object>> property)
        {
            // Hands the lambda naming the property to the Notify extension on the event.
            PropertyChanged.Notify(property);
        }

        public bool AllowClose()
        {
            // The dialog may always close.
            return true;
        }

        #endregion
    }
}
