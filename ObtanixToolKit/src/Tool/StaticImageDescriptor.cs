namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    using Obtanix.ToolKit.Tool.UndoRedo;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.Utility;

    /// <summary>
    /// Designer-side model of a static image: holds the image, its repository name and its bounds,
    /// and routes every change through an edit operation so it can be undone.
    /// </summary>
    [Serializable]
    public class StaticImageDescriptor
        : Node, IControlDescriptor
    {
        /// <summary>
        /// Image coupled to the control
        /// </summary>
        private Image _image;

        /// <summary>
        /// Name of the static image (this the identifier of the image in the image repository)
        /// </summary>
        [NonSerialized]
        private string _imageName;

        /// <summary>
        /// Size and location of the static image
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 100, 50);

        /// <summary>
        /// One binding collection per design-mode control created from this descriptor, keyed by
        /// that control; entries are removed when the control is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Backup copy constructor.
        /// </summary>
        /// <param name="descriptor">
        /// the static image descriptor to copy.
        /// </param>
        private StaticImageDescriptor(StaticImageDescriptor descriptor)
        {
            // The copy takes over bounds, image and name but no bindings, so the new descriptor
            // starts unbound to any control.
            this._bounds = descriptor._bounds;
            this._image = descriptor._image;
            this._imageName = descriptor._imageName;
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public StaticImageDescriptor()
        {
        }

        #region ISerializable Members

        /// <summary>
        /// deserialization constructor
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
        protected StaticImageDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The image name is not stored in the stream; it is rebuilt from the repository by
            // looking up the deserialized image.
            this._bounds = info.Get<Rectangle>("Bounds");
            this.Image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
            // Set through the properties, so even deserialization produces edit operations and
            // change notifications.
            this.ImageName = ImageRepository.Singleton.GetName(this.Image);
        }

        /// <summary>
        /// Serialize control state.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", this._bounds);
            // Only bounds and image are written; the name is restored from the repository on load.
            ImageRepository.Singleton.SerializeImage(this.Image, "Image", info, context);
        }

        #endregion

        /// <summary>
        /// Detaches from every bound control before clearing, so a later Disposed event from one of
        /// them cannot call back into this descriptor.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> bindingPair in this._bindings)
            {
                bindingPair.Key.Disposed -= this.StaticImage_Disposed;
                bindingPair.Value.Dispose();
            }

            this._bindings.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Gets the static image. This file can be a image file (bmp, jpg, ...)
        /// or a ".resources" file which is a compiled Resx file containg
        /// one ore multiple images.
        /// </summary>
        public Image Image
        {
            get
            {
                return this._image;
            }

            set
            {
                // The operation captures the old value before the field is overwritten; building
                // it after the assignment would record the new image as both old and new.
                EditImageOperation imageEditDescriptor = new EditImageOperation(
                    this,
                    "Image",
                    this._image,
                    value);

                this._image = value;

                this.SignalPropertyChanged(imageEditDescriptor);

            }
        }

        /// <summary>
        /// Gets the name of the image. This name is the internal representation to identify the image. The type of the file must
        /// be one of the supported formats from the MSDN website (http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfSystemDrawingImagingImageFormatClassTopic.asp)
        /// </summary>
        public string ImageName
        {
            get
            {
                return this._imageName;
            }

            set
            {
                // Same order as Image: old value captured first, then assigned, then signalled.
                EditOperation<string> imageNameEditDescriptor = new EditOperation<string>(
                   this,
                   "ImageName",
                   this._imageName,
                   value);

                this._imageName = value;
                this.SignalPropertyChanged(imageNameEditDescriptor);
            }
        }

        /// <summary>
        /// Gets or sets the location of the static image (top, left coordinates).
        /// </summary>
        public Point Location
        {
            get
            {
                return this._bounds.Location;
            }

            set
            {
                // The undo record holds the whole rectangle before and after, with only the
                // location changed, e.g. (0,0,100,50) to (10,20,100,50).
                EditBoundsOperation boundsEditDescriptor = new EditBoundsOperation(
                    this,
                    "Location",
                    this._bounds,
                    new Rectangle(value, this.Size));

                // Rectangle is a struct, so this changes the stored field in place rather than a
                // copy.
                this._bounds.Location = value;
                this.SignalPropertyChanged(boundsEditDescriptor);
            }
        }

        /// <summary>
        /// Gets or sets the size (width, height) of the static image
        /// </summary>
        public Size Size
        {
            get
            {
                return this._bounds.Size;
            }

            set
            {
                // Only the size changes, the location stays put, e.g. (0,0,100,50) to
                // (0,0,200,80).
                EditBoundsOperation boundsEditDescriptor = new EditBoundsOperation(
                    this,
                    "Size",
                    this._bounds,
                    new Rectangle(this.Location, value));

                this._bounds.Size = value;
                this.SignalPropertyChanged(boundsEditDescriptor);
            }
        }

        /// <summary>
        /// Creates a copy of this descriptor.
        /// </summary>
        /// <returns>the copied descriptor</returns>
        public IControlDescriptor DeepCopy()
        {
            return new StaticImageDescriptor(this);
        }

        /// <summary>
        /// Moves the binding for this control from the original descriptor to the copy, so the
        /// control then tracks the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            StaticImageDescriptor copy = new StaticImageDescriptor(this);

            if (this._bindings.ContainsKey(control))
            {
                // Removing must come first: AddBindings uses Dictionary.Add, and the handler moves
                // from one descriptor to the other.
                this.RemoveBindings(control as StaticImage);
                copy.AddBindings(control as StaticImage);
            }

            return copy;
        }

        /// <summary>
        /// Create the coupled static image.
        /// </summary>
        /// <param name="isInDesignMode">indicates if this canvas is diplayed it design mode (creation or edit) or not</param>
        /// <param name="serviceProvider">service provider</param>
        /// <returns>created control</returns>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            StaticImage staticImage = new StaticImage();

            staticImage.Tag = this;
            staticImage.Image = this._image;
            staticImage.ImageName = this._imageName;
            staticImage.Bounds = this._bounds;

            // Bindings only in design mode; at run time the control does not follow later
            // descriptor edits.
            if (isInDesignMode)
            {
                this.AddBindings(staticImage);
            }

            return staticImage;
        }

        private void AddBindings(StaticImage staticImage)
        {
            staticImage.Disposed += this.StaticImage_Disposed;
            // Dictionary.Add throws if this control is already bound, so each control can be bound
            // only once per descriptor.
            this._bindings.Add(staticImage, new BindingCollection(this, staticImage, "Image", "Location", "Size"));
        }

        private void RemoveBindings(StaticImage staticImage)
        {
            staticImage.Disposed -= this.StaticImage_Disposed;
            this._bindings[staticImage].Dispose();
            this._bindings.Remove(staticImage);
        }

        /// <summary>
        /// Drops the entry once its control goes away, so the dictionary does not keep a disposed
        /// control alive.
        /// </summary>
        private void StaticImage_Disposed(object sender, EventArgs e)
        {
            this.RemoveBindings(sender as StaticImage);
        }

        #region Implementation of IGraphElement

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderStaticImage(
                this.Image,
                this.Location,
                this.Size,
                this.IsShared);
        }

        #endregion
    }
}
