using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Holds a message image, its text and an optional button. A click on the button runs
    /// ButtonClickEventHandler.
    /// </summary>
    internal class MessageViewModel : INotifyPropertyChanged
    {
        private BitmapSource _messageImage;
        private string _messageText;
        private string _messageButtonText;
        /// <summary>
        /// The button is enabled unless a caller turns it off.
        /// </summary>
        private bool _messageButtonEnabled = true;
        private bool _isButtonVisible;
        private Action _buttonClickDelegate;

        public BitmapSource MessageImage
        {
            get { return _messageImage; }
            set
            {
                _messageImage = value;
                SignalPropertyChanged("MessageImage");
            }
        }

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                SignalPropertyChanged("MessageText");
            }
        }

        public string MessageButtonText
        {
            get { return _messageButtonText; }
            private set
            {
                _messageButtonText = value;
                SignalPropertyChanged("MessageButtonText");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the message button is enabled.
        /// </summary>
        public bool MessageButtonEnabled
        {
            get { return _messageButtonEnabled; }
            set
            {
                // No PropertyChanged is raised here. Instead WPF commands are asked to re-query
                // CanExecute, so a command backed by CanClickMessageButton picks up the new state.
                _messageButtonEnabled = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsButtonVisible
        {
            get { return _isButtonVisible; }
            private set
            {
                _isButtonVisible = value;
                SignalPropertyChanged("IsButtonVisible");
            }
        }

        /// <summary>
        /// Read at click time, so the handler can be replaced at any moment.
        /// </summary>
        public Action ButtonClickEventHandler
        {
            get { return _buttonClickDelegate; }
            set { _buttonClickDelegate = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shows the message button.
        /// </summary>
        /// <param name="messageButtonText">the message button text</param>
        public void ShowMessageButton(string messageButtonText)
        {
            // The caption is set before the button is shown, so it never appears with the previous
            // text.
            MessageButtonText = messageButtonText;
            IsButtonVisible = true;
        }

        /// <summary>
        /// Hides the message button.
        /// </summary>
        public void HideMessageButton()
        {
            // The caption is kept, so a later ShowMessageButton call replaces it.
            IsButtonVisible = false;
        }

        /// <summary>
        /// Defines if the message button can be clicked.
        /// </summary>
        /// <returns>if the message button can be clicked</returns>
        public bool CanClickMessageButton()
        {
            return MessageButtonEnabled;
        }

        /// <summary>
        /// Defines the action to be made when the message button is clicked.
        /// </summary>
        public void ClickMessageButton()
        {
            // When no handler is set, a click does nothing.
            if (_buttonClickDelegate != null)
            {
                _buttonClickDelegate();
            }
        }

        /// <summary>
        /// Lets the GUI components know that the property is changed/updated so the data bindings in the GUI 
        /// can take place.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        private void SignalPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
