/*
 * Holds an optional image key for one combo box entry; a null key means the entry is drawn with
 * text only.
 */
namespace Obtanix.ToolKit
{
    public class ImageComboBoxItem
    {

        private string _imageKey;

        public ImageComboBoxItem() { }

        public ImageComboBoxItem(string imageKey)
        {
            _imageKey = imageKey;
        }

        public string ImageKey
        {
            get { return _imageKey; }
            set { _imageKey = value; }
        }

    } //End of class ImageComboBoxItem
}
