using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A collection of unique images.
    /// </summary>
    public class ImageRepository
    {
        /// <summary>
        /// Determines the transparent color on bitmap images when the the background color is set to transparent.
        /// The default value is Color.Transparent.
        /// </summary>
        public static Color DefaultTransparentColor = Color.Transparent;

        /// <summary>
        /// The singleton is created lazily and can be replaced through the setter, for example with
        /// a Clone when a document is loaded.
        /// </summary>
        private static ImageRepository _singleton = null;
        private List<RepositoryImage> _images = new List<RepositoryImage>();
        private Color _transparentColor = DefaultTransparentColor;

        private ImageRepository() { }

        /// <summary>
        /// The instance used for serialization and commands that
        /// modify the the image repository.
        /// </summary>
        public static ImageRepository Singleton
        {
            get
            {
                if (_singleton == null) { _singleton = new ImageRepository(); }
                return _singleton;
            }
            set { _singleton = value; }
        }

        /// <summary>
        /// Removes all images from the repository.
        /// </summary>
        public void Clear()
        {
            _images.Clear();
            _transparentColor = DefaultTransparentColor;
        }

        /// <summary>
        /// Returns a copy of the repository.
        /// </summary>
        /// <returns>A copy of the rerpository.</returns>
        public ImageRepository Clone()
        {
            ImageRepository clone = new ImageRepository();
            foreach(RepositoryImage image in _images)
            {
                // The RepositoryImage entries are shared, not copied, so a Rename through either
                // repository changes the name in both.
                clone._images.Add(image);
            }
            clone._transparentColor = this._transparentColor;
            return clone;
        }

        /// <summary>
        /// Gets or sets the color that is treated as transparent for bitmap images if the background color is set to transparent.
        /// Transparency is supported with bmp, jpeg, and tiff images.
        /// </summary>
        public Color TransparentColor
        {
            get { return _transparentColor; }
            set 
            {
                _transparentColor = value;
                // Changing the color rewrites every stored bitmap in place; a pixel turned
                // transparent is not restored by a later change.
                foreach(RepositoryImage image in _images)
                {
                    MakeTransparent(image.Image);
                }
            }
        }

        /// <summary>
        /// Used by extension methods to iterate over each image in the repository.
        /// </summary>
        /// <param name="name">The image's name.</param>
        /// <param name="image">The image instance.</param>
        public delegate void Action(string name, Image image);

        /// <summary>
        /// Invokes the action for each image in the repository.
        /// </summary>
        /// <param name="action">The action containing user logic.</param>
        public void ForEach(Action action)
        {
            foreach (RepositoryImage image in _images)
            {
                action(image.Name, image.Image);
            }
        }

        /// <summary>
        /// A serialization helper method for master tools.
        /// </summary>
        /// <param name="image">The image instance.</param>
        /// <param name="name">The name of the image.</param>
        /// <param name="info">Serialization support data.</param>
        /// <param name="context">Serialization support data.</param>
        public void SerializeImage(Image image, string name, SerializationInfo info, StreamingContext context)
        {
            if (image == null)
            {
                // A null image writes only the .Image key; DeserializeImage then returns null
                // before it reads .ImageName.
                info.AddValue(name + ".Image", image);
                return;
            }
            RepositoryImage repoImage = GetRepositoryImage(image);
            info.AddValue(name + ".Image", repoImage.Image);
            info.AddValue(name + ".ImageName", repoImage.Name);
        }

        /// <summary>
        /// A deserialization helper method for master tools.
        /// </summary>
        /// <param name="name">The name of the image.</param>
        /// <param name="info">Serialization support data.</param>
        /// <param name="context">Serialization support data.</param>
        public Image DeserializeImage(string name, SerializationInfo info, StreamingContext context)
        {
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;
            Image image;
            string imageName;
            // A missing context or document version above 24 uses the split .Image and .ImageName
            // keys; older documents store the image under the bare name and get a generated name
            // such as "Image1".
            if (serializationContext == null || serializationContext.Version > 24)
            {
                image = (Image)info.GetValue(name + ".Image", typeof(Image));
                if (image == null) { return image; }
                imageName = info.GetString(name + ".ImageName");
            }
            else
            {
                image = (Image)info.GetValue(name, typeof(Image));
                if (image == null) { return image; }
                imageName = GetUniqueName("Image");
            }
            // A new Bitmap is made from the loaded image, so the Contains identity check on it is
            // false unless the same instance has already been stored.
            MakeTransparent(image);
            Bitmap bitmap = new Bitmap(image, image.Size);
            if (Contains(bitmap))
            {
                return bitmap;
            }
            // Loading a picture identical to a stored one returns the stored instance, so
            // documents share a single copy.
            return FindOrAddEquivalentImage(bitmap, imageName).Image;
        }

        /// <summary>
        /// Adds an image to the repository.
        /// </summary>
        /// <param name="name">The name to become the image's unique name.</param>
        /// <param name="image">The image instance.</param>
        /// <returns>The unique image name.  If the specified name was already used in the repository, a suffix is added to the name.</returns>
        public string Add(String name, Image image)
        {
            // A taken name gets a numeric suffix, for example "Logo" becomes "Logo1", or "Logo2"
            // if that is taken too. Add does not check for identical content.
            name = GetUniqueName(name);
            MakeTransparent(image);
            _images.Add(new RepositoryImage(image, name));
            return name;
        }

        private class RepositoryImage
        {
            private readonly Image _image;
            private string _name;
            private readonly byte[] _hash;
            public RepositoryImage(Image image, string name)
            {
                _image = image;
                _name = name;
                // The hash is computed once at construction; a later MakeTransparent changes the
                // pixels but not this hash.
                _hash = BitmapComparer.HashImage(image);
            }

            public Image Image
            {
                get { return _image; }
            }

            public string Name
            {
                get { return _name; }
            }

            public void Rename(string newName)
            {
                _name = newName;
            }

            public bool IsSameImage(RepositoryImage image)
            {
                return BitmapComparer.AreEqual(_hash, image._hash);
            }
        }

        /// <summary>
        /// Gets the default image used to replace the image with an error image
        /// when deserialization fails.
        /// </summary>
        public Image DefaultImage
        {
            get { return FindEquivalentImage(Properties.Resources.Image); }
        }

        /// <summary>
        /// Determines if the image exists in the repository.
        /// </summary>
        /// <param name="image">The image for which to search.</param>
        /// <returns>True if the repository contains the image; false otherwise.</returns>
        public bool Contains(Image image)
        {
            // This compares references, not pixel content; content equality goes through
            // FindOrAddEquivalentImage.
            return _images.FirstOrDefault(repoImage => repoImage.Image == image) != null;
        }

        /// <summary>
        /// Determines if the image with name exists in the repository.
        /// </summary>
        /// <param name="imageName">The name of the image instance.</param>
        /// <returns>True if the repository contains the image; false otherwise.</returns>
        public bool Contains(string imageName)
        {
            return _images.FirstOrDefault(repoImage => repoImage.Name.Equals(imageName)) != null;
        }

        /// <summary>
        /// Gets an image from the repository with the given name.
        /// </summary>
        /// <param name="name">The name of the image;</param>
        /// <returns>The image with the given name or null if not found.</returns>
        public Image GetImage(string name)
        {
            return _images.FirstOrDefault(repoImage => repoImage.Name.Equals(name))?.Image;
        }

        /// <summary>
        /// Used to find or supply an image name for an image anywhere in the repository context.
        /// </summary>
        /// <param name="image">The image instance.</param>
        /// <returns>The repository image or the default image if not found.  Can be null if <see cref="image"/> is null.</returns>
        /// <remarks>
        /// This method null-checks the <see cref="image"/> parameter and may return null.
        /// </remarks>
        private RepositoryImage GetRepositoryImage(Image image)
        {
            if (Contains(image))
            {
                return _images.First(repoImage => repoImage.Image == image);
            }
            // An unknown image is added under a name based on "Image", or an equivalent stored
            // image is returned, so serializing always writes a repository name.
            return FindOrAddEquivalentImage(image, "Image");
        }

        /// <summary>
        /// Used to find or supply an image name for an image with in the repository context.
        /// </summary>
        /// <param name="image">The image instance.</param>
        /// <returns>The repository image name or an empty string if not found.</returns>
        public string GetName(Image image)
        {
            if (!Contains(image))
            {
                return string.Empty;
            }
            return GetRepositoryImage(image).Name;
        }

        /// <summary>
        /// Removes an image from the repository or does nothing if the repository does not contain the image.
        /// </summary>
        /// <param name="name">The name of the image.</param>
        public void Remove(string name)
        {
            if (!Contains(name))
            {
                return;
            }
            // Names are unique, so at most one entry matches.
            _images.Remove(_images.First(repoImage => repoImage.Name.Equals(name)));
        }

        /// <summary>
        /// Renames an existing image in the repository or does nothing if the
        /// repository does not contain the image.
        /// </summary>
        /// <param name="oldName">The old name of the image.</param>
        /// <param name="newName">The new name of the image.</param>
        public void Rename(string oldName, string newName)
        {
            if (!Contains(oldName))
            {
                return;
            }
            // The new name is not checked against existing names, so a rename can create a
            // duplicate name, and GetImage then returns the first match.
            _images.First(repoImage => repoImage.Name.Equals(oldName)).Rename(newName);
        }

        private RepositoryImage FindOrAddEquivalentImage(Image image, string imageName)
        {
            if (image == null) { return null; }
            if (Contains(image))
            {
                return GetRepositoryImage(image);
            }
            // The candidate is made transparent before hashing, so the comparison uses the same
            // pixels that are stored.
            MakeTransparent(image);
            // A unique name is reserved even when an equivalent image is later found and the
            // candidate is dropped.
            RepositoryImage newImage = new RepositoryImage(image, GetUniqueName(imageName));
            var equivalent = _images.FirstOrDefault(repoImage => repoImage.IsSameImage(newImage));
            if (equivalent == null)
            {
                _images.Add(newImage);
                return newImage;
            }
            return equivalent;
        }

        /// <summary>
        /// Adds this image to the repository or returns a repository image that is equivalent.
        /// </summary>
        /// <param name="image">The image instance.</param>        
        /// <returns>A repository upholder that contains this image or null if the image is null.</returns>
        public Image FindEquivalentImage(Image image)
        {
            return FindOrAddEquivalentImage(image, "Image")?.Image;
        }

        private string GetUniqueName(string name)
        {
            var candidateName = name;
            if (Contains(name))
            {
                int counter = 1;
                // The counter begins at 1 and increases until a free name is found.
                while (Contains(candidateName + counter)) { counter++; }
                candidateName = candidateName + counter;
            }
            return candidateName;
        }

        private void MakeTransparent(Image image)
        {
            // While the color is Color.Transparent, images are left untouched.
            if (_transparentColor == Color.Transparent) { return; }
            if (image is Bitmap)
            {
                // Only BMP, JPEG and TIFF bitmaps are changed; formats such as PNG and GIF keep
                // their own transparency.
                if (image.RawFormat.Equals(ImageFormat.Bmp) || image.RawFormat.Equals(ImageFormat.Jpeg) || image.RawFormat.Equals(ImageFormat.Tiff))
                {
                    ((Bitmap)image).MakeTransparent(_transparentColor);
                }
            }
        }
    }
}
