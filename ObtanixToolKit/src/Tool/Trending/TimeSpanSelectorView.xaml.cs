/*
 * WPF control that edits a TimeSpan as a number plus a unit. Setting TimeSpan runs
 * RefreshTimeSpanDisplay, which rewrites the text and unit in the largest non-zero unit. While it
 * does so, the _refreshingDisplay flag makes CommitTimeSpanChange, which those writes trigger,
 * return at once. When the user edits the text or picks a unit, CommitTimeSpanChange parses the
 * text in the selected unit and writes TimeSpan, which refreshes the display again, so the shown
 * unit can change after each edit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool.Trending
{
    public partial class TimeSpanSelectorView : UserControl, INotifyPropertyChanged
    {
        // Time data

        // This is used to display the time back to the user when the selected unit changes,
        // for example: display 65 seconds as 1.083 minutes or "65 seconds" as "1.083 minutes"
        public static string NumberFormat = "#.##";

        // Time span (read/write to this property rather than the display)
        public static readonly DependencyProperty TimeSpanProperty =
            DependencyProperty.Register(
                "TimeSpan",
                typeof(TimeSpan),
                typeof(TimeSpanSelectorView),
                new PropertyMetadata(RefreshTimeSpanDisplay));

        // Time span display value
        private string _timeSpanDisplayText;

        // True while RefreshTimeSpanDisplay is writing the display text and units
        private bool _refreshingDisplay;

        // Selected units of time (seconds, minutes, hours or days)
        public static readonly DependencyProperty SelectedTimeSpanUnitsProperty =
            DependencyProperty.Register(
                "SelectedTimeSpanUnits",
                typeof(TimeUnits),
                typeof(TimeSpanSelectorView),
                new PropertyMetadata(CommitTimeSpanChange));

        public TimeSpanSelectorView()
        {
            InitializeComponent();
        }

        public TimeSpan TimeSpan
        {
            get
            {
                return (TimeSpan)GetValue(TimeSpanProperty);
            }
            set
            {
                SetValue(TimeSpanProperty, value);
            }
        }

        public string TimeSpanDisplayText
        {
            get
            {
                return _timeSpanDisplayText;
            }
            set
            {
                _timeSpanDisplayText = value;
                // The field is set first because CommitTimeSpanChange reads the text back through
                // this property rather than from the event args.
                CommitTimeSpanChange(this,
                                     new DependencyPropertyChangedEventArgs(TimeSpanProperty,
                                                                            _timeSpanDisplayText,
                                                                            value));
            }
        }

        public TimeUnits SelectedTimeSpanUnits
        {
            get
            {
                return (TimeUnits)GetValue(SelectedTimeSpanUnitsProperty);
            }
            set
            {
                SetValue(SelectedTimeSpanUnitsProperty, value);
            }
        }

        /// <summary>
        /// For example, 90 minutes shows "1.5" with hours selected; because "#.##" drops a lone
        /// zero, a zero span shows empty text.
        /// </summary>
        private static void RefreshTimeSpanDisplay(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Choose display units and display value and selected units accordingly
            var view = (TimeSpanSelectorView)sender;
            view._refreshingDisplay = true;
            if (view.TimeSpan.Days > 0)
            {
                view.TimeSpanDisplayText = view.TimeSpan.TotalDays.ToString(NumberFormat);
                view.SelectedTimeSpanUnits = TimeUnits.days;
            }
            else if (view.TimeSpan.Hours > 0)
            {
                view.TimeSpanDisplayText = view.TimeSpan.TotalHours.ToString(NumberFormat);
                view.SelectedTimeSpanUnits = TimeUnits.hours;
            }
            else if (view.TimeSpan.Minutes > 0)
            {
                view.TimeSpanDisplayText = view.TimeSpan.TotalMinutes.ToString(NumberFormat);
                view.SelectedTimeSpanUnits = TimeUnits.minutes;
            }
            else
            {
                view.TimeSpanDisplayText = view.TimeSpan.TotalSeconds.ToString(NumberFormat);
                view.SelectedTimeSpanUnits = TimeUnits.seconds;
            }
            view._refreshingDisplay = false;
            // Only the display text needs a manual notification; the units are a dependency
            // property and notify through WPF.
            view.SignalPropertyChanged("TimeSpanDisplayText");
        }

        private static void CommitTimeSpanChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // get the instance of the view
            var view = (TimeSpanSelectorView)sender;
            // Writes made during RefreshTimeSpanDisplay are ignored; otherwise each one would
            // parse half-updated text and units and set TimeSpan again.
            if (view._refreshingDisplay)
            {
                return;
            }

            // get our display text
            string displayText = view.TimeSpanDisplayText;

            // break out if we have got nothing
            if (string.IsNullOrEmpty(displayText))
            {
                return;
            }

            // try to parse our value
            double numericValue = double.NaN;
            // Parsing uses the current culture; text that is not a number brings up a message box
            // and leaves TimeSpan unchanged.
            if (!double.TryParse(displayText, out numericValue))
            {
                NotifyUserOfValueError(displayText);
                return;
            }

            // try to commit our change
            try
            {
                // A unit change alone reinterprets the same number: "65" switched from seconds to
                // minutes becomes 65 minutes, which the refresh then shows as "1.08" hours.
                if (view.SelectedTimeSpanUnits == TimeUnits.days)
                {
                    view.TimeSpan = TimeSpan.FromDays(numericValue);
                }
                else if (view.SelectedTimeSpanUnits == TimeUnits.hours)
                {
                    view.TimeSpan = TimeSpan.FromHours(numericValue);
                }
                else if (view.SelectedTimeSpanUnits == TimeUnits.minutes)
                {
                    view.TimeSpan = TimeSpan.FromMinutes(numericValue);
                }
                else
                {
                    view.TimeSpan = TimeSpan.FromSeconds(numericValue);
                }
                // Reached only once TimeSpan is set; a number outside the TimeSpan range makes the
                // From call throw, and the catch reports it with TimeSpan unchanged.
                view.SignalPropertyChanged("TimeSpanDisplayText");
            }
            catch (Exception)
            {
                // notify the user of our failure
                NotifyUserOfValueError(displayText);
            }
        }

        /// <summary>
        /// Shows a modal message box naming the rejected text; each caller returns afterwards
        /// without changing TimeSpan.
        /// </summary>
        private static void NotifyUserOfValueError(string value)
        {
            MessageBox.Show(
                "The value " + value + " is either invalid, incomplete, or out of range.",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
