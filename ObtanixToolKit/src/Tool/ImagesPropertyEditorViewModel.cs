/*
 * Builds an editable list of value-to-image pairings for a dialog, taken from either an image
 * panel or a switchable image descriptor. The user can replace the image of the selected pairing
 * through a nested single-image editor dialog, and the result is read back as a dictionary. Both
 * Initialize overloads fill the same collection, register each non-null image with the shared
 * ImageRepository singleton under the key "Image", select the first pairing and then raise change
 * notifications. Each row view model keeps a 20 by 20 thumbnail of its image and hands its change
 * request back to the outer ChangeImage, which acts on the selected row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public class ImagesPropertyEditorViewModel : DialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The dialog window, kept so the nested image editor can be opened with this dialog as its
        /// owner.
        /// </summary>
        private Window _view;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The two constructors taking IUserInteraction pass true to the base, and the two taking
        /// an owner window use the base's owner overload; all four end in the matching Initialize.
        /// </summary>
        public ImagesPropertyEditorViewModel(Window view, IUserInteraction userInteraction, ToolKitImagePanel imagePanel)
            : base(view, userInteraction, true)
        {
            Initialize(view, imagePanel);
        }

        public ImagesPropertyEditorViewModel(Window view, IUserInteraction userInteraction, SwitchableImageDescriptor switchableImageDescriptor)
            : base(view, userInteraction, true)
        {
            Initialize(view, switchableImageDescriptor);
        }

        public ImagesPropertyEditorViewModel(Window view, Window owner, ToolKitImagePanel imagePanel)
            : base(view, owner)
        {
            Initialize(view, imagePanel);
        }

        public ImagesPropertyEditorViewModel(Window view, Window owner, SwitchableImageDescriptor switchableImageDescriptor)
            : base(view, owner)
        {
            Initialize(view, switchableImageDescriptor);
        }

        public string ParameterName { get; private set; }
        public ObservableCollection<ValueImagePairingViewModel> ValueImagePairingViewModels { get; private set; }
        /// <summary>
        /// Plain auto-property that raises no change notification of its own; SignalValuesSet
        /// announces its initial value.
        /// </summary>
        public ValueImagePairingViewModel SelectedValueImagePairingViewModel { get; set; }

        /// <summary>
        /// Built fresh on each read, in collection order. Dictionary.Add throws ArgumentException
        /// if two pairings share the same value string, and a pairing whose image is null is kept
        /// with a null entry.
        /// </summary>
        public Dictionary<string, Image> ImageMappings
        {
            get
            {
                Dictionary<string, Image> imageMappings = new Dictionary<string, Image>();

                foreach (ValueImagePairingViewModel valueImagePairingViewModel in ValueImagePairingViewModels)
                {
                    imageMappings.Add(valueImagePairingViewModel.ValueImagePairing.Value, valueImagePairingViewModel.ValueImagePairing.Image);
                }

                return imageMappings;
            }
        }

        /// <summary>
        /// Gate for ChangeImage, which dereferences the selected pairing and needs a selection to
        /// exist.
        /// </summary>
        public bool CanChangeImage()
        {
            return (SelectedValueImagePairingViewModel != null);
        }

        public void ChangeImage()
        {
            // The editor starts on the selected pairing's current image and is owned by this
            // dialog's window.
            ImagePropertyEditorViewModel editor = new ImagePropertyEditorViewModel((Window)new ImagePropertyEditorView(), _view, SelectedValueImagePairingViewModel.ValueImagePairing.Image);

            if (editor.ShowDialog().Approved == true)
            {
                // Approving with no image selected in the editor sets the pairing's image to null.
                SelectedValueImagePairingViewModel.ValueImagePairing.Image = (editor.SelectedImageViewModel != null) ? editor.SelectedImageViewModel.Image : null;

                // Every pairing is rechecked, not only the edited one, so any non-null image still
                // missing from the repository is added before the thumbnails are rebuilt.
                foreach (ValueImagePairingViewModel valueImagePairingViewModel in ValueImagePairingViewModels)
                {
                    if ((valueImagePairingViewModel.ValueImagePairing.Image != null) && (!ImageRepository.Singleton.Contains(valueImagePairingViewModel.ValueImagePairing.Image)))
                    {
                        ImageRepository.Singleton.Add("Image", valueImagePairingViewModel.ValueImagePairing.Image);
                    }
                }

                // Each row rebuilds its thumbnail and raises its notifications; the edited row
                // needs this to show its new image.
                foreach (ValueImagePairingViewModel valueImagePairingViewModel in ValueImagePairingViewModels)
                {
                    valueImagePairingViewModel.RefreshValueImagePairing();
                }
            }
        }

        private void Initialize(Window view, ToolKitImagePanel imagePanel)
        {
            ValueImagePairingViewModels = new ObservableCollection<ValueImagePairingViewModel>();
            _view = view;

            foreach (KeyValuePair<string, Image> imageMapping in imagePanel.ImageMappings)
            {
                // Each row gets the outer ChangeImage as its delegate, so a row's request edits
                // whichever pairing is selected at that moment.
                ValueImagePairingViewModels.Add(new ValueImagePairingViewModel(new ValueImagePairing(imageMapping.Key, imageMapping.Value), ChangeImage));

                if ((imageMapping.Value != null) && (!ImageRepository.Singleton.Contains(imageMapping.Value)))
                {
                    ImageRepository.Singleton.Add("Image", imageMapping.Value);
                }
            }

            ParameterName = imagePanel.ParameterName.DisplayName;

            // With no mappings the selection stays null, and CanChangeImage then returns false.
            if (ValueImagePairingViewModels.Count > 0)
            {
                SelectedValueImagePairingViewModel = ValueImagePairingViewModels[0];
            }

            SignalValuesSet();
        }

        /// <summary>
        /// The view got its data context in the base constructor, before these were set.
        /// </summary>
        private void SignalValuesSet()
        {
            PropertyChanged.Notify(() => ValueImagePairingViewModels);
            PropertyChanged.Notify(() => ParameterName);
            PropertyChanged.Notify(() => SelectedValueImagePairingViewModel);
        }

        /// <summary>
        /// Same steps as the panel overload, reading the mappings and the parameter name from the
        /// descriptor instead.
        /// </summary>
        private void Initialize(Window view, SwitchableImageDescriptor switchableImageDescriptor)
        {
            ValueImagePairingViewModels = new ObservableCollection<ValueImagePairingViewModel>();
            _view = view;

            foreach (KeyValuePair<string, Image> imageMapping in switchableImageDescriptor.ImageMappings)
            {
                ValueImagePairingViewModels.Add(new ValueImagePairingViewModel(new ValueImagePairing(imageMapping.Key, imageMapping.Value), ChangeImage));

                if ((imageMapping.Value != null) && (!ImageRepository.Singleton.Contains(imageMapping.Value)))
                {
                    ImageRepository.Singleton.Add("Image", imageMapping.Value);
                }
            }

            ParameterName = switchableImageDescriptor.ParameterName.DisplayName;

            if (ValueImagePairingViewModels.Count > 0)
            {
                SelectedValueImagePairingViewModel = ValueImagePairingViewModels[0];
            }

            SignalValuesSet();
        }

        [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Class needs to be publicly accessible by WPF data-binding.")]
        public class ValueImagePairingViewModel : INotifyPropertyChanged
        {
            private System.Action _changeImageDelegate;

            public ValueImagePairingViewModel(ValueImagePairing valueImagePairing, System.Action changeImageDelegate)
            {
                _changeImageDelegate = changeImageDelegate;
                ValueImagePairing = valueImagePairing;
                // This subscription refreshes the thumbnail whenever the pairing raises
                // ImageChanged, in addition to the explicit refreshes made by the outer
                // ChangeImage.
                ValueImagePairing.ImageChanged += RefreshValueImagePairing;
                // Builds the initial thumbnail; PropertyChanged has no subscribers yet, so
                // SignalPropertyChanged raises nothing here.
                RefreshValueImagePairing();
            }

            public ValueImagePairing ValueImagePairing { get; set; }
            public BitmapImage Thumbnail { get; private set; }

            public void RefreshValueImagePairing()
            {
                CreateThumbnail(ValueImagePairing.Image);

                SignalPropertyChanged(() => ValueImagePairing);
                SignalPropertyChanged(() => Thumbnail);
            }
            
            public void ChangeImage()
            {
                _changeImageDelegate();
            }
            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            [SuppressMessage(
                "Microsoft.Design",
                "CA1068:CancelEventArgsShouldBePassed",
                Justification = "Bound properties don't support cancelling WPF data-binding.")]
            protected void SignalPropertyChanged(System.Linq.Expressions.Expression<System.Func<object>> property)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged.Notify(property);
                }
            }

            #endregion

            /// <summary>
            /// A null image clears the thumbnail instead of decoding anything.
            /// </summary>
            private void CreateThumbnail(Image image)
            {
                if (image == null)
                {
                    Thumbnail = null;
                    return;
                }
                MemoryStream memoryStream = new MemoryStream();
                // Re-encodes the GDI+ image in its own raw format so WPF can decode it from the
                // stream.
                image.Save(memoryStream, image.RawFormat);
                memoryStream.Seek(0, SeekOrigin.Begin);
                Thumbnail = new BitmapImage();
                Thumbnail.BeginInit();
                // OnLoad makes EndInit read the whole stream into memory, which is what allows the
                // stream to be disposed straight after.
                Thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                Thumbnail.StreamSource = memoryStream;
                // Setting both sizes decodes to exactly 20 by 20 pixels, ignoring the source
                // aspect ratio.
                Thumbnail.DecodePixelHeight = 20;
                Thumbnail.DecodePixelWidth = 20;
                Thumbnail.EndInit();
                memoryStream.Dispose();
            }
        }
    }
}
