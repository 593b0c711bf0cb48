/*
 * Provides one shared list of 16 by 16, 32-bit icons for toolkit components. The first access to
 * Singleton builds it, and the instance is kept in a static field so the list lives on. Images
 * gives the index of each icon, so the order of the Add calls in the constructor must match the
 * enum values.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides a list of images for the ToolKit components. 
    /// </summary>
    public class ComponentImageList : Control
    {
        #region Construction

        public ComponentImageList()
        {
            InitializeComponent();

            // These five adds must stay in the same order as the Images values 0 through 4.
            _imageList.Images.Add(Resources.Error);
            _imageList.Images.Add(Resources.Lock);
            _imageList.Images.Add(Resources.ErrorCheckBox);
            _imageList.Images.Add(Resources.LockCheckBox);
            _imageList.Images.Add(Resources.Disconnect);
        }

        #endregion

        #region Definitions

        /// <summary>
        /// Provides the zero-based index of the available images.
        /// </summary>
        public enum Images
        {
            /// <summary>
            /// -1 is the ImageIndex value for showing no image on a Label.
            /// </summary>
            NoImage = -1,
            Error = 0,
            Restricted = 1,
            CheckedError = 2,
            CheckedRestricted = 3,
            Disconnected = 4
        };

        #endregion

        #region Properties

        public static ImageList Singleton
        {
            get
            {
                // Built on first access and reused after that. Callers get only the ImageList,
                // never the control that owns it.
                if (_singleton != null)
                    return _singleton._imageList;

                _singleton = new ComponentImageList();
                return _singleton._imageList;
            }
        }

        #endregion

        #region Variables

        private IContainer _components = null;
        private ImageList _imageList = null;
        private static ComponentImageList _singleton = null;

        #endregion

        #region Methods

        private void InitializeComponent()
        {
            _components = new Container();
            _imageList = new ImageList(_components);

            // _imageList
            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageSize = new Size(16, 16);
        }

        #endregion
    }
}
