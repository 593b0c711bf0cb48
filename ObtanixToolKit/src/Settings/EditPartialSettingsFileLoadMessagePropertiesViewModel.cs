/*
 * Dialog view model that loads a settings file's load message and warning flag into three bindable
 * properties and writes them back on request. InitializeProperties fills the properties from the
 * SettingsFile in the constructor, and nothing is written to the file until
 * EditPartialSettingsMessageProperties is called. Each setter raises PropertyChanged on every
 * assignment, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows;
using Obtanix.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    class EditPartialSettingsFileLoadMessagePropertiesViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private bool _showMessageOnLoad;
        private bool _showWarningIcon;
        private string _messageText;
        private readonly SettingsFile _settingsFile;

        public EditPartialSettingsFileLoadMessagePropertiesViewModel(Window view, Window owner, SettingsFile settingsFile)
            : base(view, owner)
        {
            _settingsFile = settingsFile;
            InitializeProperties();
        }

        public bool ShowMessageOnLoad
        {
            get { return _showMessageOnLoad; }
            set
            {
                _showMessageOnLoad = value;
                SignalPropertyChanged("ShowMessageOnLoad");
            }
        }

        public bool ShowWarningIcon
        {
            get { return _showWarningIcon; }
            set
            {
                _showWarningIcon = value;
                SignalPropertyChanged("ShowWarningIcon");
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An unchecked ShowMessageOnLoad stores an empty string as the load message, discarding
        /// the edited text; the warning flag is stored either way.
        /// </summary>
        public void EditPartialSettingsMessageProperties()
        {
            _settingsFile.LoadMessage = ShowMessageOnLoad ? MessageText : string.Empty;
            _settingsFile.ShowLoadMessageAsWarning = ShowWarningIcon;
        }

        /// <summary>
        /// A null or whitespace-only load message, such as "  ", becomes empty text with
        /// ShowMessageOnLoad false; any other message is shown as it is, with the box checked.
        /// </summary>
        private void InitializeProperties()
        {
            MessageText = string.IsNullOrWhiteSpace(_settingsFile.LoadMessage) ? string.Empty : _settingsFile.LoadMessage;
            ShowMessageOnLoad = !string.IsNullOrWhiteSpace(_settingsFile.LoadMessage);
            ShowWarningIcon = _settingsFile.ShowLoadMessageAsWarning;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
