/*
 * Exposes a descriptor's stored image to WPF as a BitmapSource. The model is built through the
 * base with false as its third argument and adds no behaviour beyond that conversion.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class StaticImageViewModel : ComponentViewModelBase
    {
        private readonly StaticImageDescriptor _descriptor;
        
        public StaticImageViewModel(StaticImageDescriptor descriptor, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// Returns null when the descriptor has no image, so a bound image control shows nothing.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
	            // Rebuilt from the descriptor image on each read, sized to the image's own width
	            // and height.
	            return _descriptor.Image == null ? null : new SerializableImage(_descriptor.Image).AsBitmapSource;
            }
        }
    }
}
