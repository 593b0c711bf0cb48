/*
 * Lets the user enter a time span as a number plus a unit chosen from seconds, minutes, hours or
 * days. CommitTimeSpanChange parses the text, converts it with the selected unit into _timeSpan
 * and raises TimeSpanChanged; it runs on Enter, on validation of the text box, and on unit
 * changes. Setting TimeSpan goes the other way: it shows the value in the largest non-zero unit,
 * with the unit-change handler detached so that display update commits nothing. Keystrokes that
 * would leave unparseable text are refused.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
   public partial class TimeSpanSelector : UserControl
   {
      public TimeSpanSelector()
      {
         InitializeComponent();

         // The list holds the enum names in declaration order, and CommitTimeSpanChange maps the
         // selected name back with Enum.Parse, so names and entries must agree.
         _timeSpanComboBox.Items.AddRange(Enum.GetNames(typeof(TimeUnits)));
      }

      #region  events

      public event EventHandler TimeSpanChanged;

      #endregion

      /// <summary>
      /// This is a static field that has a value used 
      /// when formatting text for the TextBox control.
      /// </summary>
      public static string NumberFormat = "#.##";

      private TimeSpan _timeSpan = TimeSpan.Zero;

      /// <summary>
      /// Returns false on empty text, unparseable text, or a value TimeSpan rejects, and shows a
      /// message box for each failure. Parsing uses the current culture.
      /// </summary>
      private bool CommitTimeSpanChange(string timeValue)
      {
         if (String.IsNullOrEmpty(timeValue))
         {
            NotifyUserOfValueError(timeValue);

            return false;
         }

         _timeSpanTextBox.SelectAll();
         double value = double.NaN;

         if (!double.TryParse(_timeSpanTextBox.Text, out value))
         {
            NotifyUserOfValueError(timeValue);

            return false;
         }

         // This parse runs outside the try; with no unit selected the value is taken as seconds.
         TimeUnits units = _timeSpanComboBox.SelectedItem == null ? TimeUnits.seconds : (TimeUnits)Enum.Parse(typeof(TimeUnits), (string)_timeSpanComboBox.SelectedItem);

         // The factory methods throw for values too large for a TimeSpan, and for NaN, which
         // TryParse accepts; a failure undoes the last text-box edit. For example, 1.5 with hours
         // gives 1:30:00.
         try
         {
            if (units == TimeUnits.days)
            {
               _timeSpan = TimeSpan.FromDays(value);
            }
            else if (units == TimeUnits.hours)
            {
               _timeSpan = TimeSpan.FromHours(value);
            }
            else if (units == TimeUnits.minutes)
            {
               _timeSpan = TimeSpan.FromMinutes(value);
            }
            else
            {
               _timeSpan = TimeSpan.FromSeconds(value);
            }

            SignalTimeSpanChanged();
         }
         catch (Exception)
         {
            _timeSpanTextBox.Undo();

            NotifyUserOfValueError(timeValue);

            return false;
         }

         return true;
      }

      /// <summary>
      /// Picks the unit from the largest non-zero component. For 90 minutes, Days is 0 and Hours is
      /// 1, so it shows "1.5" hours. One day and 30 minutes shows "1.02" days, since NumberFormat
      /// keeps at most two decimals. Negative spans have negative components and fall through to
      /// seconds.
      /// </summary>
      private void RefreshTimeSpanDisplay()
      {
         if (_timeSpan.Days > 0)
         {
            _timeSpanTextBox.Text = _timeSpan.TotalDays.ToString(NumberFormat);
            _timeSpanComboBox.SelectedItem = Enum.GetName(typeof(TimeUnits), TimeUnits.days);
         }
         else if (_timeSpan.Hours > 0)
         {
            _timeSpanTextBox.Text = _timeSpan.TotalHours.ToString(NumberFormat);
            _timeSpanComboBox.SelectedItem = Enum.GetName(typeof(TimeUnits), TimeUnits.hours);
         }
         else if (_timeSpan.Minutes > 0)
         {
            _timeSpanTextBox.Text = _timeSpan.TotalMinutes.ToString(NumberFormat);
            _timeSpanComboBox.SelectedItem = Enum.GetName(typeof(TimeUnits), TimeUnits.minutes);
         }
         else
         {
            string secondsText = _timeSpan.TotalSeconds.ToString(NumberFormat);
            // The "#.##" format renders zero as an empty string, so "0" is written instead.
            _timeSpanTextBox.Text = secondsText.Length == 0 ? "0" : secondsText;
            _timeSpanComboBox.SelectedItem = Enum.GetName(typeof(TimeUnits), TimeUnits.seconds);
         }
      }

      public TimeSpan TimeSpan
      {
         get { return _timeSpan; }
         set
         {
            _timeSpan = value;

            _timeSpanComboBox.SelectedIndexChanged -= _timeSpanComboBox_SelectedIndexChanged;

            RefreshTimeSpanDisplay();

            // The unit-change handler is attached only here, so unit changes commit nothing until
            // TimeSpan has been set once.
            _timeSpanComboBox.SelectedIndexChanged += _timeSpanComboBox_SelectedIndexChanged;
         }
      }

      enum TimeUnits
      {
         seconds,
         minutes,
         hours,
         days
      }

      private void SignalTimeSpanChanged()
      {
         EventHandler eventHandler = TimeSpanChanged;

         if (eventHandler != null)
            eventHandler(this, EventArgs.Empty);
      }

      private void NotifyUserOfValueError(string value)
      {
         MessageBox.Show("The value " + value + " is either invalid, incomplete, or out of range.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }

      #region Event Handlers

      /// <summary>
      /// Cancelling keeps focus in the text box until the text commits.
      /// </summary>
      private void _timeSpanTextBox_Validating(object sender, CancelEventArgs e)
      {
         e.Cancel = !CommitTimeSpanChange(_timeSpanTextBox.Text);
      }

      private void _timeSpanComboBox_SelectedIndexChanged(Object sender, EventArgs e)
      {
         CommitTimeSpanChange(_timeSpanTextBox.Text);
      }

      /// <summary>
      /// Enter commits and Escape undoes the last edit. Any other key is refused, backspace
      /// excepted, when the text with the selection replaced by that key would not parse. Typing
      /// "a" after "12" tests "12a" and is refused, and a lone "-" or "." is refused as well.
      /// </summary>
      private void _timeSpanTextBox_KeyPress(Object sender, KeyPressEventArgs e)
      {
         if (e.KeyChar == '\r')
         {
            e.Handled = true;

            CommitTimeSpanChange(_timeSpanTextBox.Text);

            return;
         }

         if (e.KeyChar == 27)
         {
            e.Handled = true;

            _timeSpanTextBox.Undo();
         }

         string testString = _timeSpanTextBox.Text.Remove(_timeSpanTextBox.SelectionStart, _timeSpanTextBox.SelectionLength).Insert(_timeSpanTextBox.SelectionStart, e.KeyChar.ToString());

         double result = double.NaN;

         if (!double.TryParse(testString, out result) && e.KeyChar != 0x08)
         {
            e.Handled = true;

            return;
         }
      }

      #endregion
   }
}
