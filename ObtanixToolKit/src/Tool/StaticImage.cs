/*
 * A PictureBox that stretches its image to fill the control and raises its own change events for
 * the image and its name. When the first image goes into an empty box, the control takes that
 * image's size, and later images keep whatever size it has. Setting ImageName also reports a
 * component change through IComponentChangeService when one is available. Services come from the
 * parent control, so outside a service-providing parent GetService returns null and only the event
 * fires.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(StaticImageDesigner))]
    internal class StaticImage : PictureBox, IServiceProvider
    {
        #region Construction

        public StaticImage()
        {
            SizeMode = PictureBoxSizeMode.StretchImage;
        }

        #endregion

        #region Events

        /// <summary>
        /// This event hides PictureBox.ImageChanged and is raised only by the Image setter below.
        /// </summary>
        public new event EventHandler ImageChanged;
        public event System.Action ImageNameChanged;

        #endregion

        #region Properties

        [Category("Appearance")]
        [Description("The image displayed.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(StaticImageDisplayedValueConverter))]
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                // Only the first image into an empty box sets the size. Replacing an existing
                // image keeps the current size.
                if ((base.Image == null) && (value != null))
                    Size = value.Size;
                
                base.Image = value;
                
                if (ImageChanged != null)
                    ImageChanged(this, new EventArgs());
            }
        }

        [Browsable(false)]
        public string ImageName
        {
            get { return _imageName; }
            set
            {
                _imageName = value;

                if (ImageNameChanged != null)
                    ImageNameChanged();

                // Telling the change service that the component changed lets a designer treat the
                // new name as an edit. The null member and values report the change without naming
                // a property.
                IComponentChangeService componentChange = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                if (componentChange != null)
                    componentChange.OnComponentChanged(this, null, null, null);                
            }
        }

        #endregion

        #region Methods

        public object GetService(Type serviceType)
        {
            // Service requests go to the parent only, and null is returned when the parent is not
            // a service provider.
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
                return null;

            return serviceProvider.GetService(serviceType);
        }
        #endregion

        #region Variables

        private string _imageName = null;
        #endregion
    }
}
