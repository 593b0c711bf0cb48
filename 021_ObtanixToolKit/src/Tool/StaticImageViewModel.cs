using System;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obtanix.ToolKit.Tool
{
    public class StaticImageViewModel : ComponentViewModelBase
    {
        private readonly StaticImageDescriptor _descriptor;

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
        
        public StaticImageViewModel(StaticImageDescriptor descriptor, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
        }

        public BitmapSource Image
        {
            get
            {
	            // Rebuilt from the descriptor image on each read, sized to the image's own width
	            // and height.
	            if (_descriptor.Image == null)
	            {
		            return null;
	            }
	            using (var bitmap = new Bitmap(_descriptor.Image))
	            {
		            var hBitmap = bitmap.GetHbitmap();
		            try
		            {
			            return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(_descriptor.Image.Width, _descriptor.Image.Height));
		            }
		            finally
		            {
			            DeleteObject(hBitmap);
		            }
	            }
            }
        }
    }
}
