/*
 * Bindable state for a progress display: message and progress text, minimum, maximum, step,
 * current value and indeterminate mode. PerformStep moves the value forward by one step. Every
 * setter stores the value and raises PropertyChanged, even when the value is unchanged. The
 * property name is passed as a lambda expression to a Notify extension on the event.
 */
using System;
using Obtanix.ToolKit.Tool;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obtanix.ToolKit
{
    internal class ProgressViewModel : INotifyPropertyChanged
    {
        #region Properties

        private string _messageText;
        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                _messageText = value;
                SignalPropertyChanged(() => MessageText);
            }
        }

        private string _progressText;
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
                SignalPropertyChanged(() => ProgressText);
            }
        }

        /// <summary>
        /// The bar starts at 1 of 1 to 100, advancing by 1.
        /// </summary>
        private int _progressMinimum = 1;
        public int ProgressMinimum
        {
            get
            {
                return _progressMinimum;
            }
            set
            {
                _progressMinimum = value;
                SignalPropertyChanged(() => ProgressMinimum);
            }
        }

        private int _progressMaximum = 100;
        public int ProgressMaximum
        {
            get
            {
                return _progressMaximum;
            }
            set
            {
                _progressMaximum = value;
                SignalPropertyChanged(() => ProgressMaximum);
            }
        }

        private int _progressStep = 1;
        public int ProgressStep
        {
            get
            {
                return _progressStep;
            }
            set
            {
                _progressStep = value;
                SignalPropertyChanged(() => ProgressStep);
            }
        }

        private int _progressValue = 1;
        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                SignalPropertyChanged(() => ProgressValue);
            }
        }

        private bool _isIndeterminate;
        public bool IsIndeterminate
        {
            get
            {
                return _isIndeterminate;
            }
            set
            {
                _isIndeterminate = value;
                SignalPropertyChanged(() => IsIndeterminate);
            }
        }

        #endregion

        #region Methods

        public ProgressViewModel() { }

        /// <summary>
        /// Adds ProgressStep to ProgressValue through its setter, so a notification is raised. For
        /// example, with value 1 and step 1 the value becomes 2. Nothing here clamps the value to
        /// ProgressMaximum.
        /// </summary>
        public void PerformStep()
        {
            ProgressValue += ProgressStep;
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The lambda, such as () =&gt; ProgressValue, names the property, so the name is not
        /// written as a string.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion
    }
}
