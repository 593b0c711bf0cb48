/*
 * Hosts a Windows Forms trend chart inside WPF and feeds it from a data log. The constructor
 * creates the log and the strip-style chart, attaches the log to the chart, and activates the log
 * through the given DataLogProvider. It then places the chart in a WindowsFormsHost, exposed as
 * TrendChartHost. From then on, the chart's sample-rate changes are copied to the log and each
 * culture change redraws the chart, and Add forwards parameters to plot. Dispose unhooks both
 * events, then stops and disposes the log.
 */
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms.Integration;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using System;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit
{
    public class TrendViewModel : INotifyPropertyChanged, ITrendService
    {
        private TrendChart _trendChart;
        private DataLog _dataLog;
        private WindowsFormsHost _trendChartHost;
        private IUserInteraction _userInteraction;

        public event PropertyChangedEventHandler PropertyChanged;

        internal TrendViewModel(DataLogProvider dataLogProvider, Window owner)
        {
            // Prompts raised by the chart appear as WPF message boxes owned by the given window,
            // with "ToolKit" as the default title.
            _userInteraction = new WpfUserInteraction(owner, "ToolKit");

            _dataLog = new DataLog();
            _trendChartHost = new WindowsFormsHost();
            _trendChart = new TrendChart(_userInteraction);
            // Fill docking makes the chart track the host's size once laid out, so the fixed
            // location and size only apply before that.
            _trendChart.Dock = DockStyle.Fill;
            _trendChart.ShowBorder = false;
            _trendChart.Location = new System.Drawing.Point(0, 0);
            _trendChart.Size = new System.Drawing.Size(772, 546);
            _trendChart.PlottingStyle = PlottingStyle.StripChart;
            _trendChart.SetDataLog(_dataLog);
            _trendChart.SampleRateChanged += SampleRateChanged;

            dataLogProvider.Activate(_dataLog);

            _trendChartHost.Child = _trendChart;

            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
        }

        public WindowsFormsHost TrendChartHost
        {
            get { return _trendChartHost; }
            private set { _trendChartHost = value; SignalPropertyChanged("TrendChartHost"); }
        }

        public void Add(DataAccess.ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration localizedEnumeration)
        {
            _trendChart.Add(toolParameterName, descriptor, label, units, localizedEnumeration);
        }

        internal void Dispose()
        {
            // The provider's event keeps a reference to this object until the handler is removed.
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;

            if (_trendChart != null)
            {
                _trendChart.SampleRateChanged -= SampleRateChanged;
            }

            if (_dataLog != null)
            {
                // Nulling the field makes a second Dispose call skip this block.
                _dataLog.LoggingEnabled = false;
                _dataLog.Dispose();
                _dataLog = null;
            }
        }

        #region Event Handlers
        private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            _trendChart.Refresh();
        }

        private void SampleRateChanged(object sender, EventArgs e)
        {
            // The chart is the source of the rate; the log is updated to match whenever it changes
            // there.
            _dataLog.SampleRate = _trendChart.SampleRate;
        }
        #endregion

        private void SignalPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
