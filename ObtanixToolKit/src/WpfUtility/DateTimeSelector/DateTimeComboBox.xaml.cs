/*
 * A date-and-time drop-down control. A change to SelectedDateTime or TimeFormat splits the value
 * into the private SelectedDate and SelectedTime that the inner pickers use. OK rebuilds
 * SelectedDateTime from the date fields of one and the time fields of the other, closes the
 * drop-down and raises DateTimeSelected, while Cancel only closes it. Each change of
 * IsDropDownOpen raises DropDownOpenChanged and sets whether the toggle button takes hit tests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obtanix.ToolKit.WpfUtility.DateTimeSelector
{
    public partial class DateTimeComboBox : UserControl
    {
        public static readonly DependencyProperty ReadOnlyProperty    = DependencyProperty.Register("ReadOnly",         typeof(bool),     typeof(DateTimeComboBox), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsEditableProperty  = DependencyProperty.Register("IsEditable",       typeof(bool),     typeof(DateTimeComboBox), new UIPropertyMetadata(false));
        /// <summary>
        /// SetDateTime is passed as the property-changed callback, so the default value stays null.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register("SelectedDateTime", typeof(DateTime?), typeof(DateTimeComboBox), new UIPropertyMetadata(SetDateTime));

        private static readonly DependencyProperty SelectedDateProperty    = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(DateTimeComboBox), new UIPropertyMetadata(null));
        private static readonly DependencyProperty SelectedTimeProperty    = DependencyProperty.Register("SelectedTime", typeof(DateTime), typeof(DateTimeComboBox), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TextProperty             = DependencyProperty.Register("Text"        , typeof(string)  , typeof(DateTimeComboBox), new UIPropertyMetadata(null));
        /// <summary>
        /// A format change re-runs SetDateTime and pushes the current value into the date and time
        /// parts again.
        /// </summary>
        public static readonly DependencyProperty TimeFormatProperty       = DependencyProperty.Register("TimeFormat"  , typeof(string)  , typeof(DateTimeComboBox), new UIPropertyMetadata(SetDateTime));
        public static readonly DependencyProperty IsDropDownOpenProperty   = DependencyProperty.Register("IsDropDownOpen", typeof(bool)    , typeof(DateTimeComboBox), new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

        public static readonly RoutedEvent DropDownOpenChangedEvent = EventManager.RegisterRoutedEvent("DropDownOpenChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateTimeComboBox));
        public static readonly RoutedEvent DateTimeSelectedEvent    = EventManager.RegisterRoutedEvent("DateTimeSelected"   , RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateTimeComboBox));

        public DateTimeComboBox()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public DateTime? SelectedDateTime
        {
            get { return (DateTime?)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        private static void SetDateTime(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimeComboBox dateTimeComboBox = (DateTimeComboBox)d;
            // A null value leaves the previous date and time parts in place.
            if (dateTimeComboBox.SelectedDateTime.HasValue == false) return;
            DateTime dateTime = dateTimeComboBox.SelectedDateTime.Value;
            dateTimeComboBox.SelectedDate = dateTime.Date;
            // SelectedTime keeps the whole value, date included: 14:30 on some day gives that day
            // at midnight for SelectedDate and the full value for SelectedTime. OkButton_Click
            // reads only its time-of-day fields.
            dateTimeComboBox.SelectedTime = dateTime;
        }

        private DateTime SelectedDate
        {
            get
            {
                return (DateTime)GetValue(SelectedDateProperty);
            }
            set
            {
                SetValue(SelectedDateProperty, value);
            }
        }

        private DateTime SelectedTime
        {
            get { return (DateTime)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string TimeFormat
        {
            get { return (string)GetValue(TimeFormatProperty); }
            set { SetValue(TimeFormatProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dateTimeComboBox = d as DateTimeComboBox;
            var newValue             = (bool)e.NewValue;

            // When the named toggle button is not available, only the event below is raised.
            if(dateTimeComboBox._toggleButton != null)
            {
                // While the drop-down is open the toggle button takes no hit tests. The change is
                // queued on the dispatcher at Normal priority and is not applied inside the
                // property callback.
                dateTimeComboBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        dateTimeComboBox._toggleButton.IsHitTestVisible = !newValue;
                    }));
            }

            // Raised for both opening and closing, before the queued hit-test change has run.
            var evnt = new RoutedEventArgs(DropDownOpenChangedEvent);
            dateTimeComboBox.RaiseEvent(evnt);
        }

        public event RoutedEventHandler DropDownOpenChanged
        {
           add    {   AddHandler(   DropDownOpenChangedEvent, value); }
           remove {RemoveHandler(   DropDownOpenChangedEvent, value); }
        }

        public event RoutedEventHandler DateTimeSelected
        {
            add    { AddHandler(DateTimeSelectedEvent, value); }
            remove { RemoveHandler(DateTimeSelectedEvent, value); }
        }

        // When the user releases the mouse on anything in the callendar,
        // the captured mouse image should be cleared and the mouse image
        // should be restored to the default. The callendar doesn't release
        // the mouse itself, so that must be done here
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (Mouse.Captured is Calendar || Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The date fields come from the calendar part and the time fields, down to
            // milliseconds, from the time part; the constructor used gives the result an
            // Unspecified kind.
            SelectedDateTime = new DateTime (
                                            SelectedDate.Year,
                                            SelectedDate.Month,
                                            SelectedDate.Day,
                                            SelectedTime.Hour,
                                            SelectedTime.Minute,
                                            SelectedTime.Second,
                                            SelectedTime.Millisecond);

            // The drop-down is closed before DateTimeSelected is raised, so handlers see the new
            // value with the drop-down shut.
            IsDropDownOpen = false;

            var evnt = new RoutedEventArgs(DateTimeSelectedEvent);
            RaiseEvent(evnt);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsDropDownOpen = false;
        }

        private void _label_MouseUp(object sender, RoutedEventArgs e)
        {
            // Clicking the label opens or closes the drop-down only when the control is editable
            // and not read-only; if IsChecked is null, negating it leaves it null.
            if (ReadOnly == false && IsEditable == true)
            {
                _toggleButton.IsChecked = !_toggleButton.IsChecked;
            }
        }
    }
}
