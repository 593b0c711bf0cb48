/*
 * Represents one recently used file as a short display name plus its full path, both fixed at
 * construction, with a property-change event that derived entries can raise.
 */
using System.ComponentModel;
using System.IO;

namespace Obtanix.ToolKit
{
    public class FileMruItem : INotifyPropertyChanged
    {
        public FileMruItem(string filePath)
        {
            // Path.GetFileName keeps only the text after the last directory separator, so
            // "C:\work\a.dat" gives "a.dat".
            FileName = Path.GetFileName(filePath);
            FilePath = filePath;
        }

        public string FileName { get; private set; }
        public string FilePath { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
