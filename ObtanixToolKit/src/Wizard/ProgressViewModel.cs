/*
 * Holds the state of a progress display: a header, a message, and a progress value with its
 * MinValue and MaxValue bounds. Each setter stores its value and raises PropertyChanged with the
 * property name, so bound controls refresh.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obtanix.ToolKit.Wizard
{
    public class ProgressViewModel : INotifyPropertyChanged
    {
        private double _progress;
        private double _minValue;
        /// <summary>
        /// The range starts as 0 to 1, so with the defaults a Progress of 0.25 sits a quarter of
        /// the way along.
        /// </summary>
        private double _maxValue = 1;
        private string _message;
        private string _headerMessage;

        public string HeaderMessage
        {
            get { return _headerMessage; }
            set
            {
                _headerMessage = value;
                // The string must match the property name exactly, or bindings will miss the
                // update.
                SignalPropertyChanged("HeaderMessage");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                SignalPropertyChanged("Message");
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                SignalPropertyChanged("MaxValue");
            }
        }

        public double MinValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                SignalPropertyChanged("MinValue");
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                // The value is stored as given and is not checked against MinValue or MaxValue.
                // The bounds are not kept in order either, so callers must keep them consistent.
                _progress = value;
                SignalPropertyChanged("Progress");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets the GUI components know that the property is changed/updated so the data bindings in the GUI 
        /// can take place.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        private void SignalPropertyChanged(String propertyName)
        {
            // When no handler is attached, no event is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
