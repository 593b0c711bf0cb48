using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// GDI+ images are not marked as Serializable, but this wrapper is. That way it can
    /// be serialized and can be assigned to serializable objects like Resource and YukonResource.
    /// </summary>
    [System.Serializable]
    public class SerializableImage
    {
        /// <summary>
        /// The wrapped image
        /// </summary>
        Image _image;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// Constructor that initializes with a GDI+ image
        /// </summary>
        /// <param name="image">Image to load</param>
        public SerializableImage(Image image)
        {
            _image = image;
        }

        /// <summary>
        /// gets the inner wrapped image
        /// </summary>
        public Image AsGDIImage
        {
            get
            {
                return _image;
            }
        }

        /// <summary>
        /// Builds a new BitmapSource on every read by copying the image into a Bitmap and
        /// converting it through an HBITMAP, sized to the source's width and height.
        /// </summary>
        public BitmapSource AsBitmapSource
        {
            get
            {
                using (Bitmap bitmap = new Bitmap(_image))
                {
                    System.IntPtr hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                            System.IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(_image.Width, _image.Height)); ;
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new wrapper on every read and leaves the wrapped image unchanged.
        /// </summary>
        public SerializableImage AsGreyscale
        {
            get
            {
                return new SerializableImage(ConvertToGreyscale());
            }
        }

        /// <summary>
        /// The first three matrix rows weight red, green and blue by .299, .587 and .114 into every
        /// output channel, so all three channels receive the same luminance. Alpha passes through.
        /// For example, pure red (255,0,0) becomes about (76,76,76).
        /// </summary>
        Image ConvertToGreyscale()
        {
            // The output keeps the source's pixel dimensions.
            Bitmap bitmap = new Bitmap(_image.Width, _image.Height);

            Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

            //create the grayscale ColorMatrix
            ColorMatrix colorMatrix = new ColorMatrix(new float[][]
                 {
                    new float[] {.299f, .299f, .299f, 0, 0},
                    new float[] {.587f, .587f, .587f, 0, 0},
                    new float[] {.114f, .114f, .114f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                 });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            graphics.DrawImage(_image, new System.Drawing.Rectangle(0, 0, _image.Width, _image.Height),
                0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            graphics.Dispose();

            return bitmap;
        }
    }
}
