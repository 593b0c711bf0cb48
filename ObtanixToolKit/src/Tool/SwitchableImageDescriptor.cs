/*
 * Describes an image control that shows one picture per value of a Boolean-like or
 * enumerated-integer parameter, plus a fallback "else" picture for any other value. The descriptor
 * holds the bounds, the parameter name, the value-to-image dictionary, the else image and a
 * continuous-update flag. Each property setter first builds an undo operation holding the old and
 * new values, then changes the field and signals the change. CreateControl builds a
 * ToolKitImagePanel from these fields; in design mode a BindingCollection per panel links the
 * listed properties until the panel is disposed. Serialization stores images through
 * ImageRepository under indexed keys. The deserializing constructor also reads older document
 * versions, and the oldest of these finish loading only after the whole document has been read.
 */
#region --- Using Directives ---
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
#endregion

namespace Obtanix.ToolKit.Tool
{
    /// <summary>A descriptor class for specialized image control</summary>
    [Serializable]
    public class SwitchableImageDescriptor : Node, IControlDescriptor, IParameterAssociate, ICompatibleTypesFilterProvider
    {
        #region --- Construction and Destruction ---

        /// <summary>
        /// Copies the bounds, images, else image and update flag, and builds a new
        /// ToolParameterName from the source's. Bindings are not copied, so the copy starts with no
        /// linked controls. The entries go into this instance's own dictionary from the field
        /// initializer, but the Image objects are shared with the source.
        /// </summary>
        private SwitchableImageDescriptor(SwitchableImageDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            foreach (string key in descriptor._images.Keys)
            {
                // The Images getter returns a new copy of the whole dictionary on each read, so
                // this lookup copies once per key; the value found is still the source's Image
                // object.
                _images.Add(key, descriptor.Images[key]);
            }
            _elseImage = descriptor._elseImage;
            _updateContinuously = descriptor._updateContinuously;
        }

        /// <summary>Ctor for SwitchableImageDescriptor</summary>
        /// <param name="toolParameterName">The name of the parameter associated with this control</param>
        /// <param name="parameterDescriptor">The Tool's Parameter Descriptor</param>
        public SwitchableImageDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // InitializeImages throws ArgumentException for unsupported data types, so in that
            // case the parameter name is never stored.
            InitializeImages(parameterDescriptor);
            _toolParameterName = toolParameterName;
        }

        /// <summary>Initializes a ToolKitImageDescriptor from a serialization stream.</summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The context of the serialization operation.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">
        ///     The class name is null or <see cref="System.Runtime.Serialization.SerializationInfo.ClassName"/> is zero.
        /// </exception>
        protected SwitchableImageDescriptor(SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
            _bounds = info.Get<Rectangle>("Bounds");

            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
            // Chooses the stream layout by document version. A null context (not a document load)
            // or a version of 25 or more uses the indexed layout. 22 to 24 read a whole
            // dictionary, and 21 or less defer the images until the document is finished. For
            // example, a version of 23 takes the middle branch.
            if (documentContext == null || documentContext.Version > 24)
            {
                // ImagesCount is read once into i, and names and images are paired by the same
                // index, matching what GetObjectData writes. A count of 2 reads EnumElementName0
                // with Image0, then EnumElementName1 with Image1.
                for (int i = info.GetInt32("ImagesCount"), j = 0; j < i; j++)
                {
                    string parameterValue = info.GetString("EnumElementName" + j);
                    Image image = ImageRepository.Singleton.DeserializeImage("Image" + j, info, context);
                    // Dictionary.Add throws on a duplicate value name in the stream.
                    _images.Add(parameterValue, image);
                }
                _elseImage = ImageRepository.Singleton.DeserializeImage("_toolKitImage.ElseImage", info, context);
            }
            else if (documentContext.Version > 21)
            {
                // A Dictionary restored by the formatter is not filled until its OnDeserialization
                // runs, which OnDeserialized does for this version range.
                _images = (Dictionary<string, Image>)info.GetValue("_toolKitImage.Images", typeof(Dictionary<string, Image>));
                _elseImage = ImageRepository.Singleton.DeserializeImage("_toolKitImage.ElseImage", info, context);
            }
            else
            {
                // Only reachable with a non-null context at version 21 or less. The bitmap
                // dictionary is parked in the context under this object and field name, and
                // DeserializationFinished collects it once the whole document is loaded.
                documentContext.StoreTemporary(info.GetValue("_toolKitImage.Images", typeof(Dictionary<string, Bitmap>)), this, "_toolKitImage.Images");
                documentContext.DeserializationFinished += DeserializationFinished;
                // The transparent colour is kept in a field so DeserializationFinished can apply
                // it later to the parked bitmaps.
                _transparentColor = (Color)info.GetValue("_toolKitImage.TransparentColor", typeof(Color));
                _elseImage = ImageRepository.Singleton.DeserializeImage("_toolKitImage.ElseImage", info, context);
                // The else image gets transparency now; the dictionary bitmaps get it only in
                // DeserializationFinished.
                SetTransparentColor(_elseImage);
            }

            if (documentContext == null || documentContext.Version > 29)
            {
                _updateContinuously = info.GetBoolean("_updateContinuously");
            }
            else
            {
                // Documents of version 29 or less have no stored flag, and their images default to
                // updating continuously.
                _updateContinuously = true;
            }

            // Newer streams hold a full ToolParameterName; older ones hold only a ParameterName,
            // which is wrapped here with a null device name.
            if (info.CanGetValue("_toolKitImage.ParameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName)info.GetValue("_toolKitImage.ParameterName", typeof(ToolParameterName));
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("_toolKitImage.ParameterName", typeof(ParameterName)));
            }
        }

