/*
 * Backs a file-picking view. ClickBrowseButton shows an Open or Save As dialog, chosen by
 * DialogType and set up with FileFilter and InitialDirectory. A confirmed choice sets FileName and
 * clears ErrorMessage. Every property setter raises PropertyChanged, and a FileName change also
 * raises FileNameChanged. Setting ErrorMessage also drives ErrorImage, so the view's error icon
 * follows the message text.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using Microsoft.Win32;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Wizard
{
    internal class FileSelectionViewModel : INotifyPropertyChanged
    {
        public enum FileDialogType
        {
            /// <summary>Displays an Open style dialog.</summary>
            OpenFile,

            /// <summary>Displays a Save As style dialog.</summary>
            SaveFile,
        }

        private string _message;
        private string _errorMessage;
        private string _fileName;
        private BitmapSource _errorImage;

        private bool _useAsDefaultDirectory;


        //have a setter in order to configure the dialog type
        public FileDialogType DialogType { private get; set; }

        /// <summary>
        /// Gets or sets the filter that is used to filter out the selectable files.
        /// </summary>
        public string FileFilter { private get; set; }

        /// <summary>
        /// Gets or sets the initial directory that is shown when you open the file selection window.
        /// </summary>
        public string InitialDirectory { get; set; }

        public FileSelectionViewModel()
        {
            // The default prompt is set through the property, so any listener already attached
            // would see the change.
            Message = "Click 'Browse' to select the file.";
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                SignalPropertyChanged(() => Message);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                SignalPropertyChanged(() => ErrorMessage);

                // Any non-empty text shows the error icon, while null or "" clears it, so clearing
                // the message is enough to hide the icon.
                if (string.IsNullOrEmpty(value) == false)
                {
                    ErrorImage = SystemIcons.Error;
                }
                else
                {
                    ErrorImage = null;
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                SignalPropertyChanged(() => FileName);

                // This fires on every assignment, even when the same name is set again.
                OnFileNameChanged();
            }
        }

        public BitmapSource ErrorImage
        {
            get { return _errorImage; }
            set
            {
                _errorImage = value;
                SignalPropertyChanged(() => ErrorImage);
            }
        }

        public bool UseAsDefaultDirectory
        {
            get { return _useAsDefaultDirectory; }
            set
            {
                _useAsDefaultDirectory = value;
                SignalPropertyChanged(() => UseAsDefaultDirectory);
            }
        }

        /// <summary>
        /// The property is named by an expression rather than a string literal.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action FileNameChanged;

        private void OnFileNameChanged()
        {
            if (FileNameChanged != null)
            {
                FileNameChanged();
            }
        }

        public void ClickBrowseButton()
        {

            // DialogType defaults to OpenFile. A value outside the two cases opens no dialog but
            // still clears the error and raises FileNameChanged.
            switch (DialogType)
            {
                case FileDialogType.OpenFile:
                    if (Browse(new OpenFileDialog()) == false)
                    {
                        return;
                    }
                    break;
                case FileDialogType.SaveFile:
                    if (Browse(new SaveFileDialog()) == false)
                    {
                        return;
                    }
                    break;
            }

            // This is reached only after a confirmed dialog, or for an unmatched DialogType.
            // Because the FileName setter already raised FileNameChanged, subscribers see that
            // event twice for each successful browse.
            ErrorMessage = string.Empty;
            OnFileNameChanged();
        }

        public bool Browse(FileDialog dialog)
        {
            // The filter and the start directory are applied again on every browse, so changes
            // between clicks take effect.
            dialog.Filter = FileFilter;
            dialog.InitialDirectory = InitialDirectory;
            bool? result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and both a cancel (false) and null count as no
            // choice, which leaves FileName unchanged.
            if (result == false || result == null)
                return false;
            FileName = dialog.FileName;

            return true;
        }
    }
}
