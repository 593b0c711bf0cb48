using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Provides static methods for saving PNG files to disk or saving UIElements to the clipboard.
    /// </summary>
    public abstract class SnapshotManager
    {
        /// <summary>
        /// Saves UI element to clipboard.
        /// </summary>
        /// <param name="element">Element to save to clipboard.</param>
        /// <returns>Indication of success.</returns>
        public static bool CopyUIElementToClipboard(UIElement element)
        {
            try
            {
                // The pixel size is RenderSize truncated to integers at 96 DPI, so one WPF unit
                // maps to one pixel; the element must already have been laid out to have a size.
                RenderTargetBitmap memoryBitmap = new RenderTargetBitmap((int)element.RenderSize.Width, (int)element.RenderSize.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);

                memoryBitmap.Render(element);
                // The WPF clipboard needs an STA thread; failures end up in the catch below and
                // return false.
                Clipboard.SetImage(memoryBitmap);

                return true;
            }
            catch (Exception ex)
            {
                // Only the message is traced; the exception is swallowed and the caller sees only
                // false.
                Trace.TraceError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves UI element to an image.
        /// </summary>
        /// <param name="element">Element to save to clipboard.</param>
        /// <param name="fileName">Name of the file to create on disk.</param>
        /// <returns>Indication of success.</returns>
        public static bool SaveUIElementToPng(UIElement element, String fileName)
        {
            try
            {
                RenderTargetBitmap memoryBitmap = new RenderTargetBitmap((int)element.RenderSize.Width, (int)element.RenderSize.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);

                memoryBitmap.Render(element);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(memoryBitmap));

                // File.Create overwrites an existing file of the same name.
                using (Stream stream = File.Create(fileName))
                {
                    encoder.Save(stream);
                }

                // Success is confirmed by checking for the file after the stream has been closed.
                return File.Exists(fileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return false;
            }
        }
    }
}
