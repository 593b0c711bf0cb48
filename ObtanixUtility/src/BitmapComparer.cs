// Obtanix.Utility: compares images by a hash of their size and 32-bit ARGB pixels.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Obtanix.Utility
{
    public static class BitmapComparer
    {
        public static byte[] HashImage(Image image)
        {
            using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            using (var pixels = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                var writer = new BinaryWriter(pixels);
                writer.Write(image.Width);
                writer.Write(image.Height);
                writer.Flush();
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[bitmap.Width * 4];
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        pixels.Write(row, 0, row.Length);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                using (var sha = SHA256.Create()) return sha.ComputeHash(pixels.ToArray());
            }
        }

        public static bool AreEqual(byte[] hash1, byte[] hash2)
        {
            if (hash1 == null || hash2 == null) return hash1 == hash2;
            return hash1.SequenceEqual(hash2);
        }
    }
}
