/*
 * Edits the image set of the shared ImageRepository through a private copy. Initialization clones
 * ImageRepository.Singleton, adds the given image if it is missing, wraps every stored image in an
 * ImageViewModel and selects the given one. Adding, removing and renaming all act on the clone and
 * on the observable list together, so the two stay matched by name. The singleton is untouched
 * until CommitImages replaces it with the clone. Each ImageViewModel decodes its own thumbnail at
 * the size chosen here and, when its Name is set, calls back into ValidateAndCommitRename.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Obtanix.ToolKit.WpfUtility;
using Bitmap = System.Drawing.Bitmap;
using WinImage = System.Drawing.Image;
using WinForms = System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    public class ImagePropertyEditorViewModel : DialogViewModel, INotifyPropertyChanged
    {
        public ImagePropertyEditorViewModel(Window view,  IUserInteraction userInteraction, WinImage image)
            : base(view, userInteraction, true)
        {
            this.InitializeViewModel(image);
        }

        public ImagePropertyEditorViewModel(Window view, Window owner, WinImage image)
            : base(view, owner)
        {
            this.InitializeViewModel(image);
        }

        public ObservableCollection<ImageViewModel> ImageViewModels { get; private set; }

        private void InitializeViewModel(WinImage image)
        {           
            // Working on a clone keeps every change local until CommitImages.
            this._clonedImageRepository = ImageRepository.Singleton.Clone();
                        
            this.ImageViewModels = new ObservableCollection<ImageViewModel>();
            // The view got its data context in the base constructor, so the list is announced
            // before the selection is set.
            this.SignalPropertyChanged(() => this.ImageViewModels);

            // A missing image is stored under the requested name "Image"; the name actually stored
            // is read back with GetName below.
            if (image != null && !this._clonedImageRepository.Contains(image))
            {
                this._clonedImageRepository.Add("Image", image);
            }
            
            // ForEach hands each stored name and image to AddImageToCollection, giving one view
            // model per image.
            this._clonedImageRepository.ForEach(this.AddImageToCollection);
 
            if (image != null)
            {
                string imageName = this._clonedImageRepository.GetName(image);
                // First throws when no view model has that name, so the image must be findable in
                // the clone after the add above.
                this.SelectedImageViewModel = this.ImageViewModels.First(imageViewModel => imageViewModel.Name == imageName);
            }
        }

        public ImageViewModel SelectedImageViewModel
        {
            get { return this._selectedImageViewModel; }
            set
            {
                this._selectedImageViewModel = value;
                this.SignalPropertyChanged(() => this.SelectedImageViewModel);
            }
        }

        /// <summary>
        /// Setting a size resizes every existing thumbnail; images added later pick it up in
        /// AddImageToCollection.
        /// </summary>
        public ListViewThumbnailSize ThumbnailsSize
        {
            get
            {
                return this._thumbnailsSize;
            }
            set
            {
                this._thumbnailsSize = value;
                foreach (ImageViewModel imageViewModel in this.ImageViewModels)
                {
                    this.SetThumbnailSize(imageViewModel);
                }

                this.SignalPropertyChanged(() => this.ThumbnailsSize);
                // The selection is announced again so bindings on it re-read the resized
                // thumbnail.
                this.SignalPropertyChanged(() => this.SelectedImageViewModel);
            }
        }

        private void SetThumbnailSize(ImageViewModel imageViewModel)
        {
            // Square pixel sizes: Small 20, Medium 72, Large 144; any other value falls back to
            // 20.
            switch (this._thumbnailsSize)
            {
                case ListViewThumbnailSize.Small:
                    imageViewModel.ThumbnailHeight = 20;
                    imageViewModel.ThumbnailWidth = 20;
                    break;
                case ListViewThumbnailSize.Medium:
                    imageViewModel.ThumbnailHeight = 72;
                    imageViewModel.ThumbnailWidth = 72;
                    break;
                case ListViewThumbnailSize.Large:
                    imageViewModel.ThumbnailHeight = 144;
                    imageViewModel.ThumbnailWidth = 144;
                    break;
                default:
                    imageViewModel.ThumbnailHeight = 20;
                    imageViewModel.ThumbnailWidth = 20;
                    break;
            }
        }

        public void AddImageToCollection(string name, WinImage image)
        {
           // Rename requests from this view model are sent to ValidateAndCommitRename.
           ImageViewModel imageViewModel = new ImageViewModel(image, name, this.ValidateAndCommitRename);
           this.SetThumbnailSize(imageViewModel);       
           this.ImageViewModels.Add(imageViewModel);
        }

        public void AddImage()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image Files(*.gif;*.jpg;*.jpeg;*.bmp;*.png;*.ico)|*.gif;*.jpg;*.jpeg;*.bmp;*.png;*.ico|All files (*.*)|*.*"
            };

            // ShowDialog returns true only when a file was accepted; null or false ends the add.
            bool? accepted = openFileDialog.ShowDialog();

            if (accepted == true)
            {
                Bitmap bmp = null;

                try
                {
                    // Any failure to open or decode the file is traced and shown in a message box,
                    // and the add stops with nothing changed.
                    bmp = new Bitmap(openFileDialog.OpenFile());
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error opening image: " + ex.ToString(), "ImageEditorForm");
                    System.Windows.MessageBox.Show("Image could not be opened.", WinForms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Keeps the text after the last backslash and then drops the extension, so
                // "pics\\logo.png" gives "logo".
                string imageName = openFileDialog.FileName.Substring(openFileDialog.FileName.LastIndexOf("\\") + 1);
                imageName = Path.GetFileNameWithoutExtension(imageName);
               
                // The repository can store the image under another name than the one requested, so
                // the returned name is used for the list entry.
                imageName = this._clonedImageRepository.Add(imageName, bmp);

                this.AddImageToCollection(imageName, bmp);
            }
        }

        public bool CommitImages()
        {
            // Replaces the shared repository with the edited clone; the result is always true.
            ImageRepository.Singleton = this._clonedImageRepository;
            return true;
        }

        public bool IsAnyImageSelected()
        {
            return this.SelectedImageViewModel != null;
        }

        /// <summary>
        /// Needs a selection, which IsAnyImageSelected reports; the image is removed by name from
        /// both the clone and the list.
        /// </summary>
        public void RemoveImage()
        {
            this._clonedImageRepository.Remove(this.SelectedImageViewModel.Name);
            this.ImageViewModels.Remove(this.SelectedImageViewModel);
        }

        public void RenameImage()
        {
            // Only switches on editing mode; the rename itself happens when the view sets Name.
            this.SelectedImageViewModel.IsImageRenaming = true;
        }

        /// <summary>
        /// The duplicate check runs first, then the blank check, each with its own message box;
        /// only a name that passes both is renamed in the clone.
        /// </summary>
        private bool ValidateAndCommitRename(string oldName, string newName)
        {
            if (this._clonedImageRepository.Contains(newName))
            {
                System.Windows.MessageBox.Show("There is already another image with the name " + newName, WinForms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (!String.IsNullOrWhiteSpace(newName))
            {
                this._clonedImageRepository.Rename(oldName, newName);
                return true;
            }

            System.Windows.MessageBox.Show(" Image name can not be empty.", WinForms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        public void ClearImagePreview()
        {
            this.SelectedImageViewModel = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when a handler is attached.
        /// </summary>
        protected void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Notify(property);
            }
        }

        /// <summary>
        /// Wraps one image for the list with its name, thumbnail size and rename state; the owner's
        /// rename check decides whether a new name is accepted.
        /// </summary>
        public class ImageViewModel : INotifyPropertyChanged
        {
            public ImageViewModel(WinImage image, string name, Func<string, string, bool> validateAndCommitRenameDelegate)
            {
                this._validateAndCommitRenameDelegate = validateAndCommitRenameDelegate;
                this.Image = image;
                this._name = name;
            }

            public WinImage Image {get;private set;}

            /// <summary>
            /// Setting Name asks the owner to validate and rename; after a refusal or a cancel the
            /// old name stays, and the notification fires either way so the view shows the name
            /// that is actually kept.
            /// </summary>
            public string Name
            {                
                get { return this._name; }
                set 
                {
                    if (!this._isRenameCanceled && this._validateAndCommitRenameDelegate.Invoke(this._name, value))
                    {
                        this._name = value;
                    }
                    // The cancel flag covers only one assignment.
                    this._isRenameCanceled = false;
                    this.SignalPropertyChanged(() => this.Name); 
                }
            }

            public int ThumbnailWidth
            {
                get { return this._thumbnailWidth; }
                set 
                {
                    this._thumbnailWidth = value;
                    this.SignalPropertyChanged(() => this.ThumbnailWidth);
                    this.SignalPropertyChanged(() => this.Thumbnail);
                }
            }
            
            public int ThumbnailHeight
            {
                get { return this._thumbnailHeigth; }
                set 
                {
                    this._thumbnailHeigth = value;
                    this.SignalPropertyChanged(() => this.ThumbnailHeight);
                    this.SignalPropertyChanged(() => this.Thumbnail);
                }
            }

            /// <summary>
            /// Rebuilt only when missing or when its decode size differs from the current thumbnail
            /// size.
            /// </summary>
            public BitmapImage Thumbnail
            {
                get
                {
                    if (this.Image == null)
                    { return null; }

                    if (this._thumbnail == null || this._thumbnail.DecodePixelHeight != this.ThumbnailHeight || this._thumbnail.DecodePixelWidth != this.ThumbnailWidth)
                    {
                        MemoryStream imageStream = new MemoryStream();
                        // The image is re-encoded in its own format into memory so that WPF can
                        // decode it.
                        this.Image.Save(imageStream, this.Image.RawFormat);
                        imageStream.Seek(0, SeekOrigin.Begin);
                        
                        this._thumbnail = new BitmapImage();
                        this._thumbnail.BeginInit();
                        // OnLoad reads the whole stream during EndInit, which is why the stream
                        // can be disposed right after.
                        this._thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                        this._thumbnail.StreamSource = imageStream;
                        // With both decode sizes set, the thumbnail is scaled to exactly that
                        // width and height.
                        this._thumbnail.DecodePixelHeight = this.ThumbnailHeight;
                        this._thumbnail.DecodePixelWidth = this.ThumbnailWidth;
                        this._thumbnail.EndInit();

                        imageStream.Dispose();
                    }

                    return this._thumbnail;
                }
            }

            public bool IsImageRenaming
            {
                get
                { return this._isImageRenaming; }
                set
                {
                    this._isImageRenaming = value;
                    this.SignalPropertyChanged(() => this.IsImageRenaming);
                }
            }

            /// <summary>
            /// Casts the argument to bool; true sets the cancel flag, so the next Name assignment
            /// is not passed to the owner.
            /// </summary>
            public void RenameImageFinished(object commitRename)
            {
                this._isRenameCanceled = (bool)commitRename;
                this.IsImageRenaming = false;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void SignalPropertyChanged(Expression<Func<object>> property)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged.Notify(property);
                }
            }
            private bool _isImageRenaming;
            private BitmapImage _thumbnail;
            private string _name;
            private int _thumbnailWidth;
            private int _thumbnailHeigth;
            /// <summary>
            /// The owner's check; it takes the old and new names and returns whether the rename was
            /// made.
            /// </summary>
            private readonly Func<string, string, bool> _validateAndCommitRenameDelegate;
            private bool _isRenameCanceled;
        }
                
        /// <summary>
        /// The working copy, which becomes the shared singleton on CommitImages.
        /// </summary>
        private ImageRepository _clonedImageRepository;
        private ImageViewModel _selectedImageViewModel;
        private ListViewThumbnailSize _thumbnailsSize;
    }
}
