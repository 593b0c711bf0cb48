/*
 * Pairs a fixed string value with a changeable image. The image name is not stored; it is looked
 * up from ImageRepository each time it is read. ImageChanged fires when a different image is
 * assigned.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Drawing;

    public class ValueImagePairing
    {
        #region Variables
        private readonly string _value;
        private Image _image;
        public event Action ImageChanged;
        #endregion

        #region Constructor
        public ValueImagePairing(string value, Image image)
        {
            this._value = value;
            this._image = image;
        }
        #endregion

        #region Properties
        public string Value
        {
            get
            {
                return this._value;
            }
        }

        public string ImageName
        {
            get
            {
                // The lookup runs on every read, so the name follows whatever the repository
                // currently holds for this image.
                return ImageRepository.Singleton.GetName(this._image);
            }
        }

        public Image Image
        {
            get
            {
                return this._image;
            }

            set
            {
                // Compares references, so assigning the same Image object again raises no event.
                if (this._image != value)
                {
                    this._image = value;

                    if (this.ImageChanged != null)
                    {
                        this.ImageChanged();
                    }
                }
            }
        }
        #endregion
    }
}