        /// <summary>
        /// Runs after this object is deserialized, but does work only for versions 22 to 24. Newer
        /// versions are complete already, and 21 or less are handled by DeserializationFinished.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
            if (documentContext == null || documentContext.Version > 24)
            {
                return;
            }

            if (documentContext.Version > 21)
            {
                //needed for the old format of .TDF file because when images are serialized directly
                //as bitmaps, .Net lost track off the library there are in
                _images.OnDeserialization(null);
                // Must follow OnDeserialization, because before it the dictionary has no entries
                // to map.
                EnsureImagesAreInRepository();
                return;
            }
        }

        /// <summary>
        /// Subscribed only in the oldest-format branch of the deserializing constructor. A null
        /// result means nothing was parked, or the parked value was not a bitmap dictionary.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            Dictionary<string, Bitmap> images = context.RetrieveTemporary(this, "_toolKitImage.Images") as Dictionary<string, Bitmap>;
            if (images == null)
            {
                return;
            }

            Dictionary<string, Bitmap>.Enumerator imagesToImportEnumerator = images.GetEnumerator();
            Dictionary<string, Image> importedImages = new Dictionary<string, Image>();
            while (imagesToImportEnumerator.MoveNext())
            {
                importedImages.Add(imagesToImportEnumerator.Current.Key, imagesToImportEnumerator.Current.Value);
                // Transparency is applied to each bitmap in place before the repository lookup
                // below, so the lookup receives the already modified bitmaps.
                SetTransparentColor(imagesToImportEnumerator.Current.Value);
            }
            _images = importedImages;
            this.EnsureImagesAreInRepository();
        }

        /// <summary>Initializes a ToolKitImageDescriptor to the state of another object.</summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The <see cref="StreamingContext"/>context of the serialization operation.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">
        ///     The class name is null or <see cref="System.Runtime.Serialization.SerializationInfo.ClassName"/> is zero.
        /// </exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always writes the indexed layout, the flag and a full ToolParameterName, all of
            // which the constructor's first branch reads back.
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("ImagesCount", _images.Count);
            info.AddValue("_updateContinuously", _updateContinuously);
            // The shared counter gives each key and its image the same index, so enumeration order
            // does not matter on reload.
            int i = 0;
            Dictionary<string, Image>.Enumerator imagesEnumerator = _images.GetEnumerator();
            while (imagesEnumerator.MoveNext())
            {
                info.AddValue("EnumElementName" + i, imagesEnumerator.Current.Key);
                ImageRepository.Singleton.SerializeImage(imagesEnumerator.Current.Value, "Image" + i, info, context);
                i++;
            }
            info.AddValue("_toolKitImage.ParameterName", _toolParameterName);
            ImageRepository.Singleton.SerializeImage(_elseImage, "_toolKitImage.ElseImage", info, context);
        }

        /// <summary>
        /// Acts only on Bitmap instances whose raw format is BMP, JPEG or TIFF. Other formats such
        /// as PNG or GIF, and any non-Bitmap image, are left unchanged. _transparentColor is
        /// assigned only when reading the oldest documents.
        /// </summary>
        private void SetTransparentColor(Image image)
        {
            Bitmap bmp = image as Bitmap;
            if (bmp == null)
            {
                return;
            }

            if (bmp.RawFormat.Equals(ImageFormat.Bmp) || bmp.RawFormat.Equals(ImageFormat.Jpeg) || bmp.RawFormat.Equals(ImageFormat.Tiff))
            {
                bmp.MakeTransparent(_transparentColor);
            }
        }

        /// <summary>
        /// Builds a new dictionary with the same keys and replaces each value with the repository's
        /// FindEquivalentImage result. The else image is not touched.
        /// </summary>
        private void EnsureImagesAreInRepository()
        {
            //replace images serialized directly as Bitmap objects
            ImageRepository imageService = ImageRepository.Singleton;
            Dictionary<string, Image>.Enumerator imagesToCheckEnumerator = _images.GetEnumerator();
            Dictionary<string, Image> internalImages = new Dictionary<string, Image>();
            while (imagesToCheckEnumerator.MoveNext())
            {
                internalImages.Add(imagesToCheckEnumerator.Current.Key, imageService.FindEquivalentImage(imagesToCheckEnumerator.Current.Value));
            }
            _images = internalImages;
        }

        /// <summary>Clean up all resources for this instance of SwitchableImageDescriptor</summary>
        public override void Dispose()
        {
            // Each panel's Disposed handler is detached and its binding collection disposed. The
            // dictionary is cleared only after the loop, because removing entries inside the
            // foreach would throw.
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= ToolKitImage_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }
        #endregion

        #region --- Member Functions ---

        private void InitializeImages(ParameterDescriptor parameterDescriptor)
        {
            _images = new Dictionary<string, Image>();
            // An enumerated integer gets one entry per element name. A Boolean or bit-field
            // Boolean gets the two keys Boolean.TrueString and Boolean.FalseString ("True" and
            // "False"). Every entry and the else image start as the repository's default image.
            if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
            {
                foreach (EnumerationDescriptor.EnumerationElement element in ((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.Elements)
                {
                    _images.Add(element.Name, ImageRepository.Singleton.DefaultImage);
                }
            }
            else if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor || parameterDescriptor.DataTypeDescriptor is BitFieldBooleanDescriptor)
            {
                foreach (string s in new string[] { Boolean.TrueString, Boolean.FalseString })
                {
                    _images.Add(s, ImageRepository.Singleton.DefaultImage);
                }
            }
            else
            {
                throw new ArgumentException("Invalid data type for Image");
            }
            _elseImage = ImageRepository.Singleton.DefaultImage;
        }

        #endregion

        #region --- Member Data ---

        private Dictionary<string, Image> _images = new Dictionary<string, Image>();
        /// <summary>
        /// Defaults to 32 by 32 at the origin, the same size the ToolKitImage designer code sets.
        /// Only the public constructor keeps this default.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 32, 32);
        private Color _transparentColor;
        /// <summary>
        /// Holds one BindingCollection per design-mode control created by CreateControl, keyed by
        /// that control.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        private ToolParameterName _toolParameterName;
        private Image _elseImage;
        private bool _updateContinuously;

        #endregion

        #region --- Public Properties ---

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // An unchanged name returns early, so no undo entry or change signal is produced.
                if (_toolParameterName.ParameterName.Equals(value)) { return; }
                ToolParameterName tpn = new ToolParameterName(_toolParameterName.DeviceName, value);
                DeviceApplications da = (DeviceApplications)GetService(typeof(DeviceApplications));
                // The new name is checked against the current device through the
                // DeviceApplications service. A name the device does not define throws
                // ArgumentException before anything changes.
                ParameterDescriptor pd = da.ParameterDescriptor(tpn);
                if (pd == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The operation is built before the field changes, so it captures the old name.
                // The name is then set on the existing ToolParameterName object rather than on a
                // new one.
                EditOperation<ParameterName> op = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(op);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, there is no validation or equality check, so every
                // assignment records an undo entry.
                EditOperation<DeviceName> op = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(op);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation stores the whole old and new rectangles. Bounds of (0,0,32,32)
                // with Location set to (10,5) record (10,5,32,32) as the new value.
                EditBoundsOperation op = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(op);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                // Same pattern as Location: the new size is combined with the current location.
                // Setting 48 by 16 on (10,5,32,32) records (10,5,48,16).
                EditBoundsOperation op = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(op);
            }
        }

        public Dictionary<string, Image> Images
        {
            // Both getter and setter make shallow copies, so callers cannot change the stored
            // dictionary by editing theirs. The Image objects are shared, not copied.
            get { return new Dictionary<string, Image>(_images); }
            set
            {
                EditOperation<Dictionary<string, Image>> op = new EditOperation<Dictionary<string, Image>>(this, "Images", _images, value);
                _images = new Dictionary<string, Image>(value);
                SignalPropertyChanged(op);
            }
        }

        public Image ElseImage
        {
            get { return _elseImage; }
            set
            {
                EditImageOperation op = new EditImageOperation(this, "ElseImage", _elseImage, value);
                _elseImage = value;
                SignalPropertyChanged(op);
            }
        }

        public Dictionary<string, Image> ImageMappings
        {
            get
            {
                // Adds the else image under ElseString. If an enum element is itself named "Else",
                // Add throws ArgumentException.
                Dictionary<string, Image> imageMappings = new Dictionary<string, Image>();

                foreach (KeyValuePair<string, Image> pair in _images)
                {
                    imageMappings.Add(pair.Key, pair.Value);
                }

                imageMappings.Add(ElseString, _elseImage);
                return imageMappings;
            }
            set
            {
                // The value must contain ElseString, or the indexer throws KeyNotFoundException.
                // The key is removed from the caller's own dictionary, and the else image and the
                // images are signalled as two separate edit operations.
                ElseImage = value[ElseString];
                value.Remove(ElseString);
                Images = value;
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                EditOperation<bool> op = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(op);
            }
        }


        /// <summary>
        /// Key under which ImageMappings carries the else image alongside the value images.
        /// </summary>
        public const string ElseString = "Else";

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // A new filter is built on each read, accepting parameters whose data type is
                // BooleanDescriptor or EnumeratedIntegerDescriptor.
                Type[] compatableTypes = new Type[] { typeof(BooleanDescriptor), typeof(EnumeratedIntegerDescriptor) };
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(compatableTypes);
            }
        }

        #endregion

        #region --- IControlDescriptor Members ---

        public IControlDescriptor DeepCopy()
        {
            return new SwitchableImageDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its binding moves to the copy, so the panel
        /// then follows the copy's properties.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            SwitchableImageDescriptor descriptor = new SwitchableImageDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as ToolKitImagePanel);
                descriptor.AddBindings(control as ToolKitImagePanel);
            }
            return descriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            ToolKitImagePanel toolKitImagePanel = new ToolKitImagePanel();
            toolKitImagePanel.Tag = this;
            toolKitImagePanel.Bounds = _bounds;
            toolKitImagePanel.ParameterName = _toolParameterName.ParameterName;
            toolKitImagePanel.DeviceName = _toolParameterName.DeviceName;
            toolKitImagePanel.UpdateContinuously = _updateContinuously;
            // The panel receives the stored dictionary itself, not a copy. Setters on this
            // descriptor replace the field with a new dictionary rather than editing this one.
            toolKitImagePanel.Images = _images;
            toolKitImagePanel.ElseImage = _elseImage;
            // Only design-mode panels are bound. Runtime panels get their values once here.
            if (isInDesignMode)
            {
                AddBindings(toolKitImagePanel);
            }
            return toolKitImagePanel;
        }

        #endregion

        #region --- Bindings ---

        private void AddBindings(ToolKitImagePanel toolKitImagePanel)
        {
            toolKitImagePanel.Disposed += ToolKitImage_Disposed;
            // Add throws if the same panel is bound twice. The names listed are this descriptor's
            // public property names.
            _bindings.Add(toolKitImagePanel, new BindingCollection(this, toolKitImagePanel, new string[] { "Location", "Size", "ParameterName", "DeviceName", "Images", "ElseImage", "UpdateContinuously" }));
        }

        private void RemoveBindings(ToolKitImagePanel toolKitImagePanel)
        {
            toolKitImagePanel.Disposed -= ToolKitImage_Disposed;
            // The indexer throws KeyNotFoundException if the panel has no binding.
            _bindings[toolKitImagePanel].Dispose();
            _bindings.Remove(toolKitImagePanel);
        }

        /// <summary>
        /// Disposing a bound panel releases its binding automatically.
        /// </summary>
        private void ToolKitImage_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as ToolKitImagePanel);
        }

        #endregion

        #region --- ISpecificationChangeListener Members ---
        /// <summary>
        /// Empty: a specification change leaves this descriptor's state untouched.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // Images is read through its property, so the renderer receives a copy of the
            // dictionary.
            formatter.RenderToolKitImagePanel(_toolParameterName, this.Images, this.ElseImage, this.UpdateContinuously, this.Location, this.Size, this.IsShared);
        }

    }
}
